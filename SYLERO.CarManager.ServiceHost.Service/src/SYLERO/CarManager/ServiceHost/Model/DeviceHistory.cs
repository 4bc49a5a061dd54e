/*
 * Records one movement of a device: the applicant and approver names, the out-storage order if
 * any, quantity, application and operation times, storage and order numbers, and the project and
 * customer.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class DeviceHistory
    {
        public int DeviceId { get; set; }
        public string PersonName { get; set; }
        public string ApprovalPersonName { get; set; }
        /// <summary>
        /// OutStorageId is nullable, so an entry with no out-storage order leaves it null while
        /// OutStorageNo can stay empty.
        /// </summary>
        public int? OutStorageId { get; set; }
        public string OutStorageNo { get; set; }
        public DateTime AplicateTime { get; set; }
        public int Num { get; set; }
        public DateTime OperTime { get; set; }
        public string StoragerNo { get; set; }
        public string OrderNo { get; set; }
        public string ProjectName { get; set; }
        public int CustomerId { get; set; }
        public string CustomerName { get; set; }
    }
}
