/*
 * Delivery request record linking applicant, approver, deliverer, project, customer, contract,
 * changed contract and factory by nullable ids. It keeps nullable application and approval dates
 * beside a required CreatDate, and it carries delivery and receiving contact details and remarks
 * as strings.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeliverManager
    {
        public int Id { get; set; }
        public DateTime CreatDate { get; set; }
        public int? ApplicatUserId { get; set; }
        public int? ApprovalPersonId { get; set; }
        public int? DeliverPersonId { get; set; }
        public int? ProjectId { get; set; }
        public int? CustomerId { get; set; }
        public int? ContractInfoId { get; set; }
        public int? ChangeContractId { get; set; }
        public int? DeliverFactoryId { get; set; }
        public DateTime? ApplicatDate { get; set; }
        public DateTime? ApprovalDate { get; set; }
        /// <summary>
        /// Statue and DeliverType are nullable ints with no enum attached, so their meaning rests
        /// entirely on the code that writes them.
        /// </summary>
        public int? Statue { get; set; }
        public int? DeliverType { get; set; }
        /// <summary>
        /// IsBreak is an int rather than a bool, so null, zero and any other value can all be
        /// stored.
        /// </summary>
        public int? IsBreak { get; set; }
        public string No { get; set; }
        public string Name { get; set; }
        public string PurchaseNo { get; set; }
        public string DeliverAddress { get; set; }
        public string DeliverPhone { get; set; }
        public string ReceivingAddress { get; set; }
        public string ReceivingPersonName { get; set; }
        public string ReceivingPhone { get; set; }
        public string Remark { get; set; }
        public string ConclusionReback { get; set; }
        public string TempOrderNo { get; set; }
        public string Reback { get; set; }
        public string ConclusionMark { get; set; }
    }
}
