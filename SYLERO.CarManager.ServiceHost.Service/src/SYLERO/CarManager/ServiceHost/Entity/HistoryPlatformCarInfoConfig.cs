/*
 * Plain data holder for a car configuration row. It keeps speeds, production and inspection dates,
 * an application and approval trail, and a RebackReason; every value-type property except Id is
 * nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlatformCarInfoConfig
    {
        public int Id { get; set; }
        public int? PlatformCarInfoId { get; set; }
        public int? PlatformCarInfoConfigId { get; set; }
        public DateTime? LastYearlyInspectionDate { get; set; }
        /// <summary>
        /// MaximumSpeed and TectonicSpeed are float?, so they keep only about seven significant
        /// digits.
        /// </summary>
        public float? MaximumSpeed { get; set; }
        public float? TectonicSpeed { get; set; }
        /// <summary>
        /// CurrentStatus and Status are two separate nullable ints, and the class does not tie them
        /// together.
        /// </summary>
        public int? CurrentStatus { get; set; }
        public int? Status { get; set; }
        public DateTime? DateOfProduction { get; set; }
        public int? AplicationId { get; set; }
        public DateTime? ApplicationDate { get; set; }
        public int? ApproveId { get; set; }
        public DateTime? ApproveDate { get; set; }
        public int? CustomerInfoId { get; set; }
        public string Bogie { get; set; }
        public string CarNo { get; set; }
        public string ExtendEx { get; set; }
        public int? Extend { get; set; }
        public string RebackReason { get; set; }
    }
}
