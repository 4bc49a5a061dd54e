/*
 * A production record for a project and customer. It holds applicant, approver and charger (ids
 * and names), status, and several planned, real and delayed dates for manufacture, checks and
 * completion. It also has an order number and file, a reback reason, history fields, and its
 * systems, documents and platform car. PlatformSystemInfo derives from ProductionSystemInfo, so
 * production systems are the base that platform systems build on.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class Production
    {
        public DateTime ApplicatDate { get; set; }
        public int ApplicatId { get; set; }
        public DateTime ApprovalDate { get; set; }
        public int ApprovalPersonId { get; set; }
        public int ChargerId { get; set; }
        public DateTime CreateTime { get; set; }
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public int ProjectId { get; set; }
        /// <summary>
        /// Status and CurentStatus are both ProjectStatusEnum values and are set independently.
        /// </summary>
        public ProjectStatusEnum Status { get; set; }
        /// <summary>
        /// All these dates are non-nullable, so any date not yet reached reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime DelayLastCheckDate { get; set; }
        public DateTime DelayLastProdutDate { get; set; }
        public DateTime LastCheckDate { get; set; }
        public DateTime LastProductDate { get; set; }
        public DateTime PlanManufactureDate { get; set; }
        public DateTime RealManuFactureDate { get; set; }
        public DateTime ProductionKnotTime { get; set; }
        public string ModifyContent { get; set; }
        public bool IsSoftware { get; set; }
        public bool IsBreak { get; set; }
        /// <summary>
        /// Starts empty, as does DocmentInfos below, so entries can be added without null checks.
        /// </summary>
        public List<ProductionSystemInfo> ProductionSystemInfos { get; set; } = new List<ProductionSystemInfo>();
        public int Id { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public int? ProductTicketId { get; set; }
        public string ApprovalPersonName { get; set; }
        public string ChargerName { get; set; }
        public string RebackReason { get; set; }
        public string OrderFilePath { get; set; }
        public string OrderNo { get; set; }
        /// <summary>
        /// No initializer, so it stays null until a platform car is attached.
        /// </summary>
        public ProductionPlatformInfo PlatformCarInfo { get; set; }
        public ProjectStatusEnum CurentStatus { get; set; }
        public string ApplicatName { get; set; }
        public string CustomerName { get; set; }
        public string ProjectName { get; set; }
        public int HistoryCount { get; set; }
        public bool IsHistory { get; set; }
        public DateTime RealKnotTime { get; set; }
        public DateTime VersionDate { get; set; }
        public DateTime ApplicateKnotTime { get; set; }
        public List<DocmentInfo> DocmentInfos { get; set; } = new List<DocmentInfo>();
        /// <summary>
        /// A nullable ProductionId kept beside the non-nullable Id.
        /// </summary>
        public int? ProductionId { get; set; }
    }
}
