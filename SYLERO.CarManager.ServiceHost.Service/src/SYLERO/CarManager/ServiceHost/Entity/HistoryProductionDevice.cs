/*
 * Plain data holder for a device row of a production. Its InnerTypeId is the key that places it in
 * HistoryProductSystemInerType.HistoryProductionDevices.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryProductionDevice
    {
        public int? DeviceId { get; set; }
        public int? StaffId { get; set; }
        public int? Status { get; set; }
        public int? ProductionDeviceId { get; set; }
        public int? InnerTypeId { get; set; }
        public int? ProductSystemId { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
        /// <summary>
        /// Num is nullable, so a missing count shows as null rather than 0.
        /// </summary>
        public int? Num { get; set; }
    }
}
