/*
 * Places a device in a platform system and inner type, with a production device id, number, name,
 * note and count.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlatformSystemDevice
    {
        public int? Num { get; set; }
        public int IsDelete { get; set; }
        public int Id { get; set; }
        public int? InnerTypeId { get; set; }
        public int? PlatformSystemId { get; set; }
        public int? ProductionDeviceId { get; set; }
        public int? DeviceId { get; set; }
        /// <summary>
        /// ProductiveSystemId and PlatformDeviceId are non-nullable and read 0 when unset, while
        /// the other ids here are nullable.
        /// </summary>
        public int ProductiveSystemId { get; set; }
        public string No { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public int PlatformDeviceId { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
    }
}
