/*
 * Records how many of one device sit at a given position in a device stock, along with a device
 * code.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PositionOfDeviceStore
    {
        public int? DeviceStockId { get; set; }
        public int? DeviceId { get; set; }
        public int Id { get; set; }
        public string DeviceCode { get; set; }
        public string Position { get; set; }
        /// <summary>
        /// Num is nullable, so treat null as unknown rather than zero when totalling stock.
        /// </summary>
        public int? Num { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
    }
}
