/*
 * Plain data holder for a yearly inspection template or one of its history copies, with its
 * system, author, status and item list. IsHistory tells a copy apart from a live template.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class YearlySpectionOfTemplateInfo
    {
        public int Id { get; set; }
        public int SystemId { get; set; }
        public string SystemName { get; set; }
        public string SystemNo { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public int StaffId { get; set; }
        public string StaffName { get; set; }
        public DateTime CreateDate { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// 历史记录所属的模板（历史记录的 Id 是它自己的）
        /// </summary>
        public int YearlySpectionOfTemplateId { get; set; }
        public bool IsHistory { get; set; }
        /// <summary>
        /// Items of this template; the list starts empty so callers can add to it without a null
        /// check.
        /// </summary>
        public List<YearlySpectionItemInfo> YearlySpectionItemInfos { get; set; } = new List<YearlySpectionItemInfo>();
    }
}
