/*
 * Holds one ticket: number, type, project and customer, issue, review and confirmation parties,
 * requirement text, completion state and dates, and two file strings.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductTicket
    {
        public int Id { get; set; }
        public DateTime? CreatDate { get; set; }
        public string TicketNo { get; set; }
        public int? CompletionStatus { get; set; }
        public int? ProjectId { get; set; }
        public int? CustomerId { get; set; }
        /// <summary>
        /// LiableIds is a single string, so any list of ids held in it must be split by callers.
        /// </summary>
        public string LiableIds { get; set; }
        public int? Company { get; set; }
        public int? ConfirmationId { get; set; }
        /// <summary>
        /// Spelled LssuerId, matching LssuDate, so use these exact names.
        /// </summary>
        public int? LssuerId { get; set; }
        public int? ReviewerId { get; set; }
        public DateTime? CompletionDate { get; set; }
        public DateTime? LiableDate { get; set; }
        public DateTime? LssuDate { get; set; }
        public int? TicketType { get; set; }
        public string CompletionRemark { get; set; }
        public string Require { get; set; }
        public string SpecificationFile { get; set; }
        public string TicketFile { get; set; }
    }
}
