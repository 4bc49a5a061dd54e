/*
 * An equipment entry in a platform configuration group, with model, number, serial number,
 * position, main parameter and service time.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlatformEquipmentInfo
    {
        public int DeviceId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so an equipment row need not be tied to a current or history group.
        /// </summary>
        public int? PlatformConfigGorupId { get; set; }
        public int Extend { get; set; }
        /// <summary>
        /// A non-nullable DateTime that reads as DateTime.MinValue when unset.
        /// </summary>
        public DateTime ServiceTime { get; set; }
        public bool IsHistory { get; set; }
        public int HistoryPlatformEquipmentInfoId { get; set; }
        public int? HistoryPlatformConfigGroupId { get; set; }
        public string MainParameter { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public int SerialNumber { get; set; }
        public string ExtendEx { get; set; }
        public string Postion { get; set; }
    }
}
