/*
 * Request to change a return date on an outbound record, keeping the old and new return dates, the
 * applicant, approver and confirmer ids with their dates, and the reasons. Unlike most records
 * here, its Id is a string rather than an int.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceOutStorageRenew
    {
        public int? OutStorageId { get; set; }
        public int? Status { get; set; }
        public string Id { get; set; }
        public int? AplicatStaffId { get; set; }
        public int? ApproveStaffId { get; set; }
        public int? SureStaffId { get; set; }
        public DateTime? AplicatDate { get; set; }
        public DateTime? ApproveDate { get; set; }
        public DateTime? NewReturnDate { get; set; }
        public DateTime? OldReturnDate { get; set; }
        public DateTime? SureDate { get; set; }
        public string RebackReason { get; set; }
        public string SuerRemark { get; set; }
        public string Reason { get; set; }
    }
}
