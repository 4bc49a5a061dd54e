using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionSystemInfo
    {
        public int Id { get; set; }
        public ProductStatusEnum ProductStatus { get; set; }
        public List<ResProductionSystemRecode> ProductionSystemRecodes { get; set; }
        public string No { get; set; }
        public int DefinePersonId { get; set; }
        public string DefinePersonName { get; set; }
        public int FactoryId { get; set; }
        public string FactoryName { get; set; }
        public string SystemName { get; set; }
        public string SystemNo { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public string AssembleChargerName { get; set; }
        public string ProductChargerName { get; set; }
        public List<ProductionSystemInerTypeInfo> ProductionSystemInerTypeInfos { get; set; }
        public int? ProductChargerId { get; set; }
        public ReSystemInfo SystemInfo { get; set; }
        public string ChargerName { get; set; }
        public List<ProductionSystemInfo> ChildrenProductionSystemInfo { get; set; }
        public int? ProductionId { get; set; }
        public int? Number { get; set; }
        public int? AssembleChargerId { get; set; }
        public int SystemId { get; set; }
        public int Extend { get; set; }
        public int? RecodId { get; set; }
        public string ModifiedType { get; set; }
        public List<DeviceInfo> DeviceInfos { get; set; }
        public List<SoftWareInfo> SoftWareInfos { get; set; }
        public List<string> Docments { get; set; }
        public List<string> AssemblingGuideLines { get; set; }
        public List<string> FloderGuides { get; set; }
        public List<string> MorePublicDevices { get; set; }
        public List<ProductionDocment> ProductionDocments { get; set; }
        public int ParentId { get; set; }
        public string ParentName { get; set; }
    }
}
