/*
 * Flat delivery row that holds system name and model, contract, order and record numbers,
 * deliverer and receiving details as strings rather than foreign keys; only Id and the optional
 * DeliverDate are not strings.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeliverStaticView
    {
        public int Id { get; set; }
        public DateTime? DeliverDate { get; set; }
        public string SystemName { get; set; }
        public string ContractNo { get; set; }
        public string DeliverAddress { get; set; }
        public string DeliverPerson { get; set; }
        public string OrderNo { get; set; }
        public string ReceivingAddress { get; set; }
        public string ReceivingPersonName { get; set; }
        public string RecordNo { get; set; }
        public string Remark { get; set; }
        public string SystemModel { get; set; }
    }
}
