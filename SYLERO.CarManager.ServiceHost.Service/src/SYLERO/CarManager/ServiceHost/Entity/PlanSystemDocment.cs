/*
 * Ties a document id and an inner type to a platform system document entry, with nullable delete
 * and extension fields.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanSystemDocment
    {
        public int? IsDelete { get; set; }
        public int? DocmentId { get; set; }
        public int Id { get; set; }
        public int? InerTypeId { get; set; }
        /// <summary>
        /// This is the only non-nullable link besides Id, so it reads 0 when not assigned.
        /// </summary>
        public int PlatSystemDocmentId { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
    }
}
