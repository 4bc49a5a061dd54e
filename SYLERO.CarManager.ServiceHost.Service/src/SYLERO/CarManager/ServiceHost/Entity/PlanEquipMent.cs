/*
 * Describes one piece of equipment under a plan group by name, number, model, position, main
 * parameter and service time.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanEquipMent
    {
        public int? PlanGroupId { get; set; }
        public int IsDelete { get; set; }
        public int? DeviceId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// ServiceTime is nullable, so equipment with no recorded service time holds null.
        /// </summary>
        public DateTime? ServiceTime { get; set; }
        public int? Extend { get; set; }
        public string MainParameter { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public string Position { get; set; }
        /// <summary>
        /// SerialNumber is a non-nullable int that reads 0 when never set; the field set mirrors
        /// PlatformEquipment apart from the group key.
        /// </summary>
        public int SerialNumber { get; set; }
        public string ExtendEx { get; set; }
    }
}
