/*
 * Describes one type entry of a platform system, holding its type name, inner name, number, and
 * several group, car and system ids.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class RepairPlatformSystemInerType
    {
        /// <summary>
        /// Every int field except PlatformSystemInerTypeId is non-nullable, so an unset id reads 0
        /// rather than null.
        /// </summary>
        public int PlatformProductSystemId { get; set; }
        public int Type { get; set; }
        public int? PlatformSystemInerTypeId { get; set; }
        public int Id { get; set; }
        public int IsDelete { get; set; }
        public string TypeName { get; set; }
        public int CarConfigGorupId { get; set; }
        public int CarConfigGorupInerTypeId { get; set; }
        public int CarInerTypeId { get; set; }
        public string InerName { get; set; }
        public int InerSystemId { get; set; }
        public string No { get; set; }
        public int ConfigGroupId { get; set; }
        public int OrderNumber { get; set; }
        public int PlatformCarInfoId { get; set; }
        public int ProductionSystemId { get; set; }
    }
}
