/*
 * Groups a system definition's devices, software, documents and tasks under one named inner type,
 * classified by Type and IsMixed. All four lists start empty, and SystemDevices holds
 * ReSystemDeive trees.
 */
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
        public List<ReSystemDeive> SystemDevices { get; set; } = new List<ReSystemDeive>();
        public List<ProductionSoftWareInfo> ProductionSoftWareInfos { get; set; } = new List<ProductionSoftWareInfo>();
        public List<ProductionDocmentInfo> SystemDocments { get; set; } = new List<ProductionDocmentInfo>();
        public List<ProductionTask> SystemTasks { get; set; } = new List<ProductionTask>();
        /// <summary>
        /// SystemId is nullable, so an inner type may be held without a system link.
        /// </summary>
        public int? SystemId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
