/*
 * Ties an approval step to one production through ProductionId and records the dates and ids of
 * who applied and who approved.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductionKnotInfo
    {
        public int Status { get; set; }
        public DateTime? ApprovedDate { get; set; }
        /// <summary>
        /// This is non-nullable, unlike the optional ids on ProductionInfo, so every instance
        /// carries a production key, which is 0 when unset.
        /// </summary>
        public int ProductionId { get; set; }
        public int? ApproveId { get; set; }
        public DateTime? CreatDate { get; set; }
        public int? AplicationId { get; set; }
        public int Id { get; set; }
        public string RebackResson { get; set; }
        public string KnotResson { get; set; }
    }
}
