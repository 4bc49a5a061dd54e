/*
 * Plain data holder for a device entry in a system. Id, DeviceId, Num, SystemDeviceId and
 * InerTypeId are non-nullable and default to 0; SystemInerTypeId and Extend may be null.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistorySystemDevice
    {
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public int Num { get; set; }
        public int? SystemInerTypeId { get; set; }
        public int SystemDeviceId { get; set; }
        public int InerTypeId { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public string No { get; set; }
    }
}
