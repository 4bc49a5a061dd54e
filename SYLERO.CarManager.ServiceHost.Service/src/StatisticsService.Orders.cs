/*
 * Lists contracts and builds two tallies of issued material: per project and device, and per
 * contract, customer and device. Each tally joins out-material lines to their out-storage bills
 * and keeps only formal issues, then loads the matching lines into memory. It folds the lines into
 * an in-memory list, adding up quantities per group, and runs one device-and-type lookup against
 * the database for each line. Paging is applied only after the whole tally is built, and the out
 * parameter totle receives the number of groups, not of lines.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        /// <summary>
        /// 查询所有合同
        /// </summary>
        public IEnumerable<ContractInfo> GetAllOrders()
        {
            // The bare throw rethrows the exception unchanged, with its stack trace, so this
            // try/catch adds no handling.
            try
            {
                using (var ctx = new SYLEROCarManagerEntities())
                {
                    // ToList runs the query while the context is still open; the using block
                    // disposes the context before the caller enumerates anything.
                    return ctx.ContractInfoes.ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 按项目统计出库物料（项目、物料相同的数量合计）
        /// </summary>
        public IEnumerable<OutDeviceStatistic> GetOutDeviceStatisticByProject(int pageIndex, int pageSize, string keyword, out int totle)
        {
            try
            {
                // One row per project number and device, filled in memory, so the totals are only
                // complete once every line has been visited.
                List<OutDeviceStatistic> statistics = new List<OutDeviceStatistic>();
                // The context is used both for the main query and for each per-line device lookup,
                // so it must stay open until the loop ends.
                using (var ctx = new SYLEROCarManagerEntities())
                {
                    // 只统计正式出库：状态4、6、7，类型不为1，且有项目编号
                    var data = (from material in ctx.OutMaterials
                                join d in ctx.DeviceOutStorages
                                on material.OutStorageId equals d.Id
                                select new { material = material, d.ProjectName, d.ProjectNo, d.Statue, d.Type }).Where(s => s.Statue >= 4 && s.Statue < 8 && s.Statue != 5 && s.Type != (int)DeviceStorageType.BorrowDeviceBills && !string.IsNullOrEmpty(s.ProjectNo));
                    // 关键字匹配项目名称或项目编号
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        // The keyword test runs in the database and is a substring match on either
                        // the project name or the project number.
                        data = data.Where(s => s.ProjectName.Contains(keyword) || s.ProjectNo.Contains(keyword));
                    }
                    // All filtered lines are loaded first; the loop then issues one device query
                    // per line, so the cost grows with the number of lines, not the number of
                    // groups.
                    foreach (var item in data.ToList())
                    {
                        // This is an inner join, so a device whose TypeId matches no DeviceTypes
                        // row is not found and the lookup returns null.
                        var device = (from d in ctx.DeviceInfoes
                                      join t in ctx.DeviceTypes
                                      on d.TypeId equals t.Id
                                      select new { d, t }).FirstOrDefault(d => d.d.Id == item.material.DeviceId);

                        // Linear search of the groups built so far; a match needs the same
                        // ProjectNo and the same DeviceId taken from the line itself.
                        var temp = statistics.FirstOrDefault(r => r.ProjectNo == item.ProjectNo && r.DeviceId == item.material.DeviceId);
                        // The first line for a project and device opens a group. For example,
                        // lines of 3 and 5 for project P1 and device 12 end as one row with Num 8.
                        if (temp == null)
                        {
                            // When the lookup found nothing, the device fields fall back to empty
                            // strings and DeviceId to 0. Num.Value needs the line's quantity to be
                            // set; a null quantity throws InvalidOperationException.
                            statistics.Add(new OutDeviceStatistic()
                            {
                                Num = item.material.Num.Value,
                                ProjectNo = item.ProjectNo,
                                ProjectName = item.ProjectName,
                                DeviceCode = device == null ? "" : device.d.No,
                                DeviceName = device == null ? "" : device.d.Name,
                                Model = device == null ? "" : device.d.Model,
                                DeviceType = device == null ? "" : device.t.TypeName,
                                DeviceId = device == null ? 0 : device.d.Id
                            });
                        }
                        else
                        {
                            // A later line only adds its quantity; the project name and the device
                            // fields keep the values from the first line.
                            temp.Num += item.material.Num.Value;
                        }
                    }
                    // Counted before paging, so totle is the total number of groups across all
                    // pages.
                    totle = statistics.Count();
                }
                // Sorted by ProjectNo and paged in memory, with pageIndex starting at 1: pageIndex
                // 2 with pageSize 10 skips 10 and takes rows 11 to 20. OrderBy is stable, so
                // groups that share a ProjectNo keep the order they were added in. pageIndex 0
                // gives a negative skip, which Skip treats as zero.
                return statistics.OrderBy(r => r.ProjectNo).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 按合同编号统计出库物料（合同、客户、物料相同的数量合计）
        /// </summary>
        public IEnumerable<OutDeviceStatistic> GetOutDeviceStatisticByOrderNo(int pageIndex, int pageSize, string contractNo, int customerId, out int totle)
        {
            try
            {
                // One row per contract number, customer and device, built in memory in the same
                // way as the project tally.
                List<OutDeviceStatistic> statistics = new List<OutDeviceStatistic>();
                using (var ctx = new SYLEROCarManagerEntities())
                {
                    // 只统计正式出库：状态4、6、7，类型不为1，且有合同编号
                    var data = (from material in ctx.OutMaterials
                                join d in ctx.DeviceOutStorages
                                on material.OutStorageId equals d.Id
                                select new { material = material, d.ProjectName, d.ContractNo, d.Statue, d.Type }).Where(s => s.Statue >= 4 && s.Statue < 8 && s.Statue != 5 && s.Type != (int)DeviceStorageType.BorrowDeviceBills && !string.IsNullOrEmpty(s.ContractNo));
                    // This is an exact match on the contract number, unlike the substring keyword
                    // in the project tally; a null or empty contractNo keeps every contract.
                    if (!string.IsNullOrEmpty(contractNo))
                    {
                        data = data.Where(s => s.ContractNo == contractNo);
                    }
                    // 客户Id为0或负数时不按客户过滤
                    if (customerId > 0)
                    {
                        // Compares the material line's own CustomerId, so lines with no customer
                        // drop out whenever a positive customerId is given.
                        data = data.Where(s => s.material.CustomerId == customerId);
                    }
                    // Loads every filtered line, then runs one device lookup per line, as in the
                    // project tally.
                    foreach (var item in data.ToList())
                    {
                        var device = (from d in ctx.DeviceInfoes
                                      join t in ctx.DeviceTypes
                                      on d.TypeId equals t.Id
                                      select new { d, t }).FirstOrDefault(d => d.d.Id == item.material.DeviceId);

                        // A line with no customer is grouped under customer 0, so all such lines
                        // for one contract and device merge into a single row.
                        int itemCustomerId = item.material.CustomerId ?? 0;
                        // The group key is the contract number, the customer id and the line's
                        // DeviceId. For example, the same device issued under contract C1 to
                        // customers 3 and 4 gives two rows.
                        var temp = statistics.FirstOrDefault(r => r.OrderNo == item.ContractNo && r.CustomerId == itemCustomerId && r.DeviceId == item.material.DeviceId);
                        if (temp == null)
                        {
                            // ProjectName and CustomerName come from the group's first line, and a
                            // null name becomes an empty string. If a contract spans several
                            // projects, its row shows only the project of the first line.
                            statistics.Add(new OutDeviceStatistic()
                            {
                                Num = item.material.Num.Value,
                                OrderNo = item.ContractNo,
                                ProjectName = item.ProjectName,
                                DeviceCode = device == null ? "" : device.d.No,
                                DeviceName = device == null ? "" : device.d.Name,
                                Model = device == null ? "" : device.d.Model,
                                DeviceType = device == null ? "" : device.t.TypeName,
                                DeviceId = device == null ? 0 : device.d.Id,
                                CustomerId = itemCustomerId,
                                CustomerName = item.material.CustomerName == null ? "" : item.material.CustomerName
                            });
                        }
                        else
                        {
                            // Only the quantity adds up; every other field keeps its first-line
                            // value.
                            temp.Num += item.material.Num.Value;
                        }
                    }
                    // The number of groups before paging.
                    totle = statistics.Count();
                }
                // Sorted by OrderNo and paged in memory, using the same pageIndex-from-1 rule as
                // the project tally.
                return statistics.OrderBy(r => r.OrderNo).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
            }
            catch
            {
                throw;
            }
        }
    }
}
