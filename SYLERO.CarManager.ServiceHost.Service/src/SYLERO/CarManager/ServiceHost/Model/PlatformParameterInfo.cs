/*
 * A parameter item in a configuration group: an item name and string value tied to equipment and a
 * production system. It also records who defined it, when, and an optional file with size and
 * icon.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlatformParameterInfo
    {
        public int DefineStaffId { get; set; }
        public int Id { get; set; }
        public int? PlatformConfigGroupId { get; set; }
        public DateTime SetDate { get; set; }
        public double FileSize { get; set; }
        public bool IsHistory { get; set; }
        public int HistoryPlatformParameterInfoId { get; set; }
        public byte[] FileIcon { get; set; }
        public int? HistoryPlatformConfigGroupId { get; set; }
        public string EquipmentName { get; set; }
        public string EquipmentNo { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// The value is a string, so numeric parameters must be parsed by the caller.
        /// </summary>
        public string ItemValue { get; set; }
        public string ProductionSystemName { get; set; }
        public string ProductionSystemNo { get; set; }
        /// <summary>
        /// An int, unlike the string Remark fields in the document models.
        /// </summary>
        public int Remark { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
