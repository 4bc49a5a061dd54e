/*
 * A task line on a product ticket, with content, start and end dates, remark and a nullable ticket
 * id.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductTicketTaskInfo
    {
        public DateTime EndDate { get; set; }
        public int? ProductTicketId { get; set; }
        public DateTime StartDate { get; set; }
        public int Id { get; set; }
        public string Remark { get; set; }
        public string TaskContent { get; set; }
    }
}
