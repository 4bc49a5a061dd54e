/*
 * Plain data holder for a dispatch record, with auto-properties only and no logic, so nothing is
 * checked or derived here. The nullable ids can tell "not set" apart from zero. The plain int,
 * enum and DateTime members read as 0, the first enum value, or DateTime.MinValue when a caller
 * leaves them unset.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResDispatchInfo
    {
        public ProblemGrade Grade { get; set; }
        public DispatchStatus Status { get; set; }
        public int? SolverId { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add images or enumerate it without a null check.
        /// </summary>
        public List<DispatchImageInfo> DispatchImageInfos { get; set; } = new List<DispatchImageInfo>();
        public string ProductionName { get; set; }
        public int? ProductionId { get; set; }
        public int? PlatformconfigId { get; set; }
        public int? productionTaskId { get; set; }
        public DispatchType Type { get; set; }
        public string productionTaskName { get; set; }
        public string ProjectName { get; set; }
        /// <summary>
        /// Non-nullable, so if it is never assigned it reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime SolveDate { get; set; }
        public int? StaffId { get; set; }
        public DateTime SubmintDate { get; set; }
        public string Title { get; set; }
        public string ProductionSystemName { get; set; }
        public int RightType { get; set; }
        public int? ProductionSystemId { get; set; }
        public RepairProblemStatus RepairProblemStatus { get; set; }
        public string SolvingName { get; set; }
        public string staffName { get; set; }
        public int? LoginStaffId { get; set; }
        public int ProjectId { get; set; }
        public int Id { get; set; }
        public string SolveOpinion { get; set; }
        public string Difficult { get; set; }
    }
}
