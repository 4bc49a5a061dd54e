/*
 * Describes one purchase plan: its number, name and department, its status, the applicant and
 * approver ids with their dates, and a reason text.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PurchasePlan
    {
        public DateTime? ApplicationDate { get; set; }
        public DateTime? ApproveDate { get; set; }
        public DateTime? CreatDate { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
        /// <summary>
        /// Status is nullable, so an unset status reads null rather than 0.
        /// </summary>
        public int? Status { get; set; }
        public int? ApplicationId { get; set; }
        public int? ApproveId { get; set; }
        public string Department { get; set; }
        public string Name { get; set; }
        public string RebackeResion { get; set; }
    }
}
