/*
 * Holds one device entry of a production, with its status, time span, staff and device
 * descriptors. The 子件集 list nests further ProductionDeviceInfo objects, so entries form a tree
 * whose depth the type itself does not limit.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionDeviceInfo
    {
        public ProductStatusEnum Status { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add or iterate children without
        /// a null check. The setter still allows null to be assigned.
        /// </summary>
        public List<ProductionDeviceInfo> 子件集 { get; set; } = new List<ProductionDeviceInfo>();
        public int Id { get; set; }
        public int? InnerTypeId { get; set; }
        public int? ProductSystemId { get; set; }
        public int StaffId { get; set; }
        public int ParentId { get; set; }
        public int Extend { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceNo { get; set; }
        public string DeviceName { get; set; }
        public string Brand { get; set; }
        public string StaffName { get; set; }
        public string Unit { get; set; }
        public int? DeviceId { get; set; }
        public string No { get; set; }
        public int Num { get; set; }
    }
}
