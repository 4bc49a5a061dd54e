/*
 * Describes a typed grouping under a platform product system, with names, the staff and department
 * using it, and links to system device entries.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlatformSystemInerType
    {
        public int? PlatformProductSystemId { get; set; }
        public int? Type { get; set; }
        public int IsDelete { get; set; }
        public int Id { get; set; }
        public int ProductiveSystemId { get; set; }
        public int? Extend { get; set; }
        public string TypeName { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// UsedStaffId and UsedDepartmentId are non-nullable, so an unassigned user or department
        /// reads as 0.
        /// </summary>
        public int UsedStaffId { get; set; }
        public string ExtendEx { get; set; }
        public string InerType { get; set; }
        public int UsedDepartmentId { get; set; }
        /// <summary>
        /// PlatformSystemDeviceInfoId and PlatformSystemDeviceId are two separate non-nullable
        /// device links, and each defaults to 0.
        /// </summary>
        public int PlatformSystemDeviceInfoId { get; set; }
        public int PlatformSystemDeviceId { get; set; }
    }
}
