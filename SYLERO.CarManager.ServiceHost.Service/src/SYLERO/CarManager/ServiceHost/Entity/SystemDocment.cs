/*
 * Entity row linking a required DocmentId to a nullable InerTypeId, with its own No and the Extend
 * fields.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class SystemDocment
    {
        public int? InerTypeId { get; set; }
        public int DocmentId { get; set; }
        public int? Extend { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
        public string ExtendEx { get; set; }
    }
}
