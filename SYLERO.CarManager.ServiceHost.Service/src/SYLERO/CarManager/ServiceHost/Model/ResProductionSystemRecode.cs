/*
 * Plain data holder for a production system record: serial numbers, dates, the people involved,
 * project and production links, and status lists, with no logic. Every DateTime is non-nullable
 * and reads as DateTime.MinValue when unset. Each list starts empty rather than null. The int
 * flags IsScrap, IsDelete and IsUsed carry whatever values callers store.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResProductionSystemRecode
    {
        public DateTime CheckDate { get; set; }
        public int SelftState { get; set; }
        public DateTime DeliverDate { get; set; }
        /// <summary>
        /// Filled independently of ChargerName; the class does not keep the two lists the same
        /// length or in matching order.
        /// </summary>
        public List<int> ChargerId { get; set; } = new List<int>();
        public int? ProductionId { get; set; }
        public string ProductionName { get; set; }
        public int? ProductionSystemId { get; set; }
        public string ProductionsystemName { get; set; }
        public string ProductionSystemNo { get; set; }
        public DateTime InerCheckDate { get; set; }
        public List<string> ChargerName { get; set; } = new List<string>();
        public StatueType Status { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
        public int SystemId { get; set; }
        /// <summary>
        /// Ints rather than bools, so any value a caller stores is kept as given.
        /// </summary>
        public int IsScrap { get; set; }
        public int IsDelete { get; set; }
        public int IsUsed { get; set; }
        public int? ProductionSystemRecodeId { get; set; }
        public string SystemName { get; set; }
        public string SystemNo { get; set; }
        public string SystemModel { get; set; }
        public int? ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNo { get; set; }
        public string ProductionNo { get; set; }
        public string ProductorName { get; set; }
        public string DebugerName { get; set; }
        public string CheckerName { get; set; }
        public string Remark { get; set; }
        public int? ProductorId { get; set; }
        public int? DebugerId { get; set; }
        public int? CheckerId { get; set; }
        /// <summary>
        /// A list of statuses a query may match, separate from the single Status above; it starts
        /// empty.
        /// </summary>
        public List<StatueType> QueryStatuses { get; set; } = new List<StatueType>();
        /// <summary>
        /// Starts empty, so callers can add states without a null check.
        /// </summary>
        public List<WholeProcessState> WholeProcessStates { get; set; } = new List<WholeProcessState>();
        public int SystemTypeId { get; set; }
        public int Type { get; set; }
    }
}
