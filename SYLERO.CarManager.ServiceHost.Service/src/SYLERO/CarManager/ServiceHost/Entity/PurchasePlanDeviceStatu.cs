/*
 * Names one device status, with a nullable Level and a non-nullable IsDelete that reads 0 until
 * set.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PurchasePlanDeviceStatu
    {
        public int Id { get; set; }
        public int? Level { get; set; }
        public int IsDelete { get; set; }
        public string ExtendEx { get; set; }
        public int? Extend { get; set; }
        public string StatusName { get; set; }
    }
}
