/*
 * Describes one system built within a production: its status, numbers, factory, type and
 * responsible people, alongside a ReSystemInfo object. ProductionSystemInerTypeInfos carries the
 * per-inner-type groups of devices, software, documents and tasks, and ProductionSystemRecodes
 * holds its records. Both lists start empty.
 */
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
        public List<ResProductionSystemRecode> ProductionSystemRecodes { get; set; } = new List<ResProductionSystemRecode>();
        public string No { get; set; }
        public int DefinePersonId { get; set; }
        public string DefinePersonName { get; set; }
        public int FactoryId { get; set; }
        public string FactoryName { get; set; }
        public string SystemName { get; set; }
        public string SystemNo { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        /// <summary>
        /// The two charger names default to the empty string rather than null, while their ids,
        /// ProductChargerId and AssembleChargerId, stay nullable. A missing charger therefore shows
        /// as an empty name with a null id.
        /// </summary>
        public string AssembleChargerName { get; set; } = "";
        public string ProductChargerName { get; set; } = "";
        public List<ProductionSystemInerTypeInfo> ProductionSystemInerTypeInfos { get; set; } = new List<ProductionSystemInerTypeInfo>();
        public int? ProductChargerId { get; set; }
        public ReSystemInfo SystemInfo { get; set; }
        public int? ProductionId { get; set; }
        public int? Number { get; set; }
        public int? AssembleChargerId { get; set; }
        public int SystemId { get; set; }
        public int Extend { get; set; }
        public int? RecodId { get; set; }
    }
}
