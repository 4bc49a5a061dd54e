/*
 * Holds an in-storage order and its details. These include type, status, applicant, receiving and
 * stock persons, quality inspector, factory, order, contract and purchase details, and amounts. It
 * has two child lists, Materials and InStorageFileInfos, and both start empty. Links to a borrow,
 * an out-storage order, a production or a factory are nullable and read null when unset. RepairId
 * is a plain int, so an unset repair link reads 0 instead.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class InStorageInfo
    {
        public string No { get; set; }
        /// <summary>
        /// Type is a plain int with no enum bound to it in this class.
        /// </summary>
        public int Type { get; set; }
        public DateTime CreatDate { get; set; }
        public int Statue { get; set; }
        public int ApplicatUserId { get; set; }
        public DateTime ApplicatDate { get; set; }
        public DateTime DateTime { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime QualityDate { get; set; }
        public string FactoryName { get; set; }
        public string OrderNo { get; set; }
        public string PurchaseWay { get; set; }
        public string ContractNo { get; set; }
        public int InPersonId { get; set; }
        public string ApplicatUserNo { get; set; }
        public List<Material> Materials { get; set; } = new List<Material>();
        public int RepairId { get; set; }
        public bool IsInput { get; set; }
        public int Id { get; set; }
        public int? StockPersonId { get; set; }
        public int? BorrowId { get; set; }
        public string ApplicatUserName { get; set; }
        public string InPersonName { get; set; }
        public string StockPersonName { get; set; }
        public int IsToTovoid { get; set; }
        public int? OutStorageId { get; set; }
        public int? ProductionId { get; set; }
        public string ProductionNo { get; set; }
        public List<InStorageFile> InStorageFileInfos { get; set; } = new List<InStorageFile>();
        public int? FactoryId { get; set; }
        public string InPersonNo { get; set; }
        public string StockPersonNo { get; set; }
        public int QualityInspectorId { get; set; }
        public string QualityInspectorName { get; set; }
        public string Contract { get; set; }
        public string OrderName { get; set; }
        public string PurchaseName { get; set; }
        public string PurchasePhone { get; set; }
        /// <summary>
        /// Amount and TaxAmount are ints, so they hold whole numbers only, while Material.Price is
        /// a decimal.
        /// </summary>
        public int Amount { get; set; }
        public int TaxAmount { get; set; }
        public string RebackeReason { get; set; }
        public string DeviceVoucher { get; set; }
    }
}
