/*
 * Describes one document entry of a platform system, with its name, number and DocNumber, along
 * with ParentId, ConfigGroupId, PlatformCarInfoId and OrderNumber.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class RepairPlatformSystemDocment
    {
        public int? InerTypeId { get; set; }
        public int? Extend { get; set; }
        public int? PlatformSystemDocmentId { get; set; }
        /// <summary>
        /// IsDelete is int? here but non-nullable on RepairPlatformSystemDevice, so code reading
        /// both has to handle null as well as 0.
        /// </summary>
        public int? IsDelete { get; set; }
        public int? ProductionDocmentId { get; set; }
        public int? DocmentId { get; set; }
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string No { get; set; }
        public string DocmentName { get; set; }
        public int DocNumber { get; set; }
        public int ConfigGroupId { get; set; }
        public int PlatformCarInfoId { get; set; }
        public int OrderNumber { get; set; }
    }
}
