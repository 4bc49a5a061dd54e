/*
 * Groups plan content under a PlanId, with a Type code, its TypeName text, an optional
 * PlatformGroupId and an int IsDelete flag.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanGroup
    {
        public int? PlanId { get; set; }
        public int IsDelete { get; set; }
        /// <summary>
        /// Type and TypeName are stored independently, and nothing here keeps them consistent.
        /// </summary>
        public int? Type { get; set; }
        public int Id { get; set; }
        public int? Extend { get; set; }
        public int? PlatformGroupId { get; set; }
        public string ExtendEx { get; set; }
        public string TypeName { get; set; }
    }
}
