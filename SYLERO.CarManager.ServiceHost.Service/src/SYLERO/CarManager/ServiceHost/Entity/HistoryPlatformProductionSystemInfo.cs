/*
 * Plain data holder for an installed production system, recording install date, installer id and
 * name, and the system's name and number.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlatformProductionSystemInfo
    {
        public int Id { get; set; }
        public DateTime? InStallDate { get; set; }
        public int? InStallPersonId { get; set; }
        public int? PlatformProductionSystemInfoId { get; set; }
        public int? HistoryPlatformConfigInfoId { get; set; }
        /// <summary>
        /// ProductionSystemId is non-nullable and defaults to 0, while SystemId is an int? that may
        /// be null.
        /// </summary>
        public int ProductionSystemId { get; set; }
        public string InstallPersonName { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public int? SystemId { get; set; }
    }
}
