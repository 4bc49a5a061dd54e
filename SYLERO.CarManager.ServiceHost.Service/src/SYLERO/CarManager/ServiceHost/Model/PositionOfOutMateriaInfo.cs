/*
 * A per-position row of an outbound material line. It links OutMaterialId to a device stock
 * position; OutMaterialInfo.出库明细 holds these rows.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PositionOfOutMateriaInfo
    {
        public int? DeviceId { get; set; }
        public int? Extend { get; set; }
        /// <summary>
        /// Num and OutNum are separate nullable counts; neither is derived from the other here.
        /// </summary>
        public int? Num { get; set; }
        public int? OutMaterialId { get; set; }
        public int? PositionOfDeviceStoreId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceNo { get; set; }
        public int? OutNum { get; set; }
        public string ExtendEx { get; set; }
        public int Id { get; set; }
    }
}
