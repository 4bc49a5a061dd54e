/*
 * Stock record carrying a device code and an optional decimal price, with the required int flags
 * IsOutStock and IsScrap that default to 0, and nullable links to material info, factory, device,
 * in-storage and project.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceStockExtend
    {
        public int IsOutStock { get; set; }
        public int? InMaterialInfoId { get; set; }
        public int IsScrap { get; set; }
        public int? FactoryId { get; set; }
        public int? DeviceId { get; set; }
        public int? InStorageId { get; set; }
        public int? ProjectId { get; set; }
        public string DeviceCode { get; set; }
        public decimal? Price { get; set; }
        public int Id { get; set; }
    }
}
