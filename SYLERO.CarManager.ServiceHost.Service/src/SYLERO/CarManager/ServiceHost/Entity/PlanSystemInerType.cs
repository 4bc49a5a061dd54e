/*
 * Names a typed grouping under a plan system and plan, holding a numeric Type with its TypeName
 * text.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanSystemInerType
    {
        public int? PlanSystemId { get; set; }
        public int? Type { get; set; }
        public int? Extend { get; set; }
        /// <summary>
        /// IsDelete is a non-nullable int here, while PlanSystemDocment declares it as int?.
        /// </summary>
        public int IsDelete { get; set; }
        public int Id { get; set; }
        public int? PlanId { get; set; }
        public string TypeName { get; set; }
        public string ExtendEx { get; set; }
    }
}
