/*
 * One named inspection item with content and remark text under a GroupId, carrying an int IsDelete
 * flag.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanYearlyInspectionItem
    {
        public int? GroupId { get; set; }
        public int IsDelete { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Content and Remark are both free text and stay null until set.
        /// </summary>
        public string Content { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
    }
}
