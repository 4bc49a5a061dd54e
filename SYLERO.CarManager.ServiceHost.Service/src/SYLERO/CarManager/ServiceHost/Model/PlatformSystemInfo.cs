/*
 * A system installed on a platform car configuration, with install date and person and a history
 * link to the car. It is NotMapped, so this derived type stays out of the database model even
 * though its base type is mapped. Its devices, documents and software sit in direct lists and also
 * under each inner type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    /// <summary>
    /// 传输模型，不入库（基类 ProductionSystemInfo 经 Production 进入了上下文的模型）
    /// </summary>
    [NotMapped]
    public partial class PlatformSystemInfo : ProductionSystemInfo
    {
        public int PlatformCarConfigId { get; set; }
        public int ProductionSystemId { get; set; }
        public DateTime InstallDate { get; set; }
        public int InstallPersonId { get; set; }
        public int HistoryPlatformSystemInfoId { get; set; }
        public bool IsHistory { get; set; }
        /// <summary>
        /// Every list here starts empty, so a new system can be filled without null checks.
        /// </summary>
        public List<PlatformSystemInerTypeInfo> PlatformSystemInerTypeInfos { get; set; } = new List<PlatformSystemInerTypeInfo>();
        public string InstallPersonName { get; set; }
        public int HistoryPlatformCarInfoId { get; set; }
        /// <summary>
        /// These three lists sit beside PlatformSystemInerTypeInfos, which also holds devices,
        /// documents and software per inner type, so the two views must be kept in step.
        /// </summary>
        public List<PlatformSystemDeviceInfo> PlatformSystemDviceInfos { get; set; } = new List<PlatformSystemDeviceInfo>();
        public List<PlatformSystemDocmentInfo> PlatformDocmentInfos { get; set; } = new List<PlatformSystemDocmentInfo>();
        public List<PlatformSystemSoftWareInfo> PlatformSoftWareInfos { get; set; } = new List<PlatformSystemSoftWareInfo>();
        public string Name { get; set; }
    }
}
