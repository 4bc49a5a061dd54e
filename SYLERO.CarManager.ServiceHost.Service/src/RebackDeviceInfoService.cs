/*
 * Stores and reads RebackDevice rows, which are grouped by Type and F_KId, and builds repair
 * statistics from them. Two private converters translate between the RebackDeviceInfo model and
 * the RebackDevice entity: the int column IsBackToPurchase becomes a bool, and null numbers become
 * 0. Add and modify write a caller's list, the paged reader turns rows back into models with
 * factory and manufacturer names, and the statistics method joins rows with vehicle configs and
 * repair systems and merges them into per-vehicle, per-device, per-system totals. Each public
 * method opens and disposes its own SYLEROCarManagerEntities context, and no state is kept between
 * calls.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// Holds no fields, so calls do not share tracked entities and each one sees only what earlier
    /// calls have already saved.
    /// </summary>
    public class RebackDeviceInfoService : IRebackDeviceInfoService
    {
        /// <summary>
        /// 转换
        /// </summary>
        private RebackDevice ConverToRebackDevice(RebackDeviceInfo model)
        {
            // Copies every model field except Id, so the new entity carries no key from the
            // caller; IsBackToPurchase true becomes 1 and false becomes 0, the reverse of the
            // mapping in ConverToRebackDeviceInfo.
            return new RebackDevice
            {
                Describe=model.Describe,
                DeviceId=model.DeviceId,
                DeviceModel=model.DeviceModel,
                DeviceName=model.DeviceName,
                DeviceNo=model.DeviceNo,
                FactoryInfoId=model.FactoryInfoId,
                F_KId=model.F_KId,
                PlatformConfigId=model.PlatformConfigId,
                ManufacturerId=model.ManufacturerId,
                Type=model.Type,
                Unit=model.Unit,
                Num=model.Num,
                IsBackToPurchase=model.IsBackToPurchase?1:0,
                XulieNo=model.XulieNo
            };
        }
        /// <summary>
        /// Treats only IsBackToPurchase == 1 as true, so any other stored value, including null,
        /// reads as false. Both the factory name and the manufacturer name are looked up in the
        /// same factorys list, by FactoryInfoId and ManufacturerId respectively.
        /// </summary>
        private RebackDeviceInfo ConverToRebackDeviceInfo(RebackDevice model,List<FactoryInfo> factorys)
        {
            // An id with no match in the list gives an empty name rather than an error.
            var factoryInfo = factorys.FirstOrDefault(f => f.Id == model.FactoryInfoId);
          
           var manufacture = factorys.FirstOrDefault(f => f.Id == model.ManufacturerId);
            return new RebackDeviceInfo
            {
                Describe = model.Describe,
                DeviceId = model.DeviceId == null ? 0 : (int)model.DeviceId,
                DeviceModel = model.DeviceModel,
                DeviceName = model.DeviceName,
                DeviceNo = model.DeviceNo,
                FactoryInfoId = model.FactoryInfoId == null ? 0 : (int)model.FactoryInfoId,
                F_KId = model.F_KId == null ? 0 : (int)model.F_KId,
                ManufacturerId = model.ManufacturerId == null ? 0 : (int)model.ManufacturerId,
                Type = model.Type == null ? 0 : (int)model.Type,
                Unit = model.Unit,
                FactoryInfoName = factoryInfo == null ? "" : factoryInfo.FactoryName,
                ManufacturerName = manufacture == null ? "" : manufacture.FactoryName,
                Num = model.Num == null ? 0 : (int)model.Num,
                Id = model.Id,
                XulieNo=model.XulieNo,
                IsBackToPurchase = model.IsBackToPurchase == 1?true:false,
                PlatformConfigId=model.PlatformConfigId==null? 0 :(int)model.PlatformConfigId
            };
        }
        /// <summary>
        /// Inserts every model as a new row inside one TransactionScope, so the rows of one call
        /// are kept together or not at all; an empty list saves nothing and still returns true.
        /// </summary>
        public bool AddRebackDeviceInfo(List<RebackDeviceInfo> models)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    using (var scope = new TransactionScope())
                    {
                        foreach (var model in models)
                        {
                            context.RebackDevices.Add(ConverToRebackDevice(model));
                            // SaveChanges runs after each Add, so rows are written one at a time;
                            // a save that reports zero written entries returns false before
                            // scope.Complete, and disposing the uncompleted scope rolls back the
                            // rows already saved in this call.
                            if (context.SaveChanges() <= 0)
                            {
                                return false;
                            }
                        }
                        // Reached only after every save has written something; without Complete
                        // the scope would roll back all inserts when it is disposed.
                        scope.Complete();
                        return true;
                    }
                }
            }
            catch
            {
                // Rethrows the original exception with its stack unchanged; by then the using
                // blocks have disposed the scope, so no insert from this call is committed.
                throw;
            }
        }

        /// <summary>
        /// Treats the list as the complete new set of rows for one Type and F_KId group. Rows of
        /// that group that are missing from the list are deleted, listed Ids that exist are updated
        /// and the rest are inserted, and one SaveChanges at the end commits all of it.
        /// </summary>
        public bool ModifyRebackDeviceInfo(List<RebackDeviceInfo> models)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    // An empty list returns false at once, so this method cannot be used to clear
                    // a group.
                    if (models.Count <= 0) return false;
                    List<RebackDevice> removeModels = new List<RebackDevice>();
                    if (context.RebackDevices.Count() > 0)
                    {
                        var allDevice = context.RebackDevices.Where(r => r.Id > 0);
                        // The group comes from the first model only; models with another Type or
                        // F_KId are still added or updated, but rows of their group are not
                        // pruned.
                        var type = models[0].Type;
                        var fkId = models[0].F_KId;
                        // Example: with Type 1 and F_KId 7, stored rows 5 and 6, and models with
                        // Ids 5 and 0, row 6 is queued for removal, row 5 is updated and the model
                        // with Id 0 is inserted, provided no stored row has Id 0.
                        foreach (var dbdev in allDevice.Where(r => r.Type == type && r.F_KId == fkId))
                        {
                            if (models.FirstOrDefault(r => r.Id == dbdev.Id) == null)
                            {
                                removeModels.Add(dbdev);
                            }
                        }
                    }
                    context.RebackDevices.RemoveRange(removeModels);
                    foreach (var model in models)
                    {
                        // Queued removals are not saved yet but can never match here, because they
                        // are exactly the rows whose Ids are absent from models.
                        var dev = context.RebackDevices.FirstOrDefault(r => r.Id == model.Id);
                        if (dev == null)
                        {
                            context.RebackDevices.Add(ConverToRebackDevice(model));
                        }
                        else
                        {
                            // Mirrors ConverToRebackDevice on the tracked entity and leaves Id
                            // untouched, so a change to the field mapping must be made in both
                            // places.
                            dev.Describe = model.Describe;
                            dev.DeviceId = model.DeviceId;
                            dev.DeviceModel = model.DeviceModel;
                            dev.DeviceName = model.DeviceName;
                            dev.DeviceNo = model.DeviceNo;
                            dev.FactoryInfoId = model.FactoryInfoId;
                            dev.F_KId = model.F_KId;
                            dev.ManufacturerId = model.ManufacturerId;
                            dev.Num = model.Num;
                            dev.Type = model.Type;
                            dev.Unit = model.Unit;
                            dev.XulieNo = model.XulieNo;
                            dev.PlatformConfigId = model.PlatformConfigId;
                            dev.IsBackToPurchase = (model.IsBackToPurchase==true)? 1:0;
                        }
                    }
                    // SaveChanges returns the number of written entries, which cannot be negative,
                    // so the result is true whenever the save does not throw, even when nothing
                    // changed.
                    return context.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns one page of a group's rows, newest Id first. pageIndex is 1-based: pageIndex 3
        /// with pageSize 10 skips 20 rows and returns rows 21 to 30.
        /// </summary>
        public IEnumerable<RebackDeviceInfo> GetRebackDeviceInfosByPage(int pageIndex, int pageSize,int type,int fkId,out int total)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    var lisInfos = new List<RebackDeviceInfo>();
                    total = 0;
                    var query = context.RebackDevices.Where(r => r.Type == type && r.F_KId == fkId);
                    if (query == null)
                        return null;
                    // Counted before Skip and Take, so total is the size of the whole group, which
                    // a caller needs to work out the number of pages.
                    total = query.Count();
                    query = query.OrderByDescending(f=>f.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                  // All factories are loaded into memory once, so the two name lookups per row do
                  // not each query the database.
                  var   factoryInfos = context.FactoryInfoes.ToList();
                    // The query runs here, inside the using block, because the context is disposed
                    // as soon as the method returns.
                    foreach (var row in query)
                    {
                        lisInfos.Add(ConverToRebackDeviceInfo(row, factoryInfos));
                    }
                    return lisInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 得到故障统计数据
        /// </summary>
        public IEnumerable<RepairStaticInfo> GetRepairStaticInfos(int pageIndex, int pageSize, int statickey, DateTime startTime, DateTime endtime, out int total)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    var repairInfos = new List<RepairStaticInfo>();
                    // Inner joins keep only rows whose PlatformConfigId matches a vehicle config
                    // and whose config's RepairsystemId matches a repair system; other rows count
                    // in no statistic.
                    var query = context.RebackDevices.Join(context.PlatformCarInfoConfigs, rd => rd.PlatformConfigId, platcar => platcar.Id, (rd, platcar) => new { rd = rd, platcar = platcar }).Join(context.PlatformProductionSystemInfoes, rp => rp.platcar.RepairsystemId, ps => ps.Id, (rp, ps) => new { rp = rp, ps = ps });
                    // statickey selects the outer grouping: 0 by customer, 1 by vehicle config, 2
                    // by device. Any other value matches no case and returns an empty list with
                    // total 0. Every case merges on vehicle config, device and repair system and
                    // sums Num, and the grouping only sets the order in which entries are first
                    // added.
                    switch (statickey)
                    {
                        case 0:
                            // Distinct customer ids are fetched first, then each customer's joined
                            // rows are read with a separate query.
                            var customerIds = query.Select(q => q.rp.platcar.CustomerInfoId).Distinct();
                            foreach (var customerId in customerIds)
                            {
                                // Customer names come from the list on Session.Instance, not from
                                // the database; an id with no match gives an empty CustomerName.
                                var customerInfo = Session.Instance.AllCustomerInfos.FirstOrDefault(c => c.Id == customerId);
                                var backQurey = query.Where(q => q.rp.platcar.CustomerInfoId == customerId);
                                foreach(var q in backQurey)
                                {
                                    // Example: two joined rows for vehicle config 3, device 8 and
                                    // repair system 2, with Num 4 and 5, give one entry with Num
                                    // 9; a row that differs in any of the three ids starts a new
                                    // entry.
                                    var repair = repairInfos.FirstOrDefault(r => r.PlatformConfigId == q.rp.platcar.Id&&r.DeviceId==q.rp.rd.DeviceId&&r.PlatformSystemInfoId==q.ps.Id);
                                    if(repair==null)
                                    {
                                        // The device's model and name are read from DeviceInfoes
                                        // only when an entry is first created; a missing device
                                        // leaves both empty.
                                        var device = context.DeviceInfoes.FirstOrDefault(d => d.Id == q.rp.rd.DeviceId);
                                        repairInfos.Add(new RepairStaticInfo
                                        {
                                            CarNo=q.rp.platcar.CarNo,
                                            CustomerId=customerId == null ? 0 : customerId.Value,
                                            CustomerName=customerInfo==null?"":customerInfo.Name,
                                            DeviceId=(int)q.rp.rd.DeviceId,
                                            DeviceModel=device==null?"": device.Model,
                                            DeviceName=device==null?"":device.Name,
                                            PlatformConfigId=q.rp.platcar.Id,
                                            PlatformSystemInfoId=q.ps.Id,
                                            PlatformSystemTypeName=q.ps.Name,
                                            Num=(int)q.rp.rd.Num
                                        });
                                    }
                                    else
                                    {
                                        // Later rows with the same key only add their Num, so
                                        // CarNo, names and the other fields keep the values of the
                                        // first row.
                                        repair.Num+=(int)q.rp.rd.Num;
                                    }
                                }
                            }
                            break;
                        case 1:
                            // Groups by vehicle config id; unlike case 0, the customer is looked
                            // up once per new entry instead of once per group.
                            var platCarIds = query.Select(q => q.rp.platcar.Id).Distinct();
                            foreach (var platcarId in platCarIds)
                            {
                                var platcarQurey = query.Where(q => q.rp.platcar.Id == platcarId);
                                foreach (var q in platcarQurey)
                                {
                                    var repair = repairInfos.FirstOrDefault(r => r.DeviceId == q.rp.rd.DeviceId&&r.PlatformSystemInfoId==q.ps.Id&&r.PlatformConfigId==q.rp.platcar.Id);
                                    if (repair == null)
                                    {
                                        var device = context.DeviceInfoes.FirstOrDefault(d => d.Id == q.rp.rd.DeviceId);
                                        var customerInfo = Session.Instance.AllCustomerInfos.FirstOrDefault(c => c.Id == q.rp.platcar.CustomerInfoId);
                                        repairInfos.Add(new RepairStaticInfo
                                        {
                                            CarNo = q.rp.platcar.CarNo,
                                            CustomerId = (int)q.rp.platcar.CustomerInfoId,
                                            CustomerName = customerInfo == null ? "" : customerInfo.Name,
                                            DeviceId = (int)q.rp.rd.DeviceId,
                                            DeviceModel = device == null ? "" : device.Model,
                                            DeviceName = device == null ? "" : device.Name,
                                            PlatformConfigId = q.rp.platcar.Id,
                                            PlatformSystemInfoId = q.ps.Id,
                                            PlatformSystemTypeName = q.ps.Name,
                                            Num = (int)q.rp.rd.Num
                                        });
                                    }
                                    else
                                    {
                                        repair.Num += (int)q.rp.rd.Num;
                                    }
                                }
                            }
                            break;
                        case 2:
                            // Groups by device id, so entries for one device are added together
                            // before the next device's.
                            var deviceIds= query.Select(q => q.rp.rd.DeviceId).Distinct();
                            foreach (var deviceId in deviceIds)
                            {
                                var deviceQurey = query.Where(q => q.rp.rd.DeviceId == deviceId);
                                foreach (var q in deviceQurey)
                                {
                                    // Same merge key as the other groupings: vehicle, device and
                                    // repair system.
                                    var repair = repairInfos.FirstOrDefault(r => r.PlatformConfigId == q.rp.platcar.Id && r.DeviceId == q.rp.rd.DeviceId && r.PlatformSystemInfoId == q.ps.Id);
                                    if (repair == null)
                                    {
                                        var device = context.DeviceInfoes.FirstOrDefault(d => d.Id == q.rp.rd.DeviceId);
                                        var customerInfo = Session.Instance.AllCustomerInfos.FirstOrDefault(c => c.Id == q.rp.platcar.CustomerInfoId);
                                        repairInfos.Add(new RepairStaticInfo
                                        {
                                            CarNo = q.rp.platcar.CarNo,
                                            CustomerId = (int)q.rp.platcar.CustomerInfoId,
                                            CustomerName = customerInfo == null ? "" : customerInfo.Name,
                                            DeviceId = (int)q.rp.rd.DeviceId,
                                            DeviceModel = device == null ? "" : device.Model,
                                            DeviceName = device == null ? "" : device.Name,
                                            PlatformConfigId = q.rp.platcar.Id,
                                            PlatformSystemInfoId = q.ps.Id,
                                            PlatformSystemTypeName = q.ps.Name,
                                            Num = (int)q.rp.rd.Num
                                        });
                                    }
                                    else
                                    {
                                        repair.Num += (int)q.rp.rd.Num;
                                    }
                                }
                            }
                            break;
                    }
                    // total is the number of merged entries in the list, which is returned whole.
                    total = repairInfos.Count();
                    return repairInfos;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
