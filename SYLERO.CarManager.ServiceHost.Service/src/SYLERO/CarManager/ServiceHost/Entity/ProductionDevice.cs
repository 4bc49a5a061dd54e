/*
 * One device placed in a production system, with status, staff, a time range, a count, an
 * out-of-store flag and a nullable ParentId.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductionDevice
    {
        public int Id { get; set; }
        public int? Status { get; set; }
        /// <summary>
        /// ParentId is nullable, so a device can hold null here instead of another row's id.
        /// </summary>
        public int? ParentId { get; set; }
        public int IsDelete { get; set; }
        public int? DeviceId { get; set; }
        /// <summary>
        /// This is the key that ProductSystemInerType.ProductionDevices is bound to through its
        /// ForeignKey attribute.
        /// </summary>
        public int? InnerTypeId { get; set; }
        public int? StaffId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int? ProductSystemId { get; set; }
        public string No { get; set; }
        public int? Num { get; set; }
        public int? IsOutStore { get; set; }
        public int? Extend { get; set; }
    }
}
