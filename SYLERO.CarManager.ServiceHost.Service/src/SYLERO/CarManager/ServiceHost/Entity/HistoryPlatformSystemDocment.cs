/*
 * Plain data holder linking a document to a platform system by ids; Id and HistoryInerTypeId are
 * the only non-nullable ints.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlatformSystemDocment
    {
        public int? Extend { get; set; }
        public int? IsDelete { get; set; }
        public int? PlatformSystemDocmentId { get; set; }
        public int Id { get; set; }
        public int? ProductionDocmentId { get; set; }
        public int? DocmentId { get; set; }
        /// <summary>
        /// HistoryInerTypeId defaults to 0 when it is not set, since it cannot be null.
        /// </summary>
        public int HistoryInerTypeId { get; set; }
    }
}
