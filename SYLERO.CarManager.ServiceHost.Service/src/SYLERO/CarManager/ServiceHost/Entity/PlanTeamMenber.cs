/*
 * Places one staff id in a PlanTeam by PlanTeamId and marks whether that member is in charge.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanTeamMenber
    {
        /// <summary>
        /// IsCharger is a non-nullable int, so it reads 0 for members whose flag is never set.
        /// </summary>
        public int IsCharger { get; set; }
        public int? PlanTeamId { get; set; }
        public int? StaffId { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public int Id { get; set; }
    }
}
