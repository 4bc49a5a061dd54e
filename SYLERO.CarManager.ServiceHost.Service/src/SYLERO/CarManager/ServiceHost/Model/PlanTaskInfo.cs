/*
 * A plan task with its planned and actual dates, assigner and charger, ProductStatusEnum status
 * and rejection reason. It also carries a single file (name, path, size, icon) alongside a list of
 * attached files and a list of repair equipment.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlanTaskInfo
    {
        /// <summary>
        /// Initialized empty, while RepairEquipmentInfos below has no initializer and stays null
        /// until assigned.
        /// </summary>
        public List<PlanTaskFileInfo> PlanTaskFileInfos { get; set; } = new List<PlanTaskFileInfo>();
        public DateTime AssignDate { get; set; }
        public int AssignPersonId { get; set; }
        public int ChargerId { get; set; }
        public string ChargerName { get; set; }
        public DateTime EndDate { get; set; }
        public int Extend { get; set; }
        /// <summary>
        /// A byte array here, while PlanTaskFileInfo keeps its FileIcon as a string.
        /// </summary>
        public byte[] FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public double FileSize { get; set; }
        public bool IsChangeTask { get; set; }
        public bool IsDelete { get; set; }
        public DateTime PlanEndDate { get; set; }
        public DateTime PlanStartDate { get; set; }
        public int PlanId { get; set; }
        public string RejectReason { get; set; }
        /// <summary>
        /// Typed as ProductStatusEnum, unlike Production and the platform car config, which use
        /// ProjectStatusEnum.
        /// </summary>
        public ProductStatusEnum Status { get; set; }
        public DateTime StartData { get; set; }
        public int Id { get; set; }
        public string TaskType { get; set; }
        public string AssignPersonName { get; set; }
        public string PlanName { get; set; }
        /// <summary>
        /// No initializer, so readers must null-check this list before iterating it.
        /// </summary>
        public List<RepairEquipmentInfo> RepairEquipmentInfos { get; set; }
        public string Name { get; set; }
        public string Describe { get; set; }
        public string ExtendEx { get; set; }
        public int HistoryId { get; set; }
        public string Address { get; set; }
    }
}
