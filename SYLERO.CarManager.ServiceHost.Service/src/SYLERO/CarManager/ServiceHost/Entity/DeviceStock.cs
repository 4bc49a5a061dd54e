/*
 * Stock summary per device with the nullable totals Num, OutNum, InNum and InventoryNum alongside
 * device code, device name, factory, model and unit strings; nothing in the type keeps these
 * totals consistent with one another.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceStock
    {
        public int? TypeId { get; set; }
        public int? DeviceId { get; set; }
        public int? Num { get; set; }
        public int? OutNum { get; set; }
        public int? InNum { get; set; }
        public int? InventoryNum { get; set; }
        public string FactoryName { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public int Id { get; set; }
        public string ModelName { get; set; }
        public string Unit { get; set; }
    }
}
