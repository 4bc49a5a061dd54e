/*
 * Describes a software item attached to a plan group: name, version, description, FTP path, icon
 * and size.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanSoftWare
    {
        public int? FileSize { get; set; }
        /// <summary>
        /// Uses the PlanGorupId spelling, while PlanDocment names its field PlanGroupId.
        /// </summary>
        public int? PlanGorupId { get; set; }
        public int? Extend { get; set; }
        public int? IsDelete { get; set; }
        public int Id { get; set; }
        public int? SoftWareId { get; set; }
        public string Describe { get; set; }
        /// <summary>
        /// FileIcon is a string here, rather than the byte array that PlanDocment uses.
        /// </summary>
        public string FileIcon { get; set; }
        public string FTPPath { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string ExtendEx { get; set; }
    }
}
