/*
 * A document attached to a platform configuration group, with uploader, type, upload time, icon
 * bytes, size and FTP path.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlatformDocmentInfo
    {
        public int Id { get; set; }
        public int DocmentId { get; set; }
        /// <summary>
        /// Nullable group ids, so a document row can exist without a link to a current or history
        /// group.
        /// </summary>
        public int? PlatformConfigGorupId { get; set; }
        /// <summary>
        /// IsDelete is an int? rather than a bool, so it has three possible states including null.
        /// </summary>
        public int? IsDelete { get; set; }
        public int HistoryPlatformDocmentInfoId { get; set; }
        public bool IsHistory { get; set; }
        public int? FileSize { get; set; }
        public string Remark { get; set; }
        public int? Extend { get; set; }
        public int? StaffId { get; set; }
        public string StaffName { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public DateTime? UpTime { get; set; }
        public byte[] FileIcon { get; set; }
        public string FTPPath { get; set; }
        public string Name { get; set; }
        public int? HistroyPlatformConfigGroupId { get; set; }
        public string ExtendEx { get; set; }
    }
}
