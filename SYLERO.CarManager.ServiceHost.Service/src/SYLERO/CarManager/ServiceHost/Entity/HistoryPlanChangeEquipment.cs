/*
 * History row of an equipment change in a plan, pairing old and new name, number, model and brand
 * values, with device and new-device ids and links to the plan task, platform system, staff and
 * history group.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlanChangeEquipment
    {
        public int Id { get; set; }
        public int? HistoryGroupId { get; set; }
        public int? DeviceId { get; set; }
        public int? InerTypeId { get; set; }
        /// <summary>
        /// The serial numbers are required ints, so both read 0 when unset, while Operation and
        /// Type are nullable codes.
        /// </summary>
        public int NewSerialNumber { get; set; }
        public int OldSerialNumber { get; set; }
        public int? Operation { get; set; }
        public int? PlatformSystemId { get; set; }
        public int? StaffId { get; set; }
        public int? Type { get; set; }
        public string MainParameter { get; set; }
        public string NewModel { get; set; }
        public string NewName { get; set; }
        public string NewNo { get; set; }
        public int? NewDeviceId { get; set; }
        public string OldBran { get; set; }
        public string OldName { get; set; }
        public string OldNo { get; set; }
        public string OldModel { get; set; }
        public int? planTaskId { get; set; }
        public string NewBran { get; set; }
    }
}
