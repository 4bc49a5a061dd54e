/*
 * Builds per-device outbound statistics by totalling outbound material quantities for one device
 * per contract number and project name, then returning one page of those totals. Matching rows are
 * loaded into memory first, then folded into a list of OutDeviceStatistic entries, each carrying
 * the device's descriptive fields. The grouped count is reported through the out parameter before
 * paging.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService:IStatisticsService
    {
        /// <summary>
        /// 根据设备Id分页查看出库记录统计（以资源分类）
        /// </summary>
        public IEnumerable<OutDeviceStatistic> GetOrderAndProjectOfDeviceStatistic(int pageIndex, int pageSize, int deviceId, out int totle)
        {
            List<OutDeviceStatistic> outList = new List<OutDeviceStatistic>();
            try
            {
                using (var ctx = new SYLEROCarManagerEntities())
                {
                    // Keeps only storage records whose Statue is 4, 6 or 7 and whose Type is not
                    // 1; ToList runs the query so the loop below works in memory.
                    var query = ctx.OutMaterials.Join(ctx.DeviceOutStorages, o => o.OutStorageId, d => d.Id, (o, d) => new
                    {
                        o,
                        d.ContractNo,
                        d.ProjectName,
                        d.Statue,
                        d.Type
                    }).Where(r => r.o.DeviceId == deviceId && r.Statue >= 4 && r.Statue < 8 && r.Statue != 5 && r.Type != 1).ToList();
                    foreach (var item in query)
                    {
                        // The lookup depends only on deviceId; when no device or type matches, the
                        // entry gets empty strings and DeviceId 0.
                        var device = ctx.DeviceInfoes.Join(ctx.DeviceTypes, d => d.TypeId, t => t.Id, (d, t) => new
                        {
                            d,
                            t

                        }).FirstOrDefault(d => d.d.Id == deviceId);
                        // Contract number plus project name is the grouping key: rows with Num 3
                        // and 5 under the same pair give one entry with Num 8.
                        var os = outList.FirstOrDefault(o => o.OrderNo == item.ContractNo && o.ProjectName == item.ProjectName);
                        if (os != null)
                        {
                            // Num.Value throws if a matching row has a null Num.
                            os.Num += item.o.Num.Value;
                        }
                        else
                        {
                            outList.Add(new OutDeviceStatistic()
                            {
                                Num = item.o.Num.Value,
                                OrderNo = item.ContractNo,
                                ProjectName = item.ProjectName,
                                DeviceCode = device == null ? "" : device.d.No,
                                DeviceName = device == null ? "" : device.d.Name,
                                Model = device == null ? "" : device.d.Model,
                                DeviceType = device == null ? "" : device.t.TypeName,
                                DeviceId = device == null ? 0 : device.d.Id
                            });
                        }
                    }
                    // totle is the number of grouped entries, not of raw material rows.
                    totle = outList.Count();
                }
                // pageIndex is 1-based: pageIndex 2 with pageSize 10 skips 10 entries and takes
                // the next 10 from the in-memory list.
                return outList.OrderBy(r => r.OrderNo).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
            }
            catch
            {
                throw;
            }
        }
    }
}
