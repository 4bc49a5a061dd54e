/*
 * Links a plan by PlanId to a platform system id and a production number, with an int IsDelete
 * flag.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanProductionSystem
    {
        public int? Extend { get; set; }
        /// <summary>
        /// ProductionNo is text, so leading zeros or letters are kept as given.
        /// </summary>
        public string ProductionNo { get; set; }
        public int? PlatformSystemId { get; set; }
        public int IsDelete { get; set; }
        public int? PlanId { get; set; }
        public int Id { get; set; }
    }
}
