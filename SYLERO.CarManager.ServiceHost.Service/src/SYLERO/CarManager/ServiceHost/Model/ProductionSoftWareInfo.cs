/*
 * Attaches one software item to an optional inner type, holding it both as SoftWareId and as a
 * SoftWareInfo object, along with its number and an extend value.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionSoftWareInfo
    {
        public int Id { get; set; }
        public int? InerTypeId { get; set; }
        public SoftWareInfo SoftWareInfo { get; set; }
        public int SoftWareId { get; set; }
        public int Extend { get; set; }
        public string SoftWareNo { get; set; }
    }
}
