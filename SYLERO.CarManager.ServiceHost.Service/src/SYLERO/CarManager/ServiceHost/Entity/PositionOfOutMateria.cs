/*
 * Records a device count taken for one OutMaterial entry from a stored position.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PositionOfOutMateria
    {
        public int? OutMaterialId { get; set; }
        public int? DeviceId { get; set; }
        public int? Extend { get; set; }
        public int? Num { get; set; }
        /// <summary>
        /// A nullable id whose name matches PositionOfDeviceStore, and nothing here enforces that
        /// link.
        /// </summary>
        public int? PositionOfDeviceStoreId { get; set; }
        public string ExtendEx { get; set; }
        public int Id { get; set; }
    }
}
