/*
 * Holds the header of one plan: name and number, project and platform car config ids, application
 * and approval data, and a set of nullable dates covering planning, end and knot times.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanInfo
    {
        public int? AplicationId { get; set; }
        public int? ApproveId { get; set; }
        public int? EstimateWorkload { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public int? PlatformCarConfigId { get; set; }
        public int? ProjectId { get; set; }
        /// <summary>
        /// Status and CurrentStatus are separate nullable ints, and this class does not define what
        /// their values mean.
        /// </summary>
        public int? Status { get; set; }
        public int? Type { get; set; }
        public int? CurrentStatus { get; set; }
        public int? Extend { get; set; }
        /// <summary>
        /// Every date here is DateTime?, so unset dates are null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? ApplicationDate { get; set; }
        public DateTime? ApproveDate { get; set; }
        public DateTime? CreatDate { get; set; }
        public DateTime? KnotTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? PlanEndTime { get; set; }
        public DateTime? PlanStartTime { get; set; }
        /// <summary>
        /// Free-text reasons and remarks, which stay null until set.
        /// </summary>
        public string ApplyKnotRemark { get; set; }
        public string KnotRebackReason { get; set; }
        public string RebackReason { get; set; }
        public string ExtendEx { get; set; }
    }
}
