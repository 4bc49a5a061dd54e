/*
 * Links a software id and a ProductionSystemInerTypeId under a text No. All ids except Id are
 * nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductionSoftWare
    {
        public int? InerTypeId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// IsDelete is non-nullable, so it reads 0 until set, while every id other than Id may be
        /// null.
        /// </summary>
        public int IsDelete { get; set; }
        public int? SoftWareId { get; set; }
        public int? ProductionSystemInerTypeId { get; set; }
        public string No { get; set; }
        public int? Extend { get; set; }
    }
}
