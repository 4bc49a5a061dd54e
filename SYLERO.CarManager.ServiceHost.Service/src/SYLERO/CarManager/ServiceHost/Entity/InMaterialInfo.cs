/*
 * Plain data holder for one material line tied to InStorageId and OutMaterialId. It holds device,
 * model, quantities, position, unit, price and tax amount, and the type has no behaviour.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class InMaterialInfo
    {
        public int Id { get; set; }
        public int? InStorageId { get; set; }
        /// <summary>
        /// QualifiedNum, BackNum and Num are separate nullable counts, and nothing here keeps them
        /// consistent.
        /// </summary>
        public int? QualifiedNum { get; set; }
        public string Position { get; set; }
        public int? BackNum { get; set; }
        public int IsCreatRecord { get; set; }
        public int? DeviceId { get; set; }
        public int? Num { get; set; }
        public string ModelName { get; set; }
        public string DeviceNo { get; set; }
        public string DeviceName { get; set; }
        public int? TypeId { get; set; }
        /// <summary>
        /// ProductionSystemRecodeId is a string, unlike the int ids elsewhere, so matching it to an
        /// int key needs a parse.
        /// </summary>
        public string ProductionSystemRecodeId { get; set; }
        public string Describe { get; set; }
        public string Unit { get; set; }
        public int? OutMaterialId { get; set; }
        public int? Amount { get; set; }
        public decimal? Price { get; set; }
        public int? TaxAmount { get; set; }
        public int? FactoryId { get; set; }
    }
}
