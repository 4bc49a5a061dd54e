/*
 * Plain data holder that pairs a project's status, id and name with optional product and system
 * identifiers and an attached Production entity. It carries no logic of its own.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionBuffer
    {
        public ProjectStatusEnum Status { get; set; }
        public int ProjectID { get; set; }
        public string ProjectName { get; set; }
        /// <summary>
        /// ProductID and SystemID are nullable, so a buffer can exist with no product or no system
        /// linked.
        /// </summary>
        public int? ProductID { get; set; }
        public string ProductName { get; set; }
        public string ProductNo { get; set; }
        public int? SystemID { get; set; }
        public string SystemName { get; set; }
        public string SystemNo { get; set; }
        public Production Production { get; set; }
    }
}
