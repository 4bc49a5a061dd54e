/*
 * Dispatch record linking staff, solver, production, production task, production system and
 * platform config by nullable ids, with optional type, status, grade and right-type codes. It
 * keeps submit and solve dates plus title, solve opinion and difficulty text; only Id is
 * non-nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DispatchInfo
    {
        public int? StaffId { get; set; }
        public int? Type { get; set; }
        public int? Status { get; set; }
        public int? ProductionId { get; set; }
        public int? productionTaskId { get; set; }
        public int? ProductionSystemId { get; set; }
        public int? SolverId { get; set; }
        public int? Grade { get; set; }
        public int? PlatformConfigId { get; set; }
        public DateTime? SolveDate { get; set; }
        public DateTime? SubmintDate { get; set; }
        public int? RightType { get; set; }
        public string Title { get; set; }
        public int Id { get; set; }
        public string SolveOpinion { get; set; }
        public string Difficult { get; set; }
    }
}
