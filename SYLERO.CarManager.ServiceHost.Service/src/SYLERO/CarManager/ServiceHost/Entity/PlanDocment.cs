/*
 * Holds a document entry for a plan group: name, FTP path, icon bytes, size and remark, with
 * nullable ids and flags.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanDocment
    {
        /// <summary>
        /// FileSize is an int?, so sizes above int.MaxValue do not fit; null means the size is
        /// unknown.
        /// </summary>
        public int? FileSize { get; set; }
        public int? PlanGroupId { get; set; }
        public int? Extend { get; set; }
        public int? IsDelete { get; set; }
        public int? DocmentId { get; set; }
        public int Id { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// FileIcon is raw bytes here, unlike the string FileIcon on PlanSoftWare.
        /// </summary>
        public byte[] FileIcon { get; set; }
        public string FTPPath { get; set; }
        public string Name { get; set; }
        public string ExtendEx { get; set; }
    }
}
