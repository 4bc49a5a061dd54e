/*
 * A configuration group of a platform car, typed by PlatGroupType. It holds lists of parameters,
 * equipment, documents and software, and PlanGroupInfo extends it with plan lists.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlatformConfigGroupInfo
    {
        public int Extend { get; set; }
        public int Id { get; set; }
        public int PlatformCarConfigId { get; set; }
        public PlatGroupType Type { get; set; }
        public bool IsHistory { get; set; }
        /// <summary>
        /// All four child lists start empty, so children can be added without null checks.
        /// </summary>
        public List<PlatformParameterInfo> PlatformParameterInfos { get; set; } = new List<PlatformParameterInfo>();
        public List<PlatformEquipmentInfo> PlatformEquipmentInfos { get; set; } = new List<PlatformEquipmentInfo>();
        public List<PlatformDocmentInfo> DocmentInfos { get; set; } = new List<PlatformDocmentInfo>();
        public List<PlatformSoftWareInfo> SoftWareInfos { get; set; } = new List<PlatformSoftWareInfo>();
        /// <summary>
        /// Holds two separate history ids, one for the car configuration and one for the group
        /// itself.
        /// </summary>
        public int HistoryPlatformCarInfoConfigId { get; set; }
        public int HistoryPlatformConfigGroupInfoId { get; set; }
        public string ExtendEx { get; set; }
        public string Name { get; set; }
        public int PlatformConfigGroupInfoId { get; set; }
        public string PlatformConfigGroupInfoName { get; set; }
        public int OrderNumber { get; set; }
    }
}
