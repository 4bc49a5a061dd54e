/*
 * Describes a team set up for a production or project, with group name, status, type, creation
 * time, optional start and end dates, and its members.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProjectTeamInfo
    {
        public DateTime CreatTime { get; set; }
        /// <summary>
        /// Unlike most list properties in these models, ProjectMenbers has no initializer. It is
        /// null until assigned, so callers must check it before iterating.
        /// </summary>
        public List<ProjectMenber> ProjectMenbers { get; set; }
        public string GroupName { get; set; }
        public int Extend { get; set; }
        public int ProductionId { get; set; }
        public int? ProjectId { get; set; }
        public ProductStatusEnum Status { get; set; }
        public int SystemId { get; set; }
        public int Type { get; set; }
        public string ProductionName { get; set; }
        public int Id { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string ProjectName { get; set; }
        public string ExtendEx { get; set; }
    }
}
