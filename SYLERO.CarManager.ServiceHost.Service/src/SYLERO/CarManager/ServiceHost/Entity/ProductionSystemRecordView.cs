/*
 * Carries, in one flat row, system record fields together with project and production fields.
 * SystemNo, SystemModel, Remark and the date fields share their names with ProductionSystemRecode,
 * and ProjectName and ProjectNo share theirs with ProjectManagement.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductionSystemRecordView
    {
        public string No { get; set; }
        public DateTime? CheckDate { get; set; }
        public int? DeliverManagerId { get; set; }
        public int SystemId { get; set; }
        public int ProductionSystemId { get; set; }
        /// <summary>
        /// ChargerId is non-nullable here, while ProductionSystemRecode.ChargerId is int?, so a row
        /// filled from a record with a null charger cannot hold that null.
        /// </summary>
        public int ChargerId { get; set; }
        public int Id { get; set; }
        public string SystemName { get; set; }
        /// <summary>
        /// ProjectId is non-nullable here but int? on ProductionSystemRecode. OutProjectId is a
        /// second, nullable project id.
        /// </summary>
        public int ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNo { get; set; }
        public DateTime? InerCheckDate { get; set; }
        public DateTime? DeliverDate { get; set; }
        public int? Status { get; set; }
        public int State { get; set; }
        public string productionName { get; set; }
        public string productionNo { get; set; }
        public int? IsRecodeDelete { get; set; }
        public int? pStatus { get; set; }
        public string SystemNo { get; set; }
        public string SystemModel { get; set; }
        public int SystemTypeId { get; set; }
        /// <summary>
        /// IsScrap is int here and int? on ProductionSystemRecode, so an unset value reads 0
        /// instead of null.
        /// </summary>
        public int IsScrap { get; set; }
        public int? OutProjectId { get; set; }
        public string Remark { get; set; }
        public int? productionId { get; set; }
    }
}
