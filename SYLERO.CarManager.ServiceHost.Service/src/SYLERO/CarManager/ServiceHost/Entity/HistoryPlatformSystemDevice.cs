/*
 * Plain data holder for a device row in a platform system, with a count in Num and a number in No.
 * All int properties except Id are nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlatformSystemDevice
    {
        public int? PlatformSystemDeviceId { get; set; }
        public int? HistoryInnerTypeId { get; set; }
        public int? Num { get; set; }
        public int? PlatformSystemId { get; set; }
        public int? ProductionDeviceId { get; set; }
        public int Id { get; set; }
        public int? DeviceId { get; set; }
        public string No { get; set; }
    }
}
