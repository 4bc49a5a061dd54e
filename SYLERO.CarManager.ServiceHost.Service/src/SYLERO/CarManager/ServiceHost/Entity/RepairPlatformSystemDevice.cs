/*
 * Describes one device entry of a platform system, with its name, model, number, count and serial
 * number, along with ParentId, ConfigGroupId, PlatformCarInfoId and OrderNumber.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class RepairPlatformSystemDevice
    {
        public int? InnerTypeId { get; set; }
        public int? Num { get; set; }
        public int? PlatformSystemId { get; set; }
        public int? ProductionDeviceId { get; set; }
        public int? PlatformSystemDeviceId { get; set; }
        public int? DeviceId { get; set; }
        public int Id { get; set; }
        public int IsDelete { get; set; }
        public string No { get; set; }
        /// <summary>
        /// ParentId, ConfigGroupId, PlatformCarInfoId and OrderNumber are non-nullable and read 0
        /// until set. RepairPlatformSystemDocment and RepairPlatformSystemSoftWare declare the same
        /// four fields.
        /// </summary>
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public int SerialNumber { get; set; }
        public int ConfigGroupId { get; set; }
        public int PlatformCarInfoId { get; set; }
        public int OrderNumber { get; set; }
    }
}
