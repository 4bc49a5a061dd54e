/*
 * A team within a plan, with a name, start and end dates, creation time and member list.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlanTeamInfo
    {
        public DateTime CreatTime { get; set; }
        public DateTime EndDate { get; set; }
        public string Name { get; set; }
        public int PlanId { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// No initializer, so ProjectMenbers is null until it is set.
        /// </summary>
        public List<ProjectMenber> ProjectMenbers { get; set; }
        public int? Extend { get; set; }
        public int Id { get; set; }
        public string ExtendEx { get; set; }
    }
}
