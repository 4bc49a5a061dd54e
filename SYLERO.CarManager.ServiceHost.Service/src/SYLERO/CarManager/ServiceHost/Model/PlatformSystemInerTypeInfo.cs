/*
 * An inner-type grouping within a platform system, typed by InrgroupType. It collects the
 * documents, devices and software of that grouping in three lists. It also carries ids back to the
 * system, config group, car inner type, production system and platform car, plus user and
 * department ids. PlatformSystemInfo holds a list of these, and PlatformSystemDeviceInfo can hold
 * them too.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlatformSystemInerTypeInfo
    {
        public int Id { get; set; }
        public InrgroupType Type { get; set; }
        public int HistoryPlatformSystemInerTypeInfoId { get; set; }
        /// <summary>
        /// Both platSystemId and PlatformSystemInfoId are kept, and they are set independently.
        /// </summary>
        public int platSystemId { get; set; }
        public bool IsHistory { get; set; }
        public int Extend { get; set; }
        public int PlatformSystemInfoId { get; set; }
        /// <summary>
        /// The three lists start empty, so children can be appended without null checks.
        /// </summary>
        public List<PlatformSystemDocmentInfo> PlatformSystemDocmentInfos { get; set; } = new List<PlatformSystemDocmentInfo>();
        public List<PlatformSystemDeviceInfo> PlatformSystemDeviceInfos { get; set; } = new List<PlatformSystemDeviceInfo>();
        public List<PlatformSystemSoftWareInfo> PlatformSystemSoftWareInfos { get; set; } = new List<PlatformSystemSoftWareInfo>();
        /// <summary>
        /// IsDelete is a non-nullable int here.
        /// </summary>
        public int IsDelete { get; set; }
        public int? HistroyPlatformSystemInfoId { get; set; }
        public string TypeName { get; set; }
        public string Name { get; set; }
        public string ExtendEx { get; set; }
        public int PlatformSystemDeviceInfoId { get; set; }
        public int UsedStaffId { get; set; }
        public string InerType { get; set; }
        public int UsedDepartmentId { get; set; }
        public int CarConfigGorupId { get; set; }
        public int CarConfigGorupInerTypeId { get; set; }
        public int CarInerTypeId { get; set; }
        public string InerName { get; set; }
        public int InerSystemId { get; set; }
        public string No { get; set; }
        public int ConfigGroupId { get; set; }
        public int OrderNumber { get; set; }
        public int PlatformCarInfoId { get; set; }
        public int ProductionSystemId { get; set; }
    }
}
