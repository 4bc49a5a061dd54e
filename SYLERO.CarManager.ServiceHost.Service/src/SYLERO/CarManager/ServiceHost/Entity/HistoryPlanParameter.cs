/*
 * Plain data holder for one parameter row, with no behaviour of its own. The int and date
 * properties other than Id and Remark are nullable and stay null until set.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlanParameter
    {
        public int? DefineStaffId { get; set; }
        public DateTime? SetDate { get; set; }
        public int? PlanParameterId { get; set; }
        public int? HistoryPlanGorupId { get; set; }
        public int Id { get; set; }
        public string EquipmentName { get; set; }
        public string EquipmentNo { get; set; }
        public string ItemName { get; set; }
        public string ItemValue { get; set; }
        public string ProductionSystemName { get; set; }
        public string ProductionSystemNo { get; set; }
        /// <summary>
        /// Remark is a non-nullable int here, not a string, so a new instance carries 0 unless it
        /// is set.
        /// </summary>
        public int Remark { get; set; }
    }
}
