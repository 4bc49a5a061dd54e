/*
 * Plain data holder for a typed entry under a production system. It also exposes the devices that
 * belong to it as a navigation collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryProductSystemInerType
    {
        public string ExtendEx { get; set; }
        public int? Type { get; set; }
        public int? ProductionId { get; set; }
        public int? ProductSystemId { get; set; }
        public int Id { get; set; }
        public int? ProductInerTypId { get; set; }
        /// <summary>
        /// The ForeignKey attribute names InnerTypeId on HistoryProductionDevice as the key column
        /// of this relation, so a device belongs to the entry whose Id matches its InnerTypeId.
        /// </summary>
        [ForeignKey("InnerTypeId")]
        public virtual List<HistoryProductionDevice> HistoryProductionDevices { get; set; }
        public int? Extend { get; set; }
        public string TypeName { get; set; }
    }
}
