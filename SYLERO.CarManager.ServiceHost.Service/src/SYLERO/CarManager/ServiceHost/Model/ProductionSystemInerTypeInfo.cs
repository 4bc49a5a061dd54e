/*
 * Groups the devices, software, documents and tasks of one inner type within a production system,
 * classified by Type and IsMixed. Its four lists start empty, so a freshly built instance can be
 * filled or enumerated without null checks.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionSystemInerTypeInfo
    {
        public bool IsMixed { get; set; }
        public InrgroupType Type { get; set; }
        public List<ProductionDeviceInfo> ProductionDeviceInfos { get; set; } = new List<ProductionDeviceInfo>();
        public List<ProductionSoftWareInfo> ProductionSoftWareInfos { get; set; } = new List<ProductionSoftWareInfo>();
        public List<ProductionDocmentInfo> ProductionDocments { get; set; } = new List<ProductionDocmentInfo>();
        public List<ProductionTask> ProductionTasks { get; set; } = new List<ProductionTask>();
        public string ExtendEx { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// ProductionSystemId is nullable, so a group may exist without a production system link,
        /// while ProductionId stays required.
        /// </summary>
        public int? ProductionSystemId { get; set; }
        public int Extend { get; set; }
        public int ProductionId { get; set; }
        public string TypeName { get; set; }
    }
}
