/*
 * One line of an outbound storage document: a device or material with its quantity, type, unit,
 * price and customer. It also holds a breakdown by storage position in 出库明细.
 * OutStorageInfo.OutMaterials holds these lines.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class OutMaterialInfo
    {
        public int Num { get; set; }
        public int TypeId { get; set; }
        public bool IsSystem { get; set; }
        /// <summary>
        /// Starts as an empty list, so position rows can be added without a null check.
        /// </summary>
        public List<PositionOfOutMateriaInfo> 出库明细 { get; set; } = new List<PositionOfOutMateriaInfo>();
        public int ParentId { get; set; }
        public int Id { get; set; }
        public string TypeName { get; set; }
        /// <summary>
        /// Nullable, so a missing return count stays distinct from a return of zero.
        /// </summary>
        public int? ReturnNum { get; set; }
        public int DeviceId { get; set; }
        public string DeviceNo { get; set; }
        public int? OutStorageId { get; set; }
        public string DeviceName { get; set; }
        public string ModelName { get; set; }
        public string Unit { get; set; }
        public string Describe { get; set; }
        public int? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public int Amount { get; set; }
        public decimal Price { get; set; }
    }
}
