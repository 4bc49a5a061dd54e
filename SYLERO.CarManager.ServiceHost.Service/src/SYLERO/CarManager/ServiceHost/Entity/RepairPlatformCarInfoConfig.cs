/*
 * Describes one car configuration under repair: car number, bogie, speeds, production and last
 * yearly inspection dates, and the applicant, approver and repair staff ids with their dates.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class RepairPlatformCarInfoConfig
    {
        /// <summary>
        /// This is one nullable key, and this class alone does not say which table a given value
        /// refers to.
        /// </summary>
        public int? RepairOrderOrTaskId { get; set; }
        public int? Type { get; set; }
        public int? Status { get; set; }
        public DateTime? RepairApproveDate { get; set; }
        public int? RepairApproveStaffId { get; set; }
        public DateTime? RepairDate { get; set; }
        public int? RepairStaffId { get; set; }
        public DateTime? LastYearlyInspectionDate { get; set; }
        /// <summary>
        /// MaximumSpeed and TectonicSpeed are double?, so they hold fractional values, or null when
        /// absent.
        /// </summary>
        public double? MaximumSpeed { get; set; }
        public double? TectonicSpeed { get; set; }
        public DateTime? DateOfProduction { get; set; }
        public int? AplicationId { get; set; }
        public DateTime? ApplicationDate { get; set; }
        public int? ApproveId { get; set; }
        public DateTime? ApproveDate { get; set; }
        public int? CustomerInfoId { get; set; }
        public int Id { get; set; }
        public int? PlatformCarInfoId { get; set; }
        public int? HistoryPlatformCarConfigId { get; set; }
        public string Bogie { get; set; }
        public string CarNo { get; set; }
        /// <summary>
        /// CurrentStatus and Status are two separate nullable ints, and setting one does not change
        /// the other.
        /// </summary>
        public int? CurrentStatus { get; set; }
        public int? PlatformCarInfoConfigId { get; set; }
        public string ExtendEx { get; set; }
        public int? Extend { get; set; }
        public string RebackReason { get; set; }
    }
}
