/*
 * A NotMapped transport model that extends a platform car with its configuration. It carries the
 * bogie, maximum and tectonic speeds, production and last yearly inspection dates, and customer.
 * It also holds application and approval fields with a reback reason, and lists of systems and
 * configuration groups. History ids and IsHistory flags like the ones here recur in the group,
 * parameter, equipment, document, software and system models below.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    [NotMapped]
    public partial class PlatformCarConfigInfo : PlatformCarInfo
    {
        public int LoginStaffId { get; set; }
        public string Bogie { get; set; }
        public string CarNo { get; set; }
        public DateTime LastYearlyInspectionDate { get; set; }
        /// <summary>
        /// The speeds are float values, single precision, unlike the double used for FileSize
        /// elsewhere.
        /// </summary>
        public float MaximumSpeed { get; set; }
        public int PlatformCarInfoId { get; set; }
        public float TectonicSpeed { get; set; }
        public DateTime DateOfProduction { get; set; }
        public int CustomerInfoId { get; set; }
        /// <summary>
        /// Both lists start empty, so a new configuration can be filled without null checks.
        /// </summary>
        public List<PlatformSystemInfo> PlatformSystemInfos { get; set; } = new List<PlatformSystemInfo>();
        public List<PlatformConfigGroupInfo> PlatformConfigGorupInfos { get; set; } = new List<PlatformConfigGroupInfo>();
        public int HistoryPlatformCarConfigInfoId { get; set; }
        /// <summary>
        /// Status and CurrentStatus are both ProjectStatusEnum values and are set independently
        /// here.
        /// </summary>
        public ProjectStatusEnum Status { get; set; }
        public int ApproveId { get; set; }
        public ProjectStatusEnum CurrentStatus { get; set; }
        public int AplicationId { get; set; }
        public DateTime AplictionDate { get; set; }
        public DateTime ApproveDate { get; set; }
        public bool IsHistory { get; set; }
        public string AplicationName { get; set; }
        public string ApproveName { get; set; }
        public string CustomerName { get; set; }
        public string RebackReason { get; set; }
    }
}
