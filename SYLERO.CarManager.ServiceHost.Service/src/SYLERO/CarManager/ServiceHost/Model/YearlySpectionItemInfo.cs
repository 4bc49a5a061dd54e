/*
 * Plain data holder for one item of a yearly inspection template, linked to a group and to a
 * history entry by int ids that read as 0 when unset.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class YearlySpectionItemInfo
    {
        public int GroupId { get; set; }
        public int Id { get; set; }
        public string Content { get; set; }
        public string ItemName { get; set; }
        public string Remark { get; set; }
        public int HistoryId { get; set; }
    }
}
