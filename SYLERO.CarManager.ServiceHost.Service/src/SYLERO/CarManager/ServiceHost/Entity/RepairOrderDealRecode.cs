/*
 * Records one handling step on a repair order: the date, person, status, reason and remark. Every
 * member except Id can be null.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class RepairOrderDealRecode
    {
        public DateTime? DealDate { get; set; }
        public int? RepairOrderId { get; set; }
        public int? Status { get; set; }
        public int? DealPersonId { get; set; }
        public string Remake { get; set; }
        public string Reason { get; set; }
        public int Id { get; set; }
    }
}
