/*
 * A named parameter value for equipment and a production system, with who set it and when, plus
 * one attached file's name, path, icon bytes and size.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlatformParameter
    {
        public int? PlatformConfigGorupId { get; set; }
        public DateTime? SetDate { get; set; }
        public byte[] FileIcon { get; set; }
        public int IsDelete { get; set; }
        public int? DefineStaffId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// FileSize is a double? here, while PlatformDocment uses int?, so conversions between them
        /// can lose precision.
        /// </summary>
        public double? FileSize { get; set; }
        public string EquipmentName { get; set; }
        public string EquipmentNo { get; set; }
        public string ItemName { get; set; }
        public string ItemValue { get; set; }
        public string ProductionSystemName { get; set; }
        public string ProductionSystemNo { get; set; }
        /// <summary>
        /// Remark is a non-nullable int, as in PlanParameter, not text.
        /// </summary>
        public int Remark { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
