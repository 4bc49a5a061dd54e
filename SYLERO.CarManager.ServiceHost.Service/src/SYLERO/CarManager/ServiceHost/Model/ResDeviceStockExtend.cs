/*
 * Describes one stock entry of a device: ids for the device, inbound material, storage and
 * project, the device code, a decimal price, the people involved, factory details, and outbound
 * and scrap flags.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResDeviceStockExtend
    {
        /// <summary>
        /// IsOutStock and IsScrap are separate booleans, so the type itself allows both to be true
        /// at once.
        /// </summary>
        public bool IsOutStock { get; set; }
        public bool IsScrap { get; set; }
        public int InMaterialInfoId { get; set; }
        public string InPersonName { get; set; }
        public string KuguanName { get; set; }
        public int? FactoryId { get; set; }
        public string FactoryName { get; set; }
        public string FactoryNo { get; set; }
        public int DeviceId { get; set; }
        public int InStorageId { get; set; }
        public int ProjectId { get; set; }
        public string DeviceCode { get; set; }
        public decimal Price { get; set; }
        public int Id { get; set; }
        public string PurchaseName { get; set; }
    }
}
