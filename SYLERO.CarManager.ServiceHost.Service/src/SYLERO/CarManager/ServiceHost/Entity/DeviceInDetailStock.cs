/*
 * Detail line of an inbound stock entry: the required DeviceInStockId and the optional
 * DeviceInStorageId tie it to parent records, Num is an optional count and Price is a required
 * decimal.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceInDetailStock
    {
        public int Id { get; set; }
        public int? DeviceInStorageId { get; set; }
        public int DeviceInStockId { get; set; }
        public int? DeviceId { get; set; }
        public int? Num { get; set; }
        public decimal Price { get; set; }
        public string Describe { get; set; }
    }
}
