/*
 * Describes a named team for a plan with creation, start and end dates; all of the dates are
 * nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanTeam
    {
        public int? PlanId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Spelled CreatTime; compare CreatDate on PlanInfo, which uses a different suffix.
        /// </summary>
        public DateTime? CreatTime { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? StartDate { get; set; }
        public int? Extend { get; set; }
        public string Name { get; set; }
        public string ExtendEx { get; set; }
    }
}
