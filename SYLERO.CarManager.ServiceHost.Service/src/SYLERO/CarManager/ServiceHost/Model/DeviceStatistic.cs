/*
 * Summarises one device's stock: the StorNum, InNum and OutNum counts, next to its id, number,
 * name, model and type.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class DeviceStatistic
    {
        public int StorNum { get; set; }
        public int InNum { get; set; }
        public int OutNum { get; set; }
        /// <summary>
        /// DeviceId is nullable, unlike the three counts, which default to 0.
        /// </summary>
        public int? DeviceId { get; set; }
        public string Model { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNo { get; set; }
        public string DeviceType { get; set; }
    }
}
