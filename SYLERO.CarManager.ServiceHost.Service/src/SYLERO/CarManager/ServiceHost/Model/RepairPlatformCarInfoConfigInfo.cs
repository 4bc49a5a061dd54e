/*
 * Describes a vehicle platform configuration in a repair context: car identity, model, speeds,
 * bogie, customer and factory, inspection and production dates, and the application, approval and
 * repair staff with their dates. Its systems and configuration groups are held in
 * PlatformSystemInfos and PlatformConfigGorupInfos, both of which start empty.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class RepairPlatformCarInfoConfigInfo
    {
        /// <summary>
        /// Status and CurrentStatus are two separate ProjectStatusEnum fields, and the class does
        /// nothing to keep them in step.
        /// </summary>
        public ProjectStatusEnum Status { get; set; }
        public List<PlatformSystemInfo> PlatformSystemInfos { get; set; } = new List<PlatformSystemInfo>();
        public List<PlatformConfigGroupInfo> PlatformConfigGorupInfos { get; set; } = new List<PlatformConfigGroupInfo>();
        public DateTime AplictionDate { get; set; }
        public DateTime ApproveDate { get; set; }
        public DateTime DateOfProduction { get; set; }
        public DateTime LastYearlyInspectionDate { get; set; }
        /// <summary>
        /// MaximumSpeed and TectonicSpeed are float, so they hold roughly seven significant digits.
        /// </summary>
        public float MaximumSpeed { get; set; }
        public float TectonicSpeed { get; set; }
        public int Id { get; set; }
        public DateTime RepairApproveDate { get; set; }
        public DateTime RepairDate { get; set; }
        public ProjectStatusEnum CurrentStatus { get; set; }
        /// <summary>
        /// IsHistory, PlatformCarInfoConfigId and HistoryPlatformCarConfigId are independent
        /// fields; the class sets none of them from another.
        /// </summary>
        public bool IsHistory { get; set; }
        public int RepairOrderOrTaskId { get; set; }
        public int RepairApproveStaffId { get; set; }
        public string Abbreviation { get; set; }
        public int AplicationId { get; set; }
        public string AplicationName { get; set; }
        public int ApproveId { get; set; }
        public string ApproveName { get; set; }
        public string Bogie { get; set; }
        public string CarNo { get; set; }
        public int CustomerInfoId { get; set; }
        public string CustomerName { get; set; }
        public int? FactoryId { get; set; }
        public string FactoryName { get; set; }
        public int LoginStaffId { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public int PlatformCarInfoId { get; set; }
        public int TypId { get; set; }
        public int RepairStaffId { get; set; }
        public string RepairStaffName { get; set; }
        public string RepairApproveStaffName { get; set; }
        public int PlatformCarInfoConfigId { get; set; }
        public int HistoryPlatformCarConfigId { get; set; }
        public string ExtendEx { get; set; }
        public RepairPlatformCarInfoConfigType Type { get; set; }
        /// <summary>
        /// Extend is nullable here, while most sibling models use a plain int Extend, so readers
        /// must handle null.
        /// </summary>
        public int? Extend { get; set; }
        public string RebackReason { get; set; }
    }
}
