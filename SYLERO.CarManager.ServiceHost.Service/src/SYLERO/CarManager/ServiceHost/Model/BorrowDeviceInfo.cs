/*
 * Holds one device line of a borrow: the borrower, the device's id, number, name, model and type,
 * its factory, and a quantity with its unit.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class BorrowDeviceInfo
    {
        public string DeviceType { get; set; }
        public string BorrowPersonName { get; set; }
        public int BorrowPersonId { get; set; }
        /// <summary>
        /// DeviceId is nullable, so a line can exist with no device id, while FactoryId is a plain
        /// int that defaults to 0.
        /// </summary>
        public int? DeviceId { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNo { get; set; }
        public string FactoryName { get; set; }
        public int Id { get; set; }
        public int Num { get; set; }
        public string Unit { get; set; }
        public int FactoryId { get; set; }
    }
}
