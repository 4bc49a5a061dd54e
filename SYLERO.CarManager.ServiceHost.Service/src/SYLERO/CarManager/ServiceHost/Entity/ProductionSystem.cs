/*
 * Describes one system within a production: names and ids for the system, its type, its factory
 * and its defining person, plus a collection of ProductSystemInerType rows keyed back to this row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductionSystem
    {
        public int Id { get; set; }
        public int IsDelete { get; set; }
        /// <summary>
        /// This is the nullable key that ProductionInfo.ProductionSystems matches through its
        /// ForeignKey attribute.
        /// </summary>
        public int? ProductionId { get; set; }
        public int? ProductStatus { get; set; }
        /// <summary>
        /// Names ProductSystemId as the property on ProductSystemInerType that holds this row's Id.
        /// Being virtual permits lazy loading where it is configured.
        /// </summary>
        [ForeignKey("ProductSystemId")]
        public virtual List<ProductSystemInerType> ProductSystemInerTypes { get; set; }
        public string No { get; set; }
        public string DefinePersonName { get; set; }
        public string FactoryName { get; set; }
        public string SystemName { get; set; }
        public string SystemNo { get; set; }
        public string TypeName { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public int? Number { get; set; }
        public int IsModify { get; set; }
        public int? SystemId { get; set; }
        public int? DefinePersonId { get; set; }
        public int? FactoryId { get; set; }
        public int? TypeId { get; set; }
    }
}
