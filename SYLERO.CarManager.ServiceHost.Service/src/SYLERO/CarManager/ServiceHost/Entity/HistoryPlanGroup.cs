/*
 * History group linked by the optional HistoryPlanId and PlanGroupId, with an optional Type code
 * and a TypeName string.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlanGroup
    {
        public int? Extend { get; set; }
        public int? Type { get; set; }
        public int? PlanGroupId { get; set; }
        public int? HistoryPlanId { get; set; }
        public int Id { get; set; }
        public string ExtendEx { get; set; }
        public string TypeName { get; set; }
    }
}
