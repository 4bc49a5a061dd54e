/*
 * Builds a paged, newest-first log of stock movements for one materiel number. Matching inbound
 * and outbound order lines are loaded into memory, mapped to one log type, merged, counted and
 * then sliced to the requested page. An entry counts as inbound when InStorageId is set and as
 * outbound when OutStorageId is set; only one of the two is filled per entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 设备入库服务
    /// </summary>
    public class StockManagementService : IStockManagementService
    {
        /// <summary>
        /// 根据材料编号分页查询该物资进出库日志，计入库存的状态同CheckedStock（4、6、7、-2、-3），按完成时间倒序
        /// </summary>
        public IEnumerable<StockMaterielOpLogInfo> GetStockMaterielOpLogByPage(string materielNo, int pageIndex, int pageSize, out int totalCount, int loginId)
        {
            // The catch only rethrows, so any database or query exception reaches the caller
            // unchanged.
            try
            {
                // Both queries and the final page are materialized with ToList inside the using
                // block, so the returned list does not depend on the context after disposal.
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The inner join drops inbound lines whose nullable InStorageId is null or
                    // points to no order, and the status filter keeps only the five listed order
                    // states.
                    var ins = (from s in db.DeviceInStorages
                               join m in db.InMaterialInfoes on (int?)s.Id equals m.InStorageId
                               where m.DeviceNo == materielNo && (s.Statue == 4 || s.Statue == 6 || s.Statue == 7 || s.Statue == -2 || s.Statue == -3)
                               select new { s, m }).ToList();
                    // Mirrors the inbound query for outbound orders, joined on OutStorageId with
                    // the same status set.
                    var outs = (from s in db.DeviceOutStorages
                                join m in db.OutMaterials on (int?)s.Id equals m.OutStorageId
                                where m.DeviceNo == materielNo && (s.Statue == 4 || s.Statue == 6 || s.Statue == 7 || s.Statue == -2 || s.Statue == -3)
                                select new { s, m }).ToList();

                    // Inbound quantity prefers QualifiedNum, then Num, then 0; outbound uses Num
                    // or 0. A missing order DateTime becomes DateTime.MinValue, so undated entries
                    // sort last in the descending order.
                    var logs = ins.Select(i => new StockMaterielOpLogInfo
                    {
                        InStorageId = i.s.Id,
                        No = i.s.No,
                        DeviceNo = i.m.DeviceNo,
                        DeviceName = i.m.DeviceName,
                        ModelName = i.m.ModelName,
                        // 合格数量优先，同CheckedStock
                        Num = i.m.QualifiedNum ?? i.m.Num ?? 0,
                        DateTime = i.s.DateTime ?? DateTime.MinValue
                    }).Concat(outs.Select(o => new StockMaterielOpLogInfo
                    {
                        OutStorageId = o.s.Id,
                        No = o.s.No,
                        DeviceNo = o.m.DeviceNo,
                        DeviceName = o.m.DeviceName,
                        ModelName = o.m.ModelName,
                        Num = o.m.Num ?? 0,
                        DateTime = o.s.DateTime ?? DateTime.MinValue
                    })).ToList();

                    // The count is taken over the whole merged list before paging, so the caller
                    // can work out the number of pages.
                    totalCount = logs.Count;
                    // Paging runs in memory with a 1-based pageIndex: pageIndex 3 with pageSize 20
                    // skips 40 and returns entries 41–60. The LINQ to Objects sort is stable and
                    // inbound entries were concatenated first, so for equal times inbound entries
                    // come before outbound ones.
                    return logs.OrderByDescending(l => l.DateTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
