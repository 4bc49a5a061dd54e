/*
 * Entity row for a system definition with type, factory, and optional project, approver and device
 * references. IsDelete, IsEnable and IsSoftware are required ints. The ProductionSystemRecordViews
 * view joins this table on Id and reports TypeId as SystemTypeId, turning a missing row into 0.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class SystemInfo
    {
        public int TypeId { get; set; }
        public int FactoryId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public int? DefinePersonId { get; set; }
        public int IsDelete { get; set; }
        public int? Status { get; set; }
        public int IsEnable { get; set; }
        public string Model { get; set; }
        public int? ApproverId { get; set; }
        public DateTime? ApproveDate { get; set; }
        public int? ProjectId { get; set; }
        public DateTime? AplicateDate { get; set; }
        public int IsSoftware { get; set; }
        public int? DeviceId { get; set; }
        public string ExtendEx { get; set; }
        public string RebackeReson { get; set; }
        public string ReviseRemark { get; set; }
        public int? Extend { get; set; }
        public string ProductStatus { get; set; }
    }
}
