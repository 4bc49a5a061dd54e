/*
 * Records a device count at a position for one incoming material entry, keyed by InMaterialInfoId.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PositionOfInMaterialInfo
    {
        public int? DeviceId { get; set; }
        public int? InMaterialInfoId { get; set; }
        public string Position { get; set; }
        /// <summary>
        /// A nullable count, so callers summing positions must decide how to treat null.
        /// </summary>
        public int? Num { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public int Id { get; set; }
    }
}
