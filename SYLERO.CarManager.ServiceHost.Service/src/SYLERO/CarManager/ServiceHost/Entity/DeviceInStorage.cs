/*
 * Inbound storage record whose header fields carry status, numbers, dates, people by both id and
 * number, order, contract and purchase details, and optional links to an out-storage, repair,
 * borrow or production record. Its line items sit in InMaterialInfoes, a navigation list that
 * starts out empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceInStorage
    {
        public int Statue { get; set; }
        public string No { get; set; }
        public int? InPersonId { get; set; }
        public int? IsToTovoid { get; set; }
        public DateTime? CreatDate { get; set; }
        public int Id { get; set; }
        public int? RepairId { get; set; }
        public int? ApplicatUserId { get; set; }
        public DateTime? ApplicatDate { get; set; }
        public DateTime? DateTime { get; set; }
        public int? Type { get; set; }
        public DateTime? OrderDate { get; set; }
        public int? DeviceOutStorageId { get; set; }
        public DateTime? QualityDate { get; set; }
        public int? StockPersonId { get; set; }
        public int? ProductionId { get; set; }
        public int? IsInput { get; set; }
        /// <summary>
        /// ForeignKey names InStorageId as the key property on InMaterialInfo that points back to
        /// this record; the list is initialised so that a new instance can take lines without a
        /// null check.
        /// </summary>
        [ForeignKey("InStorageId")]
        public virtual List<InMaterialInfo> InMaterialInfoes { get; set; } = new List<InMaterialInfo>();
        public string FactoryName { get; set; }
        public string OrderNo { get; set; }
        public string PurchaseWay { get; set; }
        public string ContractNo { get; set; }
        public string ApplicatUserNo { get; set; }
        public string StockPersonNo { get; set; }
        public string InPersonNo { get; set; }
        public int? BorrowId { get; set; }
        public string PurchaseName { get; set; }
        /// <summary>
        /// QualityInspectorId is a required int while most other person ids here are nullable, so
        /// an unset inspector reads as 0 rather than null.
        /// </summary>
        public int QualityInspectorId { get; set; }
        public string QualityInspectorName { get; set; }
        public string RebackeReason { get; set; }
        public string Contract { get; set; }
        public string OrderName { get; set; }
        public string PurchasePhone { get; set; }
        public int? Amount { get; set; }
        public int? TaxAmount { get; set; }
        public string DeviceVoucher { get; set; }
    }
}
