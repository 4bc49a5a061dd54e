/*
 * Link row pairing a RepairPlatformCarInfoConfigId with a PlatformConfigGroupInfoId and that
 * group's name; Status is a single byte, so its values range from 0 to 255.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ConfigGroupConfigInfo
    {
        public int Id { get; set; }
        public int RepairPlatformCarInfoConfigId { get; set; }
        public byte Status { get; set; }
        public int PlatformConfigGroupInfoId { get; set; }
        public string PlatformConfigGroupInfoName { get; set; }
    }
}
