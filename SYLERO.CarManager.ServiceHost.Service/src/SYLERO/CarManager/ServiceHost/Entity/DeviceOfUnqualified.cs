/*
 * Record of an unqualified device, holding creation, quality and deal timestamps with their text,
 * optional source and status codes, and nullable links to purchase, inspector, device, factory,
 * platform, in-storage, material and repair order. PlantaskId is the only required link besides
 * Id, so it reads 0 when never set.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeviceOfUnqualified
    {
        public DateTime? CreateDateTime { get; set; }
        public DateTime? DealDateTime { get; set; }
        public string DelContent { get; set; }
        public DateTime? QualityDateTime { get; set; }
        public string QulityContent { get; set; }
        public int? Source { get; set; }
        public int? Status { get; set; }
        public int Id { get; set; }
        public int PlantaskId { get; set; }
        public int? PurechaseId { get; set; }
        public int? QualityInspectorId { get; set; }
        public int? DeviceId { get; set; }
        public int? FactoryId { get; set; }
        public int? PlatformId { get; set; }
        public int? InStorerageId { get; set; }
        public int? Num { get; set; }
        public int? MaterialId { get; set; }
        public string PurechaseName { get; set; }
        public string QualityInspectorName { get; set; }
        public int? RepairOrderId { get; set; }
    }
}
