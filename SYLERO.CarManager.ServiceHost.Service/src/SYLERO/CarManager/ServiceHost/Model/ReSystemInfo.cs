/*
 * Describes a system definition: its number, name, model, factory, type, project and device links,
 * plus application and approval details, status, and rejection and revision text. SystemInerTypes,
 * which starts empty, holds the inner-type groups, each carrying device trees, software, documents
 * and tasks.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ReSystemInfo
    {
        public List<ReSystemInerType> SystemInerTypes { get; set; } = new List<ReSystemInerType>();
        public ProjectStatusEnum Status { get; set; }
        public int ApproverId { get; set; }
        public int SystemId { get; set; }
        public int FactoryId { get; set; }
        public int TypeId { get; set; }
        public bool IsEnable { get; set; }
        public int DefinePersonId { get; set; }
        public int ProjectId { get; set; }
        public bool IsSoftware { get; set; }
        /// <summary>
        /// AplicateDate and ApproveDate are non-nullable, so they read DateTime.MinValue when
        /// unset. DeviceId is the only nullable id in the class.
        /// </summary>
        public DateTime AplicateDate { get; set; }
        public DateTime ApproveDate { get; set; }
        public string No { get; set; }
        public int Id { get; set; }
        public string DefinePersonName { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public int? DeviceId { get; set; }
        public string FactoryName { get; set; }
        public string TypeName { get; set; }
        public string AppriverName { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNo { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNo { get; set; }
        public string RebackeReson { get; set; }
        public string ReviseRemark { get; set; }
    }
}
