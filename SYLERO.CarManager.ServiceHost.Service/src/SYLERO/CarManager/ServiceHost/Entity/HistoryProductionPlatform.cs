/*
 * Plain data holder for a platform row of a production, with purchase and repair dates, model,
 * factory and contact details.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryProductionPlatform
    {
        /// <summary>
        /// ProductionId is the key column named by HistoryProduction.HistoryProductionPlatforms, so
        /// it holds the owning record's Id; a null value leaves the row outside any such list.
        /// </summary>
        public int? ProductionId { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public DateTime? RepairDay { get; set; }
        public int Id { get; set; }
        public string Abbreviation { get; set; }
        public string Contacts { get; set; }
        public int? FactoryId { get; set; }
        public string FactoryName { get; set; }
        public string MobilePhone { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public string Phone { get; set; }
    }
}
