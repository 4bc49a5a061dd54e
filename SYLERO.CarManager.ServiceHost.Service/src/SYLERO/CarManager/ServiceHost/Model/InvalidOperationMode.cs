/*
 * Describes a void request: the applicant's id, name, number and date, the approver's id, name,
 * number and date, a reason, a rejection reason, a type code and a VoidOrderStatus.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class InvalidOperationMode
    {
        public DateTime AplicationDate { get; set; }
        public int AplicationId { get; set; }
        public DateTime ApprovalDate { get; set; }
        public int ApprovalPersonId { get; set; }
        public string No { get; set; }
        /// <summary>
        /// Status defaults to Through, the enum's 0 value, so a newly created object reads as
        /// Through until Status is set.
        /// </summary>
        public VoidOrderStatus Status { get; set; }
        public int Type { get; set; }
        public string AplicationName { get; set; }
        public string ApprovalPersonName { get; set; }
        public int Id { get; set; }
        public string Reason { get; set; }
        public string AplicationNo { get; set; }
        public string ApprovalPersonNo { get; set; }
        public string RebackeReson { get; set; }
    }
}
