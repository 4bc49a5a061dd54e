/*
 * Describes a device master record: name, number, model, unit, brand, type, factory and
 * manufacturer, parameters, sell name and model, category, and assembly data. DeviceFactoryInfos
 * lists factory links with optional prices and starts empty.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResDeviceInfo
    {
        public string Name { get; set; }
        public List<ResDeviceFactoryInfo> DeviceFactoryInfos { get; set; } = new List<ResDeviceFactoryInfo>();
        /// <summary>
        /// IsAssembly is a flag next to a non-nullable AssemblyId, so a device that is not an
        /// assembly still holds an id, 0 unless set.
        /// </summary>
        public bool IsAssembly { get; set; }
        public string No { get; set; }
        public string Model { get; set; }
        public int Id { get; set; }
        public int? TypeId { get; set; }
        public string Unit { get; set; }
        public string FactoryName { get; set; }
        public string Brand { get; set; }
        public string Describe { get; set; }
        public int? FactoryId { get; set; }
        public int? ManufacturerId { get; set; }
        public string TypeName { get; set; }
        public string ManufacturerName { get; set; }
        public string ExtendEx { get; set; }
        public string MainParameter { get; set; }
        public int AssemblyId { get; set; }
        public string SellModel { get; set; }
        public string SellName { get; set; }
        public string Category { get; set; }
    }
}
