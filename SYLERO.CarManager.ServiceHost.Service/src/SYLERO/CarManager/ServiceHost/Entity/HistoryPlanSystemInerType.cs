/*
 * Plain data holder pairing a nullable numeric Type with a TypeName string; all int properties
 * except Id are nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlanSystemInerType
    {
        public int? PlanSystemInerTypeId { get; set; }
        public int? HistoryPlanSystemId { get; set; }
        /// <summary>
        /// Type and TypeName are set independently, and nothing in this class keeps them
        /// consistent.
        /// </summary>
        public int? Type { get; set; }
        public int? Extend { get; set; }
        public int Id { get; set; }
        public string TypeName { get; set; }
        public string ExtendEx { get; set; }
    }
}
