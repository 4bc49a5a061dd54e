/*
 * Returns the paged issue history of one device. Out-storage bills are joined to their material
 * lines and filtered to formal issues of that device within a time window. The rows are counted,
 * then sorted newest first and paged in the database, and each row on the page is completed with
 * the applicant's name. Nothing is grouped: each material line is one history row.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        #region 出库历史

        /// <summary>
        /// 出库历史
        /// </summary>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页容量</param>
        /// <param name="deviceId">机型</param>
        /// <param name="startTime">开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="totle">查询总数</param>
        /// <returns></returns>
        public IEnumerable<DeviceHistory> DeviceOutStorageHistory(int pageIndex, int pageSize, int deviceId, DateTime startTime, DateTime endTime, out int totle)
        {
            // The bare throw rethrows unchanged, so callers see the original exception.
            try
            {
                // The list is built inside the using block, so it stays valid after the context is
                // disposed.
                List<DeviceHistory> list = new List<DeviceHistory>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Inner join from bill to line. The query stays deferred until Count and
                    // ToList below, which each run against the database.
                    var joinResult = from d in db.DeviceOutStorages
                                     join o in db.OutMaterials
                                     on d.Id equals o.OutStorageId
                                     select new
                                     {
                                         // DeviceId and Num come from the material line; the bill
                                         // number, applicant, dates, status, project, contract and
                                         // type come from the bill.
                                         DeviceId = o.DeviceId,
                                         StorNo = d.No,
                                         ApplicatUserId = d.ApplicatUserId,
                                         ApplicatTime = d.ApplicatDate,
                                         OperTime = d.DateTime,
                                         Num = o.Num,
                                         Status = d.Statue,
                                         ProjectName = d.ProjectName,
                                         OrderNo = d.ContractNo,
                                         type = d.Type
                                     };
                    //只显示正式出库，与入库历史相同
                    var temp = joinResult.Where(h => h.type != 1 && h.Status >= 4 && h.Status < 8 && h.Status != 5 && h.OperTime > startTime && h.OperTime < endTime && h.DeviceId == deviceId);
                    // This count is its own query over the whole filtered set, so totle counts
                    // matching lines on every page. Both time bounds are exclusive: a line whose
                    // OperTime equals startTime or endTime is left out, and a null OperTime fails
                    // both comparisons.
                    totle = temp.Count();
                    // Sorted newest first and paged in the database, with pageIndex starting at 1:
                    // pageIndex 3 with pageSize 20 skips 40 rows.
                    var linqResult = temp.OrderByDescending(h => h.OperTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();

                    // One staff query per row on the page, so a page costs at most pageSize extra
                    // queries.
                    foreach (var item in linqResult)
                    {
                        // An applicant id with no matching staff row gives an empty PersonName
                        // rather than an error.
                        StaffInfo person = db.StaffInfoes.FirstOrDefault(p => p.Id == item.ApplicatUserId);
                        // DeviceId is taken from the parameter, which every row matches because of
                        // the filter. ApplicatTime and Num are read with .Value, so a null in
                        // either one throws InvalidOperationException. OperTime cannot be null
                        // here, because the range filter has already removed null values.
                        list.Add(new DeviceHistory
                        {
                            DeviceId = deviceId,
                            AplicateTime = item.ApplicatTime.Value,
                            Num = item.Num.Value,
                            OperTime = item.OperTime.Value,
                            PersonName = person == null ? "" : person.Name,
                            StoragerNo = item.StorNo,
                            ProjectName = item.ProjectName,
                            OrderNo = item.OrderNo,
                        });
                    }
                }
                return list;
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
