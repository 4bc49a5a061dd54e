/*
 * Plain data holder for a plan record, with its ids, names, dates and two child lists, and no
 * logic. Every date member is a non-nullable DateTime, so any that are left unset read as
 * DateTime.MinValue. Both lists start empty, so callers can fill or enumerate them without a null
 * check.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResPlanInfo
    {
        public int AplicationId { get; set; }
        public DateTime ApplicationDate { get; set; }
        public DateTime ApproveDate { get; set; }
        public int ApproveId { get; set; }
        public int EstimateWorkload { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public int PlatformCarConfigId { get; set; }
        public int ProjectId { get; set; }
        public PlanStatus Status { get; set; }
        public PlanType Type { get; set; }
        public DateTime CreatDate { get; set; }
        public DateTime KnotTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime PlanEndTime { get; set; }
        public DateTime PlanStartTime { get; set; }
        /// <summary>
        /// Extend is an int while ExtendEx holds a string; nothing in this class ties the two
        /// together.
        /// </summary>
        public int Extend { get; set; }
        public bool IsHistory { get; set; }
        /// <summary>
        /// A plain int, so a plan with no history link set reads as 0.
        /// </summary>
        public int HistoryPlanId { get; set; }
        public List<PlatformSystemInfo> PlatformSystemInfos { get; set; } = new List<PlatformSystemInfo>();
        public List<PlanGroupInfo> PlanGroupInfos { get; set; } = new List<PlanGroupInfo>();
        /// <summary>
        /// Plain int, so it stays 0 unless a caller sets it.
        /// </summary>
        public int LoginStaffId { get; set; }
        public string AplicationName { get; set; }
        public string ApproveName { get; set; }
        public string CarNo { get; set; }
        public string ProjectName { get; set; }
        public string ApplyKnotRemark { get; set; }
        public string KnotRebackReason { get; set; }
        public string RebackReason { get; set; }
        public string ExtendEx { get; set; }
    }
}
