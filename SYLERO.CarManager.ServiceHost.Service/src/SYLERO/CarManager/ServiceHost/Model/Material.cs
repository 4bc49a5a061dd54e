/*
 * Describes one material line of an in-storage order. It covers the device and its type, the
 * quantity, qualified and returned counts, unit, price and amounts, and links to stock records. It
 * also holds a list of 入库明细 position entries that starts empty.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class Material
    {
        public List<Model.PositionOfInMaterialInfo> 入库明细 { get; set; } = new List<Model.PositionOfInMaterialInfo>();
        public string ProductionSystemRecodeIds { get; set; }
        public int InStorageId { get; set; }
        public bool IsCreatRecord { get; set; }
        public int? DeviceInDetailStockId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// QualifiedNum and BackNum are nullable and can be left unset, unlike Num, which defaults
        /// to 0.
        /// </summary>
        public int? QualifiedNum { get; set; }
        public int? BackNum { get; set; }
        public int DeviceId { get; set; }
        public int TypeId { get; set; }
        public int Num { get; set; }
        public string DeviceNo { get; set; }
        public string DeviceName { get; set; }
        public string ModelName { get; set; }
        public string Unit { get; set; }
        public string TypeName { get; set; }
        public int OutMaterialId { get; set; }
        public string Describe { get; set; }
        public int DeviceInStockId { get; set; }
        public int Amount { get; set; }
        /// <summary>
        /// Price is a decimal while Amount and TaxAmount are ints, so any amount worked out from
        /// Price needs an explicit conversion to be stored there.
        /// </summary>
        public decimal Price { get; set; }
        public int TaxAmount { get; set; }
        public int FactoryId { get; set; }
    }
}
