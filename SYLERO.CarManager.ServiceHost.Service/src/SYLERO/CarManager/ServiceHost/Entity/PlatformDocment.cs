/*
 * A document stored under a platform config group, with file name, path, icon bytes and an int?
 * size.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlatformDocment
    {
        /// <summary>
        /// Spelled PlatformConfigGorupId, the same spelling that PlatformEquipment,
        /// PlatformParameter and PlatformSoftWare use.
        /// </summary>
        public int? PlatformConfigGorupId { get; set; }
        public int? FileSize { get; set; }
        public int? IsDelete { get; set; }
        public int Id { get; set; }
        public int? DocmentId { get; set; }
        public byte[] FileIcon { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
    }
}
