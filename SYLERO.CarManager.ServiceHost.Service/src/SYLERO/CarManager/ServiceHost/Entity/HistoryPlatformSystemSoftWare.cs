/*
 * Plain data holder linking a software entry to a platform system through nullable int ids; only
 * Id is non-nullable, and the class has no string fields.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlatformSystemSoftWare
    {
        public int? PlatformSystemSoftWareId { get; set; }
        public int? HistoryInerTypeId { get; set; }
        public int Id { get; set; }
        public int? ProductionSoftWareId { get; set; }
        public int? SoftWareId { get; set; }
        public int? Extend { get; set; }
    }
}
