/*
 * Describes a check on a production system: date, integer CheckType, charger and staff, customer,
 * remark, path and scanning copy, plus its CheckFileInfos and a repair id.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResCheckInfo
    {
        public DateTime? CheckDate { get; set; }
        /// <summary>
        /// CheckFileInfos has no initializer, unlike the file list in ResDeliverInfo, so it stays
        /// null until assigned.
        /// </summary>
        public List<CheckFileInfo> CheckFileInfos { get; set; }
        public int Id { get; set; }
        public int ProductionSystemId { get; set; }
        public int CheckType { get; set; }
        public string ChargerName { get; set; }
        public string StaffName { get; set; }
        public int? ChargerId { get; set; }
        public int? StaffId { get; set; }
        public int? DeliverManagerId { get; set; }
        public string Customer { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public string Path { get; set; }
        public string Remark { get; set; }
        public string ScanningCopy { get; set; }
        public int RepairId { get; set; }
    }
}
