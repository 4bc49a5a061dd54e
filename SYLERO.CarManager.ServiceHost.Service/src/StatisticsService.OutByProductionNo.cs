/*
 * Totals outbound device quantities per production number and device for a paged statistics list.
 * Outbound material rows are joined to their outbound bills, filtered by bill status and type, and
 * optionally narrowed to one production number. Each row is then matched to its device and device
 * type and merged into an in-memory list keyed by production number and device id. The group count
 * is written to the ref parameter before the requested page is returned.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        /// <summary>
        /// pageIndex is 1-based; totle receives the number of groups across all pages, not just the
        /// returned page.
        /// </summary>
        public IEnumerable<OutDeviceStatistic> GetOutDebicesStatisticByProductionNo(int pageIndex, int pageSize, string productionNo, ref int totle)
        {

            try
            {
                List<OutDeviceStatistic> statistics = new List<OutDeviceStatistic>();
                using (var ctx = new SYLEROCarManagerEntities())
                {
                    // The status test keeps only statuses 4, 6 and 7. Bills without a production
                    // number are dropped.
                    var data = (from material in ctx.OutMaterials
                                join d in ctx.DeviceOutStorages
                                 on material.OutStorageId equals d.Id
                                 select new { material = material, d.ProjectName, d.ProductionNo, d.Statue, d.Type }).Where(s => s.Statue >= 4 && s.Statue < 8 && s.Statue != 5 && s.Type != (int)DeviceStorageType.BorrowDeviceBills && !string.IsNullOrEmpty(s.ProductionNo));
                    // A null or empty productionNo leaves the query covering every production
                    // number.
                    if (!string.IsNullOrEmpty(productionNo))
                    {
                        data = data.Where(s => s.ProductionNo == productionNo);
                    }
                    foreach (var item in data)
                    {
                        // This is an inner join, so a device with no matching type gives null, and
                        // the fields below fall back to empty strings and DeviceId 0.
                        var device = (from d in ctx.DeviceInfoes
                                      join t in ctx.DeviceTypes
                                      on d.TypeId equals t.Id
                                      select new { d, t }).FirstOrDefault(d => d.d.Id == item.material.DeviceId);

                        if (!item.material.CustomerId.HasValue)
                        {
                            item.material.CustomerId = 0;
                        }
                        // Rows sharing a production number and device are merged, e.g. quantities
                        // 3 and 5 become one entry with Num 8.
                        var temp = statistics.FirstOrDefault(r => r.ProductionNo == item.ProductionNo && r.DeviceId == item.material.DeviceId);

                        if (temp == null)
                        {
                            // Num.Value throws InvalidOperationException when a material row has
                            // no quantity.
                            statistics.Add(new OutDeviceStatistic()
                            {
                                Num = item.material.Num.Value,
                                ProductionNo = item.ProductionNo,
                                ProjectName = item.ProjectName,

                                DeviceCode = device == null ? "" : device.d.No,
                                DeviceName = device == null ? "" : device.d.Name,
                                Model = device == null ? "" : device.d.Model,
                                DeviceType = device == null ? "" : device.t.TypeName,

                                DeviceId = device == null ? 0 : device.d.Id,

                                CustomerName = item.material == null ? "" : (item.material.CustomerName == null ? "" : item.material.CustomerName)
                            });
                        }
                        else
                        {
                            temp.Num += item.material.Num.Value;
                        }
                    }
                    // Counted before paging, so it reflects every group.
                    totle = statistics.Count();
                }
                // For example, pageIndex 3 and pageSize 10 skip 20 entries and return the next 10;
                // pageIndex 0 gives a negative skip, which Skip treats as zero.
                return statistics.OrderBy(r => r.CustomerId).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
            }
            catch
            {
                throw;
            }
        }
    }
}
