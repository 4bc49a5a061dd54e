/*
 * Stores one production record as settable properties and links it to its platform and system rows
 * through two collection navigations. Both collections are keyed by a ProductionId property on the
 * related type, so a ProductionPlatform or ProductionSystem row belongs to the ProductionInfo
 * whose Id equals that value. The class is partial, so other declarations may add members to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductionInfo
    {
        /// <summary>
        /// This is the key that ProductionPlatform.ProductionId and ProductionSystem.ProductionId
        /// refer to through the ForeignKey attributes below.
        /// </summary>
        public int Id { get; set; }
        public int? CurentStatus { get; set; }
        public int? Status { get; set; }
        public DateTime? RealKnotTime { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// IsDelete is non-nullable, so a new instance reads 0 until it is set. IsSoftware and
        /// IsBreak behave the same way.
        /// </summary>
        public int IsDelete { get; set; }
        public int? ProjectId { get; set; }
        /// <summary>
        /// On a collection navigation, this attribute names the key property on the related type,
        /// here ProductionPlatform.ProductionId. Being virtual lets a lazy-loading proxy fill the
        /// list where lazy loading is enabled.
        /// </summary>
        [ForeignKey("ProductionId")]
        public virtual List<ProductionPlatform> ProductionPlatforms { get; set; }
        [ForeignKey("ProductionId")]
        public virtual List<ProductionSystem> ProductionSystems { get; set; }
        public int? ApplicatId { get; set; }
        public string No { get; set; }
        public DateTime? DelayLastCheckDate { get; set; }
        public DateTime? DelayLastProdutDate { get; set; }
        public DateTime? LastCheckDate { get; set; }
        public DateTime? LastProductDate { get; set; }
        public DateTime? PlanManufactureDate { get; set; }
        public DateTime? RealManuFactureDate { get; set; }
        public DateTime? ProductionKnotTime { get; set; }
        public string ExtendEx { get; set; }
        public string ModifyContent { get; set; }
        public DateTime? VersionDate { get; set; }
        public int IsSoftware { get; set; }
        public int IsBreak { get; set; }
        public DateTime? ApplicatDate { get; set; }
        public DateTime? ApprovalDate { get; set; }
        public int? ApprovalPersonId { get; set; }
        public int? ChargerId { get; set; }
        public DateTime? CreateTime { get; set; }
        public int? CustomerId { get; set; }
        public string RebackReason { get; set; }
        public int? Extend { get; set; }
        public int? ProductTicketId { get; set; }
        public string OrderFilePath { get; set; }
        public string OrderNo { get; set; }
        public DateTime? ApplicateKnotTime { get; set; }
    }
}
