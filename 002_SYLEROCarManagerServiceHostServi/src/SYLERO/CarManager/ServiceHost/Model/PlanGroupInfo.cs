using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlanGroupInfo
    {
        public PlatGroupType Type { get; set; }
        public int? HistoryPlatformConfigGroupInfoId { get; set; }
        public bool IsHistory { get; set; }
        public List<RepairEquipmentInfo> RepairEquipmentInfos { get; set; }
        public List<PlanTaskInfo> PlanTaskInfos { get; set; }
        public List<YearlySpectionItemInfo> YearlySpectionItemInfos { get; set; }
        public int? PlanId { get; set; }
        public int Extend { get; set; }
        public int Id { get; set; }
        public int PlatformCarConfigId { get; set; }
        public List<PlatformEquipmentInfo> PlatformEquipmentInfos { get; set; }
        public List<PlatformDocmentInfo> DocmentInfos { get; set; }
        public List<PlatformSoftWareInfo> SoftWareInfos { get; set; }
        public List<PlatformParameterInfo> PlatformParameterInfos { get; set; }
        public List<string> PlanGroupStaffInfos { get; set; }
        public string ExtendEx { get; set; }
        public string Name { get; set; }
    }
}
