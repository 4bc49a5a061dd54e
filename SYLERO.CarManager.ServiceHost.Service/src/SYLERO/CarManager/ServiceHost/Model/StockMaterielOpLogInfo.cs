/*
 * Plain data holder for one line of the stock in/out log: bill ids, device identity, quantity and
 * time.
 */
using System;

namespace SYLERO.CarManager.ServiceHost.Model
{
    /// <summary>
    /// 物资进出库日志：入库时InStorageId有值，出库时OutStorageId有值
    /// </summary>
    public partial class StockMaterielOpLogInfo
    {
        /// <summary>
        /// Both ids are non-nullable, so whichever direction does not apply reads as 0 unless a
        /// caller sets it.
        /// </summary>
        public int InStorageId { get; set; }
        public int OutStorageId { get; set; }
        public string No { get; set; }
        public string DeviceNo { get; set; }
        public string DeviceName { get; set; }
        public string ModelName { get; set; }
        public int Num { get; set; }
        public DateTime DateTime { get; set; }
    }
}
