/*
 * Describes a delivery of a production system: date, way, address, recipient and order number, the
 * delivery manager, and a DeliverFileInfoes list that starts empty.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResDeliverInfo
    {
        public DateTime? DeliverDate { get; set; }
        public List<DeliverFileInfo> DeliverFileInfoes { get; set; } = new List<DeliverFileInfo>();
        public int DeliverManagerId { get; set; }
        /// <summary>
        /// StaffNames and StaffIds are each a single string, so several staff would have to be
        /// packed into one value. The packing format is not defined here.
        /// </summary>
        public string StaffNames { get; set; }
        public int Id { get; set; }
        public int ProductionSystemId { get; set; }
        public string StaffIds { get; set; }
        public string DeliverWay { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryPhone { get; set; }
        public string OrderNo { get; set; }
    }
}
