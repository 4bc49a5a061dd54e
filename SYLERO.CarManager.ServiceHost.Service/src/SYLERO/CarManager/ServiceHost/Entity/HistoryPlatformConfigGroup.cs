/*
 * Plain data holder for a configuration group with a nullable numeric Type and its TypeName.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlatformConfigGroup
    {
        public int? Type { get; set; }
        public int? Extend { get; set; }
        public int? PlatformConfigGroupId { get; set; }
        /// <summary>
        /// HistoryPlatformCarConfigId is a non-nullable int, so a group always carries a value,
        /// which is 0 when unset.
        /// </summary>
        public int HistoryPlatformCarConfigId { get; set; }
        public int Id { get; set; }
        public string ExtendEx { get; set; }
        public string TypeName { get; set; }
    }
}
