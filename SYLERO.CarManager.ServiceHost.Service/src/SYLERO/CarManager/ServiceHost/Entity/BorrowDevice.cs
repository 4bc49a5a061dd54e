/*
 * Plain record of one device line with a count, a unit, and factory and model names; every field
 * but Id is nullable or a string, so a row may carry only its Id.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class BorrowDevice
    {
        public int? BorrowPersonId { get; set; }
        public string FactoryName { get; set; }
        public string ModelName { get; set; }
        public int? TypeId { get; set; }
        public int? DeviceId { get; set; }
        public int? Num { get; set; }
        public string Unit { get; set; }
        public int Id { get; set; }
        public int? FactoryId { get; set; }
    }
}
