/*
 * Plain data holder for a system record with name, model, number, factory, type, project,
 * application and approval dates, a return reason and a revise remark.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoySystemInfo
    {
        public int Id { get; set; }
        public int? SystemId { get; set; }
        /// <summary>
        /// IsDelete and IsEnable are non-nullable ints, so each defaults to 0 on a new instance.
        /// </summary>
        public int IsDelete { get; set; }
        public int? DefinePersonId { get; set; }
        public int FactoryId { get; set; }
        public int IsEnable { get; set; }
        public int? Status { get; set; }
        public int TypeId { get; set; }
        public DateTime? AplicateDate { get; set; }
        public DateTime? ApproveDate { get; set; }
        public int? ApproverId { get; set; }
        public int? ProjectId { get; set; }
        public string ExtendEx { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public string No { get; set; }
        public int? DeviceId { get; set; }
        public int? Extend { get; set; }
        /// <summary>
        /// ProductStatus is a string here, while HistoryProductionSystem and HistoryProductionTask
        /// hold ProductStatus as int?.
        /// </summary>
        public string ProductStatus { get; set; }
        public string RebackeReson { get; set; }
        public string ReviseRemark { get; set; }
    }
}
