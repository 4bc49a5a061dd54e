/*
 * Describes one returned device: its name, number, model, serial text, unit and count, plus ids
 * for the device, factory, manufacturer and platform configuration.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class RebackDevice
    {
        public int? Type { get; set; }
        /// <summary>
        /// F_KId is a nullable key, and this class alone does not say which table it refers to.
        /// </summary>
        public int? F_KId { get; set; }
        /// <summary>
        /// IsBackToPurchase is non-nullable, so a new instance reads 0 until set.
        /// </summary>
        public int IsBackToPurchase { get; set; }
        public int? DeviceId { get; set; }
        public int? FactoryInfoId { get; set; }
        public int? PlatformConfigId { get; set; }
        public int? ManufacturerId { get; set; }
        public int? Num { get; set; }
        public int Id { get; set; }
        public string Describe { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNo { get; set; }
        public string Unit { get; set; }
        public string XulieNo { get; set; }
    }
}
