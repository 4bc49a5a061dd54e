/*
 * Builds one page of a device report: each device's current stock and the quantities moved into
 * and out of storage within a time window. Devices are joined to their type names, optionally
 * filtered by keyword, counted into the out parameter, then sorted and paged. For each device on
 * the page, three more queries on the same context read its stock row and sum its matching inbound
 * and outbound material lines.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IService.IStatisticsService
    {
        /// <summary>
        /// totle receives the number of keyword-matching devices before paging, so the caller can
        /// work out the page count.
        /// </summary>
        public IEnumerable<Model.DeviceStatistic> GetDeviceStatisticByTime(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, string keyword, out int totle)
        {
            try
            {
                List<Model.DeviceStatistic> result = new List<Model.DeviceStatistic>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    var deviceList = from d in context.DeviceInfoes
                                     join t in context.DeviceTypes on d.TypeId equals t.Id
                                     select new { d, TyName = t.TypeName };
                    // A null or empty keyword skips filtering. Otherwise a device matches on a
                    // substring of its name, model, number or type name.
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        deviceList = deviceList.Where(d => d.d.Name.Contains(keyword) || d.d.Model.Contains(keyword) || d.d.No.Contains(keyword) || d.TyName.Contains(keyword));
                    }
                    // Counting here, after the filter but before Skip/Take, gives the full total
                    // rather than the size of one page.
                    totle = deviceList.Count();
                    // Ordering by type name descending, then by device id, fixes which devices land on each page;
                    // without an order Skip/Take would not give stable pages. pageIndex is
                    // 1-based: page 1 skips 0 rows, page 3 of size 20 skips 40.
                    foreach (var dev in deviceList.OrderByDescending(d => d.TyName).ThenBy(d => d.d.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize))
                    {
                        // The join yields one row per inbound material line, carrying the storage
                        // header's type, status and time alongside the line's quantities.
                        var ins = from d in context.DeviceInStorages
                                  join i in context.InMaterialInfoes on d.Id equals i.InStorageId
                                  select new
                                  {
                                      type = d.Type,
                                      QualifiedNum = i.QualifiedNum,
                                      Num = i.Num,
                                      InStorageId = i.InStorageId,
                                      Status = d.Statue,
                                      DeviceId = i.DeviceId,
                                      StorNo = d.No,
                                      OperTime = d.DateTime,
                                      ApplicatTime = d.ApplicatDate,
                                      ApplicationId = d.ApplicatUserId
                                  };
                        // Rows must have a header type other than 1 and a status of 4, 6 or 7.
                        // Both time bounds are exclusive, so a record stamped exactly at startTime
                        // or endTime is not counted.
                        ins = ins.Where(h => (h.type != 1) && (h.Status >= 4) && (h.Status < 8) && (h.Status != 5) && h.DeviceId == dev.d.Id && h.OperTime > startTime && h.OperTime < endTime && h.InStorageId != null);

                        var stock_in = context.DeviceStocks.FirstOrDefault(s => s.DeviceId == dev.d.Id);
                        // A device with no stock row reports a stock of 0.
                        int stock = stock_in == null ? 0 : stock_in.Num.Value;
                        int inNum=0;
                        // Enumerating runs the query, and the sum is added up in memory.
                        foreach (var stor in ins)
                        {
                            // The qualified quantity takes precedence. A line with QualifiedNum 8
                            // and Num 10 adds 8, and one with QualifiedNum null and Num 10 adds
                            // 10.
                            inNum+= (int)(stor.QualifiedNum ?? stor.Num);
                        }

               
                        var outs = from d in context.DeviceOutStorages
                                   join o in context.OutMaterials on d.Id equals o.OutStorageId
                                   select new
                                   {
                                       type = d.Type,
                                       Num = o.Num,
                                       OutStorageId = o.OutStorageId,
                                       Status = d.Statue,
                                       DeviceId = o.DeviceId,
                                       StorNo = d.No,
                                       OperTime = d.DateTime,
                                       ApplicatTime = d.ApplicatDate,
                                       ApplicationId = d.ApplicatUserId
                                   };
                        // Outbound rows use the same type, status and time-window rules as inbound
                        // rows.
                        outs = outs.Where(h => (h.type != 1) && (h.Status >= 4) && (h.Status < 8) && (h.Status != 5) && h.DeviceId == dev.d.Id && h.OperTime > startTime && h.OperTime < endTime && h.OutStorageId != null);
                        int outNum = 0;
                        foreach (var stor in outs)
                        {
                            // Outbound lines have no qualified quantity, so Num is summed
                            // directly.
                            outNum += (int)(stor.Num);
                        }
                        // The type name is taken from the session's cached type list rather than
                        // the joined TyName; a type missing from that list gives an empty string.
                        DeviceType deviceType = SYLERO.CarManager.ServiceHost.Common.Session.Instance.AllDeviceTypes.FirstOrDefault(m => m.Id == dev.d.TypeId);
                        result.Add(new Model.DeviceStatistic {
                            DeviceId = dev.d.Id,
                            Model = dev.d.Model,
                            DeviceName = dev.d.Name,
                            DeviceNo = dev.d.No,
                            DeviceType = deviceType == null ? "" : deviceType.TypeName,
                            StorNum = stock,
                            InNum = inNum,
                            OutNum = outNum
                        });

                    }



                }

                return result;
            }
            catch
            {
                // A bare throw rethrows with the original stack trace, and the context has already
                // been disposed by the using block.
                throw;
            }

        }
    }
}
