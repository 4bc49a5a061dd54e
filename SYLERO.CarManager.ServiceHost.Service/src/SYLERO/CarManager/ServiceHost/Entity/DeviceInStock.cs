/*
 * Minimal stock record holding only its Id and an optional Num count.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceInStock
    {
        public int Id { get; set; }
        public int? Num { get; set; }
    }
}
