/*
 * Links a document to a production by ProductionId, holding it both as DocmentId and as a
 * DocmentInfo object, together with an optional inner type id and extend fields.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionDocmentInfo
    {
        public int DocmentId { get; set; }
        public int Extend { get; set; }
        public int? InerTypeId { get; set; }
        public DocmentInfo DocmentInfo { get; set; }
        public int ProductionId { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
        public string ExtendEx { get; set; }
    }
}
