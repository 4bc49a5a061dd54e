/*
 * Plain data holder for one stock line of a device: codes, names, factory, type, unit and counts,
 * plus a per-position detail list. InNum, OutNum, InventoryNum and Num are independent values, and
 * nothing here computes one from another.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class StockInfo
    {
        public int Id { get; set; }
        public int? DeviceId { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public string FactoryName { get; set; }
        public int InNum { get; set; }
        public int InventoryNum { get; set; }
        public string ModelName { get; set; }
        public int Num { get; set; }
        public int OutNum { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Per-position detail list; it starts empty rather than null.
        /// </summary>
        public List<PositionOfDeviceStoreInfo> 库存明细 { get; set; } = new List<PositionOfDeviceStoreInfo>();
        public string Describe { get; set; }
        public string Brand { get; set; }
        public string Loaction { get; set; }
    }
}
