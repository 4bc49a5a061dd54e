using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ReSystemInerType
    {
        public bool IsMixed { get; set; }
        public InrgroupType Type { get; set; }
        public List<ReSystemDeive> SystemDevices { get; set; }
        public List<ProductionSoftWareInfo> ProductionSoftWareInfos { get; set; }
        public List<ProductionDocmentInfo> SystemDocments { get; set; }
        public List<ProductionTask> SystemTasks { get; set; }
        public int? SystemId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
