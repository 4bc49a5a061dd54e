/*
 * Plain data holder for a production-system row; all int properties except Id are nullable, and No
 * is its only string.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlanProductionSystem
    {
        public int? PlanProductionSystemId { get; set; }
        public int? Extend { get; set; }
        public int? HistoryPlanId { get; set; }
        public int? PlatformSystemId { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
    }
}
