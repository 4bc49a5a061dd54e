/*
 * Holds one member of a project team: the staff id and name, whether the member is the charger,
 * the SuerOK flag, and extend fields.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProjectMenber
    {
        public bool IsCharger { get; set; }
        public int StaffId { get; set; }
        public bool SuerOK { get; set; }
        public string StaffName { get; set; }
        public int Id { get; set; }
        public int Extend { get; set; }
        public string ExtendEx { get; set; }
    }
}
