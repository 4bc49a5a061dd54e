/*
 * Builds one page of a device's formal in-storage history by joining storage records with their
 * material lines in a database context, filtering by device, status, type and time window, and
 * counting all matches before paging. Each paged row is then paired with the applicant's staff
 * name and copied into a DeviceHistory result.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 统计服务
    /// </summary>
    public partial class StatisticsService : IStatisticsService
    {
        #region 入库历史

        /// <summary>
        /// 入库历史
        /// </summary>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页容量</param>
        /// <param name="deviceId">机型</param>
        /// <param name="startTime">开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="totle">查询总数</param>
        /// <returns></returns>
        public IEnumerable<DeviceHistory> DeviceInStorageHistory(int pageIndex, int pageSize, int deviceId, DateTime startTime, DateTime endTime, out int totle)
        {
            try
            {
                List<DeviceHistory> list = new List<DeviceHistory>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The device record supplies the number, model and name used to match material
                    // lines whose DeviceId is 0.
                    var device = db.DeviceInfoes.FirstOrDefault(d => d.Id == deviceId);
                    var joinResult = from d in db.DeviceInStorages
                                     join i in db.InMaterialInfoes
                                     on d.Id equals i.InStorageId
                                     select new
                                     {
                                         DeviceId = i.DeviceId,
                                         DeviceModel = i.ModelName,
                                         DeviceNo = i.DeviceNo,
                                         DeviceName = i.DeviceName,
                                         StorNo = d.No,
                                         ApplicatUserId = d.ApplicatUserId,
                                         ApplicatTime = d.ApplicatDate,
                                         OperTime = d.DateTime,
                                         Num = i.QualifiedNum == null ? i.Num : i.QualifiedNum,
                                         Status = d.Statue,
                                         OrderNo = d.ContractNo,
                                         type = d.Type
                                     };
                    //只显示正式入库
                    var temp = joinResult.Where(h => h.type != 1 && h.Status >= 4 && h.Status < 8 && h.Status != 5 && h.OperTime > startTime && h.OperTime < endTime &&
                              (h.DeviceId == 0 ? (h.DeviceNo != null ? h.DeviceNo == device.No : h.DeviceModel == device.Model && h.DeviceName == device.Name) : h.DeviceId == deviceId));
                    // The total counts every filtered row before paging, so callers can compute
                    // the page count.
                    totle = temp.Count();
                    // Pages are 1-based: pageIndex 1 skips 0 rows, and pageIndex 3 with pageSize
                    // 10 skips 20 and takes the next 10, newest first.
                    var linqResult = temp.OrderByDescending(h => h.OperTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    foreach (var item in linqResult)
                    {
                        // Each row queries the staff table while the context is still open. A
                        // missing staff record yields an empty name.
                        StaffInfo person = db.StaffInfoes.FirstOrDefault(p => p.Id == item.ApplicatUserId);
                        list.Add(new DeviceHistory
                        {
                            AplicateTime = item.ApplicatTime.Value,
                            Num = item.Num.Value,
                            OperTime = item.OperTime.Value,
                            PersonName = person == null ? "" : person.Name,
                            StoragerNo = item.StorNo,
                            OrderNo = item.OrderNo,
                        });
                    }
                }
                return list;
            }
            catch
            {
                // Rethrows the original exception with its stack intact.
                throw;
            }
        }

        #endregion
    }
}
