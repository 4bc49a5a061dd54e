/*
 * Carries a device record with its factory and manufacturer ids and names, a platform
 * configuration id, an integer Type, quantity, unit, XulieNo, and an IsBackToPurchase flag.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class RebackDeviceInfo
    {
        public int DeviceId { get; set; }
        public int FactoryInfoId { get; set; }
        public int F_KId { get; set; }
        public int PlatformConfigId { get; set; }
        public int ManufacturerId { get; set; }
        /// <summary>
        /// Type is a plain int with no enum behind it, so its valid values are decided by the code
        /// that fills it.
        /// </summary>
        public int Type { get; set; }
        public int Num { get; set; }
        public bool IsBackToPurchase { get; set; }
        public string FactoryInfoName { get; set; }
        public string ManufacturerName { get; set; }
        public int Id { get; set; }
        public string Describe { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNo { get; set; }
        public string Unit { get; set; }
        public string XulieNo { get; set; }
    }
}
