/*
 * Plain data holder for a device entry within a plan system; all int properties except Id are
 * nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlanSystemDevice
    {
        public int? DeviceId { get; set; }
        public int? PlanSystemDeviceId { get; set; }
        /// <summary>
        /// Num is nullable, so a missing count shows as null rather than 0.
        /// </summary>
        public int? Num { get; set; }
        public int? PlanSystemId { get; set; }
        public int? InnerTypeId { get; set; }
        public int? PlatSystemDEviceId { get; set; }
        public int? Extend { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
    }
}
