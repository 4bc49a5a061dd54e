/*
 * Describes one material line with device, customer, quantity and price fields, all as settable
 * auto-properties.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class OutMaterial
    {
        /// <summary>
        /// ReturnNum, Num and Amount are separate nullable counts, and nothing here ties one to
        /// another, so any arithmetic between them must handle null.
        /// </summary>
        public int? ReturnNum { get; set; }
        public int IsSystem { get; set; }
        public int? OutStorageId { get; set; }
        public int? DeviceId { get; set; }
        public int? Num { get; set; }
        public string DeviceNo { get; set; }
        public int? TypeId { get; set; }
        public string DeviceName { get; set; }
        public int Id { get; set; }
        public string ModelName { get; set; }
        public string Unit { get; set; }
        public string Describe { get; set; }
        public int? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public int? Amount { get; set; }
        /// <summary>
        /// decimal? keeps prices exact in base ten; null means no price was set, which is not the
        /// same as zero.
        /// </summary>
        public decimal? Price { get; set; }
        /// <summary>
        /// FactoryId and IsSystem are non-nullable and read 0 when never assigned.
        /// </summary>
        public int FactoryId { get; set; }
    }
}
