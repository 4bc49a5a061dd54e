/*
 * Row linking a DeviceInDetailStock and a DeviceInStock by required ids, with a required int Type
 * and an optional Num quantity.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceInStockInfo
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public int? Num { get; set; }
        public int DeviceInDetailStockId { get; set; }
        public int DeviceInStockId { get; set; }
    }
}
