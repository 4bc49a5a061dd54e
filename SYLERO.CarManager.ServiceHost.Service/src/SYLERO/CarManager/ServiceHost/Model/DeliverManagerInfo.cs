/*
 * Gathers a delivery order in one object. It holds the ids of the applicant, approver, customer,
 * contract, project and delivering factory, along with their display names and numbers, addresses,
 * phones, remarks and a DeliverStatus. It also holds four child lists: out-storage orders,
 * production system records, deliver lines and check records. Each list starts empty, so callers
 * can add to it without a null check. CreatDate, ApplicatDate and ApprovalDate are DateTime
 * values, but DeliverDate and CheckDate are strings that carry whatever text the caller puts in.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class DeliverManagerInfo
    {
        public string No { get; set; }
        public DateTime CreatDate { get; set; }
        public List<OutStorageInfo> OutStorageInfos { get; set; } = new List<OutStorageInfo>();
        public List<ResProductionSystemRecode> ProductionSystemRecodes { get; set; } = new List<ResProductionSystemRecode>();
        public int Id { get; set; }
        public int DeliverType { get; set; }
        public int ApplicatUserId { get; set; }
        public int ContractInfoId { get; set; }
        public int ProjectId { get; set; }
        public DateTime ApplicatDate { get; set; }
        public DateTime ApprovalDate { get; set; }
        public int CustomerId { get; set; }
        public int DeliverPersonId { get; set; }
        public int DeliverFactoryId { get; set; }
        /// <summary>
        /// Statue starts at DeliverStatus.Saving, the enum's 0 value, until it is set.
        /// </summary>
        public DeliverStatus Statue { get; set; }
        public int ApprovalPersonId { get; set; }
        /// <summary>
        /// ChangeContractId pairs with the ChangeContractNo string below, and it reads 0 when no id
        /// has been assigned.
        /// </summary>
        public int ChangeContractId { get; set; }
        public bool IsBreak { get; set; }
        public List<ResDeliverInfo> DeliverInfos { get; set; } = new List<ResDeliverInfo>();
        public List<ResCheckInfo> CheckInfos { get; set; } = new List<ResCheckInfo>();
        public string ApplicatUserName { get; set; }
        public string ApprovalPerson { get; set; }
        public string ContractInfoNo { get; set; }
        public string CustomerName { get; set; }
        public string DeliverFactory { get; set; }
        public string DeliverPersonName { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNo { get; set; }
        public string DeliverDate { get; set; }
        public string ChangeContractNo { get; set; }
        public string Name { get; set; }
        public string CheckDate { get; set; }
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
