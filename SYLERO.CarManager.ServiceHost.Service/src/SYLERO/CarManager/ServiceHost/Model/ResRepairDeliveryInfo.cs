/*
 * Plain data holder for a repair delivery: the courier, logistics and receiver details, the
 * attached file, and a link to the repair order by id and number. DeliveryDateTime and FileSize
 * are non-nullable, so when unset they read as DateTime.MinValue and 0.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResRepairDeliveryInfo
    {
        public DateTime DeliveryDateTime { get; set; }
        public int FileSize { get; set; }
        public int RepairOrderId { get; set; }
        public int? DeliveryPersonId { get; set; }
        public string DeliveryPersonName { get; set; }
        public string CourierNo { get; set; }
        public string FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public int Id { get; set; }
        public string LogisticsCompany { get; set; }
        public string RepairOrderNo { get; set; }
        public string Address { get; set; }
        public string Receiver { get; set; }
        public string ReceiverConnecte { get; set; }
    }
}
