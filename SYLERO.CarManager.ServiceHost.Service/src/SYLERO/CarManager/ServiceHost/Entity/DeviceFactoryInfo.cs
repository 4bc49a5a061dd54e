/*
 * Link row pairing a device with a factory, with an optional Price held as a whole-number int
 * rather than a decimal.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceFactoryInfo
    {
        public int? DeviceId { get; set; }
        public int? FactoryId { get; set; }
        public int? Price { get; set; }
        public int Id { get; set; }
    }
}
