/*
 * Plain data holder for one yearly-inspection item with Name, Content and Remark text; GroupId and
 * PlanYearlyInspectionItemId are nullable, Id is not.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlanYearlyInspectionItem
    {
        public int? GroupId { get; set; }
        public int? PlanYearlyInspectionItemId { get; set; }
        public string Content { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public int Id { get; set; }
    }
}
