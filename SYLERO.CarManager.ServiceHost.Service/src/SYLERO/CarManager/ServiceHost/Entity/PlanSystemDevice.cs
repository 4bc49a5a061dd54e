/*
 * Associates a device with a plan system and inner type, carrying a number string, a Num count and
 * an int IsDelete flag.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanSystemDevice
    {
        public int? InnerTypeId { get; set; }
        /// <summary>
        /// Num is nullable, so null and 0 are distinct states for any caller that sums counts.
        /// </summary>
        public int? Num { get; set; }
        public int? PlanSystemId { get; set; }
        public int? PlatSystemDeviceId { get; set; }
        public int? Extend { get; set; }
        public int IsDelete { get; set; }
        public int? DeviceId { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
        public string ExtendEx { get; set; }
    }
}
