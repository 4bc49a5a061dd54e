/*
 * Logs one handling step of a repair order: the RepairStatus reached, when it happened, who
 * handled it, and the remark and reason text.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class RepairOrderDealRecodeInfo
    {
        public RepairStatus Status { get; set; }
        public DateTime DealDate { get; set; }
        public int RepairOrderId { get; set; }
        public int DealPersonId { get; set; }
        public string DealPersonName { get; set; }
        public string Remake { get; set; }
        public string Reason { get; set; }
        public int Id { get; set; }
    }
}
