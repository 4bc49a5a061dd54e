/*
 * Records one approval step for a production: who applied and who approved, the creation and
 * approval dates, an integer Status, and the reasons given. Both dates are nullable, so they stay
 * null until assigned.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionKnot
    {
        public DateTime? CreatDate { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public int ProductionId { get; set; }
        /// <summary>
        /// Status is a plain int rather than an enum, so the type does not restrict which values it
        /// may hold.
        /// </summary>
        public int Status { get; set; }
        public int? ApproveId { get; set; }
        public string AplicationName { get; set; }
        public string ApproveName { get; set; }
        public string ProductionName { get; set; }
        public int? AplicationId { get; set; }
        public int Id { get; set; }
        public string RebackResson { get; set; }
        public string KnotResson { get; set; }
    }
}
