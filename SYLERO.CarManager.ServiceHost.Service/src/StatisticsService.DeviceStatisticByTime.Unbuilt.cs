/*
 * Builds one page of a per-device report listing current stock and the inbound and outbound
 * quantities recorded within a time window, with an optional keyword filter. Devices are joined to
 * their types, sorted by type name descending and then by id, and cut to one page. For each device
 * on the page, separate queries sum its qualifying inbound and outbound lines and read its stock
 * row. The rows come back as a list, and the total count is returned through the out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        /// <summary>
        /// pageIndex is 1-based, so the skip is pageSize*(pageIndex-1): page 3 with a size of 20
        /// skips 40 rows.
        /// </summary>
        public IEnumerable<DeviceStatistic> GetDeviceStatisticByTime(int pageIndex,int pageSize,DateTime startTime,DateTime endTime,string keyword,out int totle)
        {
            try
            {
                List<DeviceStatistic> list = new List<DeviceStatistic>();
                using (var cm = new SYLEROCarManagerEntities())
                {
                    // With no keyword, the total is the count of every device row; the keyword
                    // branch below replaces both this count and the page query.
                    totle = cm.DeviceInfoes.Count();
                    var devs = (from d in cm.DeviceInfoes
                               join t in cm.DeviceTypes on d.TypeId equals t.Id
                               select new { d, TyName = t.TypeName }).OrderByDescending(d => d.TyName).ThenBy(d => d.d.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    // A match is a substring in the name, model, number or type name; the count
                    // and the page query use the same filter so they agree.
                    if (!string.IsNullOrEmpty(keyword))
                    {
                         totle = (from d in cm.DeviceInfoes
                                       join t in cm.DeviceTypes on d.TypeId equals t.Id
                                       select new { d, TyName = t.TypeName }).Where(d=>d.d.Name.Contains(keyword)||d.d.Model.Contains(keyword)||d.d.No.Contains(keyword)||d.TyName.Contains(keyword)).Count();
                         devs = (from d in cm.DeviceInfoes
                                       join t in cm.DeviceTypes on d.TypeId equals t.Id
                                       select new { d, TyName = t.TypeName }).Where(d=>d.d.Name.Contains(keyword)||d.d.Model.Contains(keyword)||d.d.No.Contains(keyword)||d.TyName.Contains(keyword)).OrderByDescending(d => d.TyName).ThenBy(d => d.d.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);                     
                    }
                    // The page query runs here, and each pass issues more queries against the same
                    // context, so this loop must stay inside the using block.
                    foreach (var dev in devs)
                    {
                        // An inbound line counts only when its document type is not 1, its status
                        // is 4, 6 or 7, and its operation time falls strictly between startTime
                        // and endTime, so the two end points are excluded.
                        var instorage = from d in cm.DeviceInStorages
                                         join i in cm.InMaterialInfoes
                                         on d.Id equals i.InStorageId
                                         select new { i.DeviceId, StorNo = d.No, ApplicationId = d.ApplicatUserId, ApplicatTime = d.ApplicatDate, OperTime = d.DateTime, i.Num, i.QualifiedNum, Status = d.Statue, type = d.Type, i.InStorageId } into h
                                         where h.type != 1
                                         && h.Status >= 4 && h.Status < 8 && h.Status != 5
                                         && h.DeviceId == dev.d.Id
                                         && h.OperTime > startTime
                                         && h.OperTime < endTime
                                         && h.InStorageId != null
                                         select h;
                        // Outbound lines pass the same type, status and time-window tests as the
                        // inbound ones.
                        var out2storage = from d in cm.DeviceOutStorages
                                          join o in cm.OutMaterials
                                          on d.Id equals o.OutStorageId
                                          select new { o.DeviceId, StorNo = d.No, ApplicationId = d.ApplicatUserId, ApplicatTime = d.ApplicatDate, OperTime = d.DateTime, Num = o.Num, Status = d.Statue, type = d.Type, OutStorageId = o.OutStorageId } into h
                                          where h.type != 1
                                          && h.Status >= 4 && h.Status < 8
                                          && h.Status != 5 && h.DeviceId == dev.d.Id
                                          && h.OperTime > startTime && h.OperTime < endTime
                                          && h.OutStorageId != null
                                          select h;
                        var stock = cm.DeviceStocks.FirstOrDefault(s => s.DeviceId == dev.d.Id);
                        // A device with no stock row reports 0; an existing row must have a
                        // non-null Num.
                        int snum = stock == null ? 0 : stock.Num.Value;
                        int innum = 0;
                        foreach (var instor in instorage)
                        {
                            // The qualified quantity is used when present, otherwise the raw
                            // quantity: Num 10 with QualifiedNum 8 adds 8.
                            innum = innum + (instor.QualifiedNum == null ?instor.Num.Value:instor.QualifiedNum.Value );
                        }
                        int outnum = 0;
                        foreach (var outstor in out2storage )
                        {
                            outnum = outnum + outstor.Num.Value;
                        }
                        // The type name is read from the Session cache rather than from the joined
                        // TyName; if no entry matches, an empty string is used.
                        var type = Session.Instance.AllDeviceTypes.FirstOrDefault(t => t.Id == dev.d.TypeId);
                        list.Add(new DeviceStatistic() { DeviceId = dev.d.Id, Model = dev.d.Model, DeviceName = dev.d.Name, DeviceNo = dev.d.No, DeviceType = type == null ? "" : type.TypeName, StorNum = snum, InNum = innum, OutNum = outnum });

                    }

                }
                return list;
                

            }
            catch
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }



    }
}
