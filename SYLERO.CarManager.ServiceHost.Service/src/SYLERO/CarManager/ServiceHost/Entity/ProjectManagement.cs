/*
 * Describes one project: its name, number and type, its start, end and concluding dates, and the
 * person and department in charge.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProjectManagement
    {
        public int Id { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNo { get; set; }
        public DateTime? Concludingdate { get; set; }
        /// <summary>
        /// This id is stored as a string, unlike the int ids on the other entities, so comparing it
        /// with an int id needs a conversion.
        /// </summary>
        public string PersonInChargeId { get; set; }
        public string PartmentInCharge { get; set; }
        public string PersonInCharge { get; set; }
        public DateTime? ProjectStartTime { get; set; }
        public DateTime? ProjectEndtime { get; set; }
        public string ProjectType { get; set; }
    }
}
