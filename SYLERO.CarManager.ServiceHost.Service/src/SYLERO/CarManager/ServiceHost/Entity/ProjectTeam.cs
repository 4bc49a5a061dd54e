/*
 * Describes one team tied to a system, a production and an optional project. It holds dates,
 * status, type, a name and a list of TeamMenber rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProjectTeam
    {
        public int Id { get; set; }
        public int SystemId { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? StartDate { get; set; }
        public int ProductionId { get; set; }
        public int? Extend { get; set; }
        public int Status { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Unlike the collections on ProductionInfo, this one has no ForeignKey attribute, so its
        /// key to TeamMenber comes from naming convention or other configuration.
        /// </summary>
        public virtual List<TeamMenber> TeamMenbers { get; set; }
        public string Name { get; set; }
        public int? ProjectId { get; set; }
        public DateTime? CreatTime { get; set; }
        public string ExtendEx { get; set; }
    }
}
