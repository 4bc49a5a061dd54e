/*
 * Plain data holder for one task in a plan, carrying assignment, schedule, status, a reject reason
 * and an attached file. It has no behaviour, and every int, double and date property except Id is
 * nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlanTask
    {
        public int? AssignPersonId { get; set; }
        public int? PlanId { get; set; }
        public DateTime? AssignDate { get; set; }
        public int? ChargerId { get; set; }
        public DateTime? EndDate { get; set; }
        public int? Extend { get; set; }
        /// <summary>
        /// FileSize is a double? here, while some sibling types use int?, so copying it to them
        /// needs an explicit cast.
        /// </summary>
        public double? FileSize { get; set; }
        public int? IsChangeTask { get; set; }
        public int? IsDelete { get; set; }
        public DateTime? PlanEndDate { get; set; }
        public DateTime? PlanStartDate { get; set; }
        public int? Status { get; set; }
        public DateTime? StartData { get; set; }
        public int? PlanTaskId { get; set; }
        public string ChargerName { get; set; }
        /// <summary>
        /// FileIcon is a byte array here, unlike the string FileIcon on HistoryPlanTaskFile and
        /// several other sibling types.
        /// </summary>
        public byte[] FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string RejectReason { get; set; }
        public int? GroupId { get; set; }
        public string Describe { get; set; }
        public string ExtendEx { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public string Address { get; set; }
    }
}
