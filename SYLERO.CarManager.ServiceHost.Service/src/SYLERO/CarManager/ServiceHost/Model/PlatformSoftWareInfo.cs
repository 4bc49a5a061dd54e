/*
 * A software entry in a platform configuration group, with version, maintainer contact phones,
 * type, operation time, FTP path and icon.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlatformSoftWareInfo
    {
        public int Id { get; set; }
        public int? PlatformConfigGorupId { get; set; }
        public int SoftWareId { get; set; }
        public int? Extend { get; set; }
        public int HistoryPlatformSoftWareInfoId { get; set; }
        /// <summary>
        /// IsDelete is an int? here but a non-nullable int in PlatformSystemSoftWareInfo, so
        /// copying between them needs a null decision.
        /// </summary>
        public int? IsDelete { get; set; }
        public bool IsHistory { get; set; }
        public string Describe { get; set; }
        public int? FileSize { get; set; }
        public string MobilePhone { get; set; }
        public string Phone { get; set; }
        public int? StaffId { get; set; }
        public int? TypeId { get; set; }
        public string TypeName { get; set; }
        public string Maintenancer { get; set; }
        public DateTime? OperaTime { get; set; }
        public int? HistroyPlatformConfigGroupId { get; set; }
        /// <summary>
        /// A string here, while PlatformSystemSoftWareInfo stores FileIcon as a byte array.
        /// </summary>
        public string FileIcon { get; set; }
        public string Name { get; set; }
        public string FTPPath { get; set; }
        public string Version { get; set; }
        public string ExtendEx { get; set; }
    }
}
