/*
 * A device row under a platform system's inner type. It has count, brand, model, unit, a time
 * range, sort order, delete flag and note. Ids link it back to its system, production device,
 * config group and platform car. It can also hold its own list of inner types, so devices and
 * inner types can nest in either direction.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlatformSystemDeviceInfo
    {
        public int DeviceId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Points to the owning inner type; ParentId and the History ids are further links kept
        /// alongside it.
        /// </summary>
        public int InnerTypeId { get; set; }
        public int Num { get; set; }
        public int PlatformSystemId { get; set; }
        public int ProductionDeviceId { get; set; }
        public int HistoryPlatformSystemDeviceInfoId { get; set; }
        public bool IsHistory { get; set; }
        public DateTime EndTime { get; set; }
        public int ProductSystemId { get; set; }
        public int StaffId { get; set; }
        public DateTime StartTime { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceName { get; set; }
        public string Brand { get; set; }
        public string DeviceNo { get; set; }
        public string Unit { get; set; }
        public int? Extend { get; set; }
        public int? HistroyPlatformSystemInerTypeInfoId { get; set; }
        public string No { get; set; }
        public string ExtendEx { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public int SerialNumber { get; set; }
        public int ConfigGroupId { get; set; }
        public int PlatformCarInfoId { get; set; }
        public int OrderNumber { get; set; }
        /// <summary>
        /// IsDelete is a non-nullable int here, unlike the int? flags in the group-level models.
        /// </summary>
        public int IsDelete { get; set; }
        public string Note { get; set; }
        public int PlatformDeviceId { get; set; }
        /// <summary>
        /// Starts empty; since PlatformSystemInerTypeInfo in turn lists devices, any code that
        /// walks the tree must stop on cycles or depth.
        /// </summary>
        public List<PlatformSystemInerTypeInfo> PlatformSystemInerTypeInfos { get; set; } = new List<PlatformSystemInerTypeInfo>();
    }
}
