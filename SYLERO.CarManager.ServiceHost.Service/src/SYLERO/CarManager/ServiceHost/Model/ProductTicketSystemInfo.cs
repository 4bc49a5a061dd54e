/*
 * A system line on a product ticket, with system id, name and model, count, completion date and
 * remark.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductTicketSystemInfo
    {
        public DateTime CompletedDate { get; set; }
        public int Num { get; set; }
        /// <summary>
        /// Nullable, so a line can exist without being tied to a ticket.
        /// </summary>
        public int? ProductTicketId { get; set; }
        public int SystemId { get; set; }
        public int Id { get; set; }
        public string SystemModel { get; set; }
        public string SystemName { get; set; }
        public string Remark { get; set; }
    }
}
