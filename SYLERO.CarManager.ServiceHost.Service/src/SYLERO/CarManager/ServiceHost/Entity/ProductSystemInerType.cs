/*
 * Describes a typed grouping in a production system and exposes the ProductionDevice rows that
 * belong to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductSystemInerType
    {
        /// <summary>
        /// The attribute names InnerTypeId, which ProductionDevice declares as int?, as the key for
        /// this collection, so a device whose InnerTypeId is null belongs to no type. Because the
        /// property is virtual, a lazy-loading proxy can override it if the data layer creates one.
        /// </summary>
        [ForeignKey("InnerTypeId")]
        public virtual List<ProductionDevice> ProductionDevices { get; set; }
        public int Id { get; set; }
        public int? ProductSystemId { get; set; }
        public int? IsMixed { get; set; }
        public int? Type { get; set; }
        public int IsDelete { get; set; }
        public string ExtendEx { get; set; }
        public int ProductionSystemId { get; set; }
        public int? ProductionId { get; set; }
        public int? Extend { get; set; }
        public string TypeName { get; set; }
    }
}
