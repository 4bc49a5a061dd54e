/*
 * Ties a document id and an inner type to a production document entry within a system, with a
 * number string.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlatformSystemDocment
    {
        public int? Extend { get; set; }
        public int? IsDelete { get; set; }
        public int Id { get; set; }
        public int? InerTypeId { get; set; }
        public int? ProductionDocmentId { get; set; }
        public int? DocmentId { get; set; }
        /// <summary>
        /// Non-nullable, unlike the other ids here, so an unset value reads 0.
        /// </summary>
        public int ProductiveSystemId { get; set; }
        public string ExtendEx { get; set; }
        public string No { get; set; }
    }
}
