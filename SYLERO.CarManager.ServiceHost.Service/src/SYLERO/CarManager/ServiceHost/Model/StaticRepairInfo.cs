/*
 * One row of the repair-order statistics in StatisticsService, filled from the first order of a
 * group. Its count grows as later orders join that group.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class StaticRepairInfo
    {
        /// <summary>
        /// Set to 1 when a row is created, then raised by one for each later order that the
        /// grouping predicate matches.
        /// </summary>
        public int num { get; set; }
        public bool IsWarranty { get; set; }
        public int? SystemId { get; set; }
        public string SystemName { get; set; }
        public string SystemModel { get; set; }
        public string SystemNo { get; set; }
        public string SerialNo { get; set; }
        public int ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNo { get; set; }
        public DateTime SubDateTime { get; set; }
        public string Description { get; set; }
        public string SolutionRemark { get; set; }
    }
}
