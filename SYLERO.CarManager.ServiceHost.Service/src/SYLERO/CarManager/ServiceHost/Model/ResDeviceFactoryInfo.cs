/*
 * Links a device to a factory with an optional price; DeviceId, FactoryId and Price are all
 * nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResDeviceFactoryInfo
    {
        public string DeviceName { get; set; }
        public int? DeviceId { get; set; }
        public int? FactoryId { get; set; }
        /// <summary>
        /// Price is int? here rather than decimal as in the purchase and stock models, so
        /// fractional amounts cannot be stored.
        /// </summary>
        public int? Price { get; set; }
        public string FactoryName { get; set; }
        public string FactoryNo { get; set; }
        public int Id { get; set; }
    }
}
