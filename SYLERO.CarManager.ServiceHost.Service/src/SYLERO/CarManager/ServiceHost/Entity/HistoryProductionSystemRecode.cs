/*
 * Plain data holder for a production-system record with check, inner-check and deliver dates,
 * name, number, model and remark. Every int and date property except Id is nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryProductionSystemRecode
    {
        public int? ProductionSystemId { get; set; }
        public int? ProjectId { get; set; }
        public int? ChargerId { get; set; }
        /// <summary>
        /// IsScrap, IsDelete and IsUsed are nullable ints rather than bools, so each may hold null
        /// or any integer.
        /// </summary>
        public int? IsScrap { get; set; }
        public int? IsDelete { get; set; }
        public int? IsUsed { get; set; }
        public int? ProductionSystemRecodeId { get; set; }
        public DateTime? CheckDate { get; set; }
        public DateTime? InerCheckDate { get; set; }
        /// <summary>
        /// Status and State are separate nullable ints, and nothing here ties them together.
        /// </summary>
        public int? Status { get; set; }
        public int? State { get; set; }
        public DateTime? DeliverDate { get; set; }
        public string SystemName { get; set; }
        public string SystemNo { get; set; }
        public string No { get; set; }
        public int Id { get; set; }
        public string SystemModel { get; set; }
        public string Remark { get; set; }
    }
}
