/*
 * Describes one device line in a purchase plan: what is bought (name, number, type, model, brand,
 * category), from which suppliers, for which project, and where and when it arrives. It has two
 * status fields: the plan's StatueType and the line's own PurchasePlanDeviceStatu.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PurchasePlanDeviceInfo
    {
        public int ApplictionId { get; set; }
        public string ArrivalAddress { get; set; }
        public string Brand { get; set; }
        public DateTime DateOfArrival { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNo { get; set; }
        public string DeviceType { get; set; }
        public int DeviceTypeId { get; set; }
        public int FactoryId { get; set; }
        public string FactoryName { get; set; }
        public string Model { get; set; }
        public string PotentialSuppliers { get; set; }
        public int ProjectId { get; set; }
        public int PurchasePlanId { get; set; }
        public string ReMark { get; set; }
        public string ApplictionName { get; set; }
        public StatueType PurchasePlanStatus { get; set; }
        public string ContractNo { get; set; }
        public string OrderNo { get; set; }
        /// <summary>
        /// DateOfArrival and RealArrivalDate are non-nullable, so a device that has not yet arrived
        /// still holds a date, DateTime.MinValue unless assigned.
        /// </summary>
        public DateTime RealArrivalDate { get; set; }
        public string Category { get; set; }
        public string ProjecetName { get; set; }
        public string ProjectNo { get; set; }
        public string TechnicalConditions { get; set; }
        public PurchasePlanDeviceStatu Status { get; set; }
        public int Id { get; set; }
        public string PotentialSuppliersContact { get; set; }
        public string Unit { get; set; }
        public int Num { get; set; }
        public int PotentialSuppliersId { get; set; }
        public string PotentialSuppliersPhone { get; set; }
        /// <summary>
        /// Price and TotalPrice are decimal, which avoids binary rounding on money amounts. The
        /// class does not derive TotalPrice from Price and Num; if the three are meant to agree,
        /// the code filling the object has to set TotalPrice itself. For example, Num 3 at Price
        /// 12.50 gives TotalPrice 37.50.
        /// </summary>
        public decimal Price { get; set; }
        public decimal TotalPrice { get; set; }
    }
}
