/*
 * One system line on a ticket, with its name, model, count, completion date and remark.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductTicketSystem
    {
        /// <summary>
        /// Spelled ProductTicktekId, unlike ProductTicketId on ProductTicketTask, so mappings must
        /// use the exact name.
        /// </summary>
        public int? ProductTicktekId { get; set; }
        public int? SystemId { get; set; }
        public DateTime? CompletedDate { get; set; }
        public int? Num { get; set; }
        public int Id { get; set; }
        public string SystemModel { get; set; }
        public string SystemName { get; set; }
        public string Remark { get; set; }
    }
}
