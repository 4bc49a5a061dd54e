/*
 * Carries a repair order end to end: submission, assignment, planned and actual handling dates,
 * status, customer and contact details, platform system and project links, delivery and courier
 * data, and rework and solution notes. Attached files and equipment changes live in FileInfos and
 * RepairEquipmentInfos, both of which start empty.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class RepairOrderInfo
    {
        /// <summary>
        /// Every date field in this class is a non-nullable DateTime. A stage that has not been
        /// reached therefore reads DateTime.MinValue unless the filler assigns something else, and
        /// a check for an unreached stage would compare against that value.
        /// </summary>
        public DateTime ActualEndDate { get; set; }
        public DateTime ActualStartDate { get; set; }
        public DateTime AssignorDate { get; set; }
        public int AssignorId { get; set; }
        public int CustomerInfoId { get; set; }
        public int DealStaffId { get; set; }
        public int PauseStaute { get; set; }
        public DateTime PlanDealEndDate { get; set; }
        public DateTime PlanDealStartDate { get; set; }
        public int PlatCarConfigId { get; set; }
        public int PlatformSystemId { get; set; }
        /// <summary>
        /// Status uses the RepairStatus enum, while Type and PauseStaute are plain ints with no
        /// enum.
        /// </summary>
        public RepairStatus Status { get; set; }
        public DateTime SubmitDate { get; set; }
        public int SubmitStaffId { get; set; }
        public bool CanRepetition { get; set; }
        public DateTime DeliveryDate { get; set; }
        public DateTime ReworkDate { get; set; }
        public string SerialNo { get; set; }
        public string NewNo { get; set; }
        public string CustomerName { get; set; }
        public List<RepairOrderFileInfo> FileInfos { get; set; } = new List<RepairOrderFileInfo>();
        public List<RepairEquipmentInfo> RepairEquipmentInfos { get; set; } = new List<RepairEquipmentInfo>();
        /// <summary>
        /// LoginStaffId is a separate field alongside SubmitStaffId, AssignorId and DealStaffId;
        /// nothing in the class ties it to any of them.
        /// </summary>
        public int LoginStaffId { get; set; }
        public DateTime ConfirmDate { get; set; }
        public DateTime SolutionDate { get; set; }
        public string No { get; set; }
        public int? DispatchInfoId { get; set; }
        public int Id { get; set; }
        public int? ProjectId { get; set; }
        public string platformSystemNo { get; set; }
        public string ProjectName { get; set; }
        public string Name { get; set; }
        public string Remake { get; set; }
        public int? ProductionId { get; set; }
        public string PlatformSystemName { get; set; }
        public string SysteamModel { get; set; }
        /// <summary>
        /// Pay is nullable, so an order may carry no value for it.
        /// </summary>
        public int? Pay { get; set; }
        public string SubmitStaffName { get; set; }
        public string AssignorName { get; set; }
        public string CarNo { get; set; }
        public string DealStaffName { get; set; }
        public string ProductionName { get; set; }
        public string DealRemrk { get; set; }
        public string Contacts { get; set; }
        public string ContactWayOne { get; set; }
        public string ContactWayTwo { get; set; }
        public string Description { get; set; }
        public string CourierNo { get; set; }
        public string DealWay { get; set; }
        public string LogisticsCompany { get; set; }
        public string RepetitionWay { get; set; }
        public string ReworkStatus { get; set; }
        public string SolutionRemark { get; set; }
        public int Type { get; set; }
        public string ApprovalSuggestion { get; set; }
    }
}
