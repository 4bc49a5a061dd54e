/*
 * A flat statistics row for an outbound device. It pairs the device's code, name, model and type
 * with the production, project, order and customer it went out under, plus a count in Num.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class OutDeviceStatistic
    {
        /// <summary>
        /// Nullable, unlike CustomerId, so a row can exist without a device id.
        /// </summary>
        public int? DeviceId { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public string Model { get; set; }
        public string DeviceType { get; set; }
        public string ProductionNo { get; set; }
        public int Num { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNo { get; set; }
        public string OrderNo { get; set; }
        public string CustomerName { get; set; }
        public int CustomerId { get; set; }
    }
}
