/*
 * Plain data holder for a production task, with no logic. Unlike most neighbouring holders, almost
 * every id and time here is nullable, so an unset value reads as null rather than 0 or
 * DateTime.MinValue. The image list starts empty.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResProductionTask
    {
        public int? ProductionSystemId { get; set; }
        public int? ChangeStaffId { get; set; }
        public int? ChargerId { get; set; }
        public string chargerName { get; set; }
        public DateTime? EndTime { get; set; }
        public int? Extend { get; set; }
        public int Id { get; set; }
        public int? InerTypeId { get; set; }
        public string Name { get; set; }
        public DateTime? PlanEndTime { get; set; }
        public DateTime? PlanStartTime { get; set; }
        public int? ProductStatus { get; set; }
        public DateTime? StartTime { get; set; }
        /// <summary>
        /// A nullable double, unlike the int? FileSize used in the document and software holders.
        /// </summary>
        public double? FileSize { get; set; }
        public DateTime? AssignTime { get; set; }
        public string ProjecName { get; set; }
        public string ProductName { get; set; }
        public string ExtendEx { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add images without a null check.
        /// </summary>
        public List<ProductionTaskImage> ProductionTaskImages { get; set; } = new List<ProductionTaskImage>();
        public string ChangeStaffName { get; set; }
        /// <summary>
        /// A plain int, so it stays 0 unless a caller sets it.
        /// </summary>
        public int sortId { get; set; }
        public string Describle { get; set; }
        public string No { get; set; }
        public string pdfPath { get; set; }
        public string RejectReason { get; set; }
        public string FileIcon { get; set; }
        public string FilePath { get; set; }
    }
}
