/*
 * Entity row with an applicant id and number, an approver id and number, and non-nullable
 * application and approval dates. It also holds a reason, a RebackeReson text, and nullable Type
 * and Status codes.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class TovoidOrder
    {
        public DateTime AplicationDate { get; set; }
        public int? AplicationId { get; set; }
        public string No { get; set; }
        public string Reason { get; set; }
        public int? Type { get; set; }
        public DateTime ApprovalDate { get; set; }
        public int? ApprovalPersonId { get; set; }
        public int? Status { get; set; }
        public int Id { get; set; }
        public string AplicationNo { get; set; }
        public string ApprovalPersonNo { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public string RebackeReson { get; set; }
    }
}
