/*
 * Entity row tying a nullable ProductionSystemRecordId to required certificate, check and deliver
 * ids.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class SystemRecodeDeliverOrCheckInfo
    {
        public int Id { get; set; }
        public int? ProductionSystemRecordId { get; set; }
        public int CertificateId { get; set; }
        public int CheckId { get; set; }
        public int DeliverId { get; set; }
    }
}
