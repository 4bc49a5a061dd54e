/*
 * Describes one configuration group of a car, with a type, a type name and an OrderNumber.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class RepairPlatformConfigGroup
    {
        public int? PlatformCarConfigId { get; set; }
        public int? Extend { get; set; }
        public int Type { get; set; }
        public int? PlatformConfigGroupId { get; set; }
        public int Id { get; set; }
        public int IsDelete { get; set; }
        public string ExtendEx { get; set; }
        public string TypeName { get; set; }
        /// <summary>
        /// OrderNumber, Type and IsDelete are non-nullable and read 0 until set.
        /// </summary>
        public int OrderNumber { get; set; }
    }
}
