/*
 * Outbound storage record that ties applicant, approver, out person, stock person, customer,
 * charger, factory and project by nullable id, and often by number or name as well. It keeps
 * application, approval, creation and return dates, and its material lines sit in OutMaterials, a
 * navigation list that starts out empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceOutStorage
    {
        public int? ApplicatUserId { get; set; }
        public int? ApprovalPersonId { get; set; }
        public int? OutPersonId { get; set; }
        public int? StockPersonId { get; set; }
        public int? CustomerId { get; set; }
        public int Id { get; set; }
        public DateTime? ApplicatDate { get; set; }
        public DateTime? ApprovalDate { get; set; }
        public DateTime? CreatDate { get; set; }
        public string ProductionNo { get; set; }
        public DateTime? DateTime { get; set; }
        public string No { get; set; }
        public string ProjectName { get; set; }
        public int? Statue { get; set; }
        public int? IsToTovoid { get; set; }
        public int? Type { get; set; }
        public int? IsInput { get; set; }
        public DateTime? RebackDate { get; set; }
        public int? RetrunStatus { get; set; }
        public string SystemRemark { get; set; }
        /// <summary>
        /// DeliverManagerId is a required int while every other link id here is nullable, so a
        /// record whose value is never set holds 0 rather than null.
        /// </summary>
        public int DeliverManagerId { get; set; }
        public int? Extend { get; set; }
        public string ProjectNo { get; set; }
        public string ApplicatUserNo { get; set; }
        public string ApprovalPersonNo { get; set; }
        public string OutPersonNo { get; set; }
        public string StockPersonNo { get; set; }
        public string CustomerNo { get; set; }
        public string ReceivingAddress { get; set; }
        public string ChargerName { get; set; }
        public string FctoryName { get; set; }
        public string MoveType { get; set; }
        public string DeviceVoucher { get; set; }
        public string ContractNo { get; set; }
        public string Remark { get; set; }
        public string Contacts { get; set; }
        public string ContactsWay { get; set; }
        public int? ProductionId { get; set; }
        public int? OutStorageId { get; set; }
        /// <summary>
        /// ForeignKey names OutStorageId as the property on OutMaterial that refers back to this
        /// record; the list is created up front so that new records can gain lines without a null
        /// check.
        /// </summary>
        [ForeignKey("OutStorageId")]
        public virtual List<OutMaterial> OutMaterials { get; set; } = new List<OutMaterial>();
        /// <summary>
        /// Conclusion is a nullable bool, so it holds three states: true, false and not set.
        /// </summary>
        public bool? Conclusion { get; set; }
        public int? TotalAmount { get; set; }
        public string RebackeReason { get; set; }
        public int? ChargerId { get; set; }
        public int? FctoryId { get; set; }
        public int? ProjectId { get; set; }
    }
}
