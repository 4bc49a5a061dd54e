/*
 * Describes one software entry of a platform system, with its name, number and DocNumber, along
 * with ParentId, ConfigGroupId, PlatformCarInfoId and OrderNumber.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class RepairPlatformSystemSoftWare
    {
        public int? InerTypeId { get; set; }
        public int? Extend { get; set; }
        /// <summary>
        /// IsDelete and the software ids are nullable, while ParentId, DocNumber and the group, car
        /// and order fields are not, so only the latter read 0 when unset.
        /// </summary>
        public int? IsDelete { get; set; }
        public int? ProductionSoftWareId { get; set; }
        public int? PlatformSystemSoftWareId { get; set; }
        public int? SoftWareId { get; set; }
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string No { get; set; }
        public string SoftWareName { get; set; }
        public int DocNumber { get; set; }
        public int ConfigGroupId { get; set; }
        public int PlatformCarInfoId { get; set; }
        public int OrderNumber { get; set; }
    }
}
