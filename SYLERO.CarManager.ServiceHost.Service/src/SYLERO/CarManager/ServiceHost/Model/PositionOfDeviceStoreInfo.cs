/*
 * A stock position for a device, giving where it is kept and how many, with links to the device
 * and stock record.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PositionOfDeviceStoreInfo
    {
        public int? DeviceId { get; set; }
        public int? DeviceStockId { get; set; }
        public string DeviceName { get; set; }
        public int Id { get; set; }
        public string DeviceCode { get; set; }
        public string Position { get; set; }
        /// <summary>
        /// Nullable count, so an unset quantity stays distinct from zero.
        /// </summary>
        public int? Num { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
    }
}
