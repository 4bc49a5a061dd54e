/*
 * Plain data holder for a production task. It holds schedule times, a status, the charger and the
 * changing staff, a reject reason, and file and pdf paths.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryProductionTask
    {
        public string ExtendEx { get; set; }
        public int? ProductionTaskId { get; set; }
        /// <summary>
        /// FileSize is a double?, and FileIcon below is a string, not the byte array used on
        /// HistoryPlanTask.
        /// </summary>
        public double? FileSize { get; set; }
        public int? InerTypeId { get; set; }
        public int? ChangeStaffId { get; set; }
        public int? ChargerId { get; set; }
        /// <summary>
        /// chargerName sits beside ChargerId; setting one does not update the other.
        /// </summary>
        public string chargerName { get; set; }
        public DateTime? EndTime { get; set; }
        public int? Extend { get; set; }
        public string Name { get; set; }
        public DateTime? PlanEndTime { get; set; }
        public DateTime? PlanStartTime { get; set; }
        public int? ProductStatus { get; set; }
        public DateTime? StartTime { get; set; }
        public int Id { get; set; }
        public string ChangeStaffName { get; set; }
        public string Describle { get; set; }
        public string No { get; set; }
        public string pdfPath { get; set; }
        public string RejectReason { get; set; }
        public string FilePath { get; set; }
        public string FileIcon { get; set; }
    }
}
