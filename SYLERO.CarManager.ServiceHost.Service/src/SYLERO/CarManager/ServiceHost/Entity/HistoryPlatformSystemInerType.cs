/*
 * Plain data holder for an entry under a platform production system, with a nullable numeric Type
 * and its TypeName.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlatformSystemInerType
    {
        public int Id { get; set; }
        public int? Type { get; set; }
        public int? HistoryPlatformProductSystemId { get; set; }
        public int? PlatformSystemInerTypeId { get; set; }
        public string TypeName { get; set; }
    }
}
