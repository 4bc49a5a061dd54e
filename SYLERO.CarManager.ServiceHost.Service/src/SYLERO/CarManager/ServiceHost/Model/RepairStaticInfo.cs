/*
 * Holds one row pairing a device with a customer and a count in Num, together with the platform
 * configuration, platform system, car number and system type name.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class RepairStaticInfo
    {
        public int DeviceId { get; set; }
        public int CustomerId { get; set; }
        public int Num { get; set; }
        public string CustomerName { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceName { get; set; }
        public int PlatformConfigId { get; set; }
        public int PlatformSystemInfoId { get; set; }
        public string CarNo { get; set; }
        public string PlatformSystemTypeName { get; set; }
    }
}
