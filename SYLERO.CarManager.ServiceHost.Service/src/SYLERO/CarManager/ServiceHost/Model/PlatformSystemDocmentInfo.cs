/*
 * A document row under a platform system's inner type. It has name, number, remark, type, upload
 * time, icon bytes, size and FTP path, plus ids back to the production document, config group, car
 * and parent.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlatformSystemDocmentInfo
    {
        /// <summary>
        /// DocmmentId and ProductionDocmentId are separate ids and are both kept on each row.
        /// </summary>
        public int DocmmentId { get; set; }
        public int Id { get; set; }
        public int InerTypeId { get; set; }
        public int? StaffId { get; set; }
        public int HistoryPlatformSystemDocmentInfoId { get; set; }
        public int ProductionDocmentId { get; set; }
        public bool IsHistory { get; set; }
        public byte[] FileIcon { get; set; }
        public int? FileSize { get; set; }
        public string FTPPath { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public int TypeId { get; set; }
        public int? Extend { get; set; }
        /// <summary>
        /// Nullable delete flag and upload time, so null stays distinct from 0 and from a set date.
        /// </summary>
        public int? IsDelete { get; set; }
        public DateTime? UpTime { get; set; }
        public int? HistroyPlatformSystemInerTypeInfoId { get; set; }
        public string ExtendEx { get; set; }
        public int ParentId { get; set; }
        public string No { get; set; }
        public string DocmentName { get; set; }
        public int DocNumber { get; set; }
        public int ConfigGroupId { get; set; }
        public int PlatformCarInfoId { get; set; }
        public int OrderNumber { get; set; }
    }
}
