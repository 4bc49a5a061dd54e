/*
 * Delivery record for a production system, holding the date, manager id, address, recipient and
 * order details. StaffIds is a single string rather than a list, so any group of staff ids is kept
 * as one text value.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeliverInfo
    {
        public int Id { get; set; }
        public int ProductionSystemId { get; set; }
        public DateTime? DeliverDate { get; set; }
        public int? DeliverManagerId { get; set; }
        public string StaffIds { get; set; }
        public string DeliverWay { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryPhone { get; set; }
        public string OrderNo { get; set; }
    }
}
