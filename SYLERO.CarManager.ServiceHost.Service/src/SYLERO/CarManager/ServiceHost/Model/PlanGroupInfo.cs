/*
 * Extends a platform configuration group with plan lists of repair equipment, plan tasks and
 * yearly inspection items.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlanGroupInfo : PlatformConfigGroupInfo
    {
        /// <summary>
        /// All three lists start empty, so items can be added without null checks.
        /// </summary>
        public List<RepairEquipmentInfo> RepairEquipmentInfos { get; set; } = new List<RepairEquipmentInfo>();
        public List<PlanTaskInfo> PlanTaskInfos { get; set; } = new List<PlanTaskInfo>();
        public List<YearlySpectionItemInfo> YearlySpectionItemInfos { get; set; } = new List<YearlySpectionItemInfo>();
        /// <summary>
        /// Nullable, so a group need not be tied to a plan.
        /// </summary>
        public int? PlanId { get; set; }
    }
}
