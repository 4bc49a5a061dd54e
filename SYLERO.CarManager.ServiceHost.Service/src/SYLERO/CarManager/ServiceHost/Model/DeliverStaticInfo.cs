/*
 * Flattens one delivery into a row of mostly text fields, with contract, order and record numbers,
 * system name and model, addresses, people and a remark. DeliverDate is its only DateTime.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class DeliverStaticInfo
    {
        public int Id { get; set; }
        public DateTime DeliverDate { get; set; }
        public string ContractNo { get; set; }
        /// <summary>
        /// DeliverAdress and ReceivingAdress keep this spelling, so any binding by name must use
        /// it.
        /// </summary>
        public string DeliverAdress { get; set; }
        public string DeliverPerson { get; set; }
        public string OrderNo { get; set; }
        public string ReceivingAdress { get; set; }
        public string ReceivingPerson { get; set; }
        public string RecordNo { get; set; }
        public string Remark { get; set; }
        public string SystemModel { get; set; }
        public string SystemName { get; set; }
    }
}
