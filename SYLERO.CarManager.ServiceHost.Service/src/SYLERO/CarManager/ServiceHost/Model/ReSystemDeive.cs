/*
 * Holds one device in a system definition, with quantity, unit, brand, model and a purchase flag.
 * The 子件集 list nests further ReSystemDeive items, forming a tree, and starts empty.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ReSystemDeive
    {
        public List<ReSystemDeive> 子件集 { get; set; } = new List<ReSystemDeive>();
        public int DeviceId { get; set; }
        public int Num { get; set; }
        public int ParentId { get; set; }
        public bool IsPurchase { get; set; }
        public int? InerTypeId { get; set; }
        public string DeviceName { get; set; }
        public string Unit { get; set; }
        public string Brand { get; set; }
        public string DeviceModel { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
    }
}
