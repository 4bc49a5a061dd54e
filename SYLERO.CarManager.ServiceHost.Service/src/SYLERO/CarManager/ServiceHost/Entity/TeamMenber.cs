/*
 * Entity row placing a StaffId in a ProjectTeamId. It carries the int flags IsCharger and SuerOK
 * and a nullable MenberId.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class TeamMenber
    {
        public int StaffId { get; set; }
        public int IsCharger { get; set; }
        public int SuerOK { get; set; }
        public int ProjectTeamId { get; set; }
        public int? MenberId { get; set; }
        public int Id { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
    }
}
