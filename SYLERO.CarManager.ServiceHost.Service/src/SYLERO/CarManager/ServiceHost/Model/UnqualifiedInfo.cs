/*
 * Plain data holder for one unqualified material record: its source, the device and factory,
 * purchase and inspection details, handling content and dates, and a quantity. All ids and dates
 * are non-nullable, so when unset they read as 0 or DateTime.MinValue. Status is a plain int,
 * while Source uses the UnqualifiedSource enum.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class UnqualifiedInfo
    {
        public DateTime CreateDateTime { get; set; }
        public DateTime DealDateTime { get; set; }
        public string DelContent { get; set; }
        public int DeviceId { get; set; }
        public int FactoryId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNo { get; set; }
        public int InStorerageId { get; set; }
        public int MaterialId { get; set; }
        public int PlatformId { get; set; }
        public int PurechaseId { get; set; }
        public DateTime QualityDateTime { get; set; }
        public int QualityInspectorId { get; set; }
        public UnqualifiedSource Source { get; set; }
        /// <summary>
        /// A plain int, not an enum, so any value a caller stores is accepted.
        /// </summary>
        public int Status { get; set; }
        public string DeviceModel { get; set; }
        public string FactoryName { get; set; }
        public string PlatformNo { get; set; }
        public string PurechaseName { get; set; }
        public string QualityInspectorName { get; set; }
        public string QulityContent { get; set; }
        public int Id { get; set; }
        public int Num { get; set; }
    }
}
