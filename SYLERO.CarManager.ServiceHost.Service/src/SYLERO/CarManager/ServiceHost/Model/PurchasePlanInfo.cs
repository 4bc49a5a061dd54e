/*
 * Represents a purchase plan header with applicant, approver, dates, status and a rejection
 * reason. Its device lines live in PurchasePlanDeviceInfos, which starts empty.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PurchasePlanInfo
    {
        public string No { get; set; }
        public DateTime ApplicationDate { get; set; }
        public int ApplicationId { get; set; }
        /// <summary>
        /// ApproveDate and ApproveId are non-nullable, so a plan that has not been approved holds
        /// DateTime.MinValue and 0 unless set otherwise.
        /// </summary>
        public DateTime ApproveDate { get; set; }
        public int ApproveId { get; set; }
        public DateTime CreatDate { get; set; }
        public string Department { get; set; }
        public string Name { get; set; }
        public StatueType Status { get; set; }
        public List<PurchasePlanDeviceInfo> PurchasePlanDeviceInfos { get; set; } = new List<PurchasePlanDeviceInfo>();
        public int Id { get; set; }
        public string ApplicationName { get; set; }
        public string ApproveName { get; set; }
        public string RebackeResion { get; set; }
    }
}
