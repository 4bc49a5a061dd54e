/*
 * Tracks a request to move an out-storage return date. It records each stage (application,
 * approval and confirmation) with a staff id, a name and a date. OldReturnDate and NewReturnDate
 * hold the date before and after the change.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class DeviceOutStorageRenewInfo
    {
        /// <summary>
        /// StatueType gives several names to one value, so a value read back may print under a
        /// different name than the one that was assigned.
        /// </summary>
        public StatueType Status { get; set; }
        public DateTime NewReturnDate { get; set; }
        public DateTime AplicatDate { get; set; }
        public DateTime ApproveDate { get; set; }
        public DateTime OldReturnDate { get; set; }
        public DateTime SureDate { get; set; }
        /// <summary>
        /// Id is a string here, unlike the int ids of the other models.
        /// </summary>
        public string Id { get; set; }
        public int? ApproveStaffId { get; set; }
        public int? SureStaffId { get; set; }
        public int? OutStorageId { get; set; }
        public int? AplicatStaffId { get; set; }
        public string AplicatStaffName { get; set; }
        public string ApproveStaffName { get; set; }
        public string SureStaffName { get; set; }
        public string RebackReason { get; set; }
        public string SuerRemark { get; set; }
        public string Reason { get; set; }
    }
}
