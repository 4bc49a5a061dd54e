/*
 * Joins a project and a system by their ids and carries the names and numbers of each side, plus
 * the system model.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProjectSystemInfo
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public int SystemId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNo { get; set; }
        public string SystemName { get; set; }
        public string SystemNo { get; set; }
        public string SystemModel { get; set; }
    }
}
