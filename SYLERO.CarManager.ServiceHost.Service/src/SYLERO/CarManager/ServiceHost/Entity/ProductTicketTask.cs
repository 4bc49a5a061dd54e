/*
 * One task line on a ticket, keyed by ProductTicketId, with content, remark, and nullable start
 * and end dates.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductTicketTask
    {
        public int? ProductTicketId { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? StartDate { get; set; }
        public int Id { get; set; }
        public string Remark { get; set; }
        public string TaskContent { get; set; }
    }
}
