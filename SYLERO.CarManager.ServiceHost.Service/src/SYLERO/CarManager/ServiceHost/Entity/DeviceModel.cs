/*
 * Device model record holding a model name and a factory number as strings, plus the optional
 * Extend and ExtendEx fields.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceModel
    {
        public string ModelName { get; set; }
        public int Id { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public string FactoryNo { get; set; }
    }
}
