/*
 * Plain data holder for a software entry in a system; InerTypeId is a non-nullable int, while
 * SystemInerTypeId may be null.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistorySystemSoftWare
    {
        public int Id { get; set; }
        public int? Extend { get; set; }
        public int? SystemInerTypeId { get; set; }
        public int? SoftWareId { get; set; }
        /// <summary>
        /// SystemSoftWareId is a long? here, so assigning it to an int needs an explicit cast.
        /// </summary>
        public long? SystemSoftWareId { get; set; }
        public int InerTypeId { get; set; }
        public string ExtendEx { get; set; }
        public string No { get; set; }
    }
}
