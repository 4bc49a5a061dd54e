/*
 * Record tied to a production system by the non-nullable ProductionsystemId, with a required
 * Datetime and string name and path, while Extend and ExtendEx hold optional extra values.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class CertificateInfo
    {
        public DateTime Datetime { get; set; }
        public int? Extend { get; set; }
        public int Id { get; set; }
        public int ProductionsystemId { get; set; }
        public string ExtendEx { get; set; }
        public string Name { get; set; }
        public string path { get; set; }
    }
}
