/*
 * Serves pages of device in-storage records. Each page lists records with status 1, 5, -2 or 9
 * first and fills any remaining room with records of other statuses, both groups ordered newest Id
 * first. The overload taking a StorageQueryParam builds an optional-criteria query and pages it in
 * the database. The other overload loads every match for one date field and applicant and pages in
 * memory. Both read the staff, user, device type, material and device tables whole and pass each
 * record with them to ConverToInStorageInfo. GetInStoragesOfTadys separately picks the highest
 * number among records created today.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Common.Extension;
using System.Collections;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {


        /// <summary>
        /// 获取分页信息
        /// </summary>
        /// <param name="param">查询参数</param>
        /// <param name="type">入库类型</param>
        /// <param name="totle">总数</param>
        /// <returns></returns>
        public IEnumerable<InStorageInfo> GetInStoragesByPage(StorageQueryParam param, int type, out int totle)
        {
            
            try
            {
                List<InStorageInfo> inStorages = new List<InStorageInfo>();
                totle = 0;
                // If Data is null or is not an InStorageInfo, the result is an empty list with
                // totle 0, before any database work.
                InStorageInfo model = param.Data as InStorageInfo;
                if (model == null)
                {
                    return new List<InStorageInfo>();
                }
                using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
                {
                    var DeviceInStorages = entity.DeviceInStorages.Where(s => s.Id > 0);
                    // A type of 0 also matches records whose Type is null; any other value must
                    // match Type exactly.
                    if (type == 0)
                    {
                        DeviceInStorages = DeviceInStorages.Where(s =>s.Type==0|| s.Type == null);
                    }
                    else
                    {
                        DeviceInStorages = DeviceInStorages.Where(s => s.Type == type);
                    }

                    //是否根据申请人
                    if (model.ApplicatUserId > 0)
                    {
                        DeviceInStorages = DeviceInStorages.Where(s => s.ApplicatUserId == model.ApplicatUserId);
                    }
                    //厂家
                    if (!string.IsNullOrEmpty(model.FactoryName))
                    {
                        DeviceInStorages = DeviceInStorages.Where(s => s.FactoryName == model.FactoryName);
                    }
                    //订单号
                    if (!string.IsNullOrEmpty(model.OrderNo))
                    {
                        DeviceInStorages = DeviceInStorages.Where(s => s.OrderNo == model.OrderNo);
                    }
                    //采购方式
                    if (!string.IsNullOrEmpty(model.PurchaseWay))
                    {
                        DeviceInStorages = DeviceInStorages.Where(s => s.PurchaseWay == model.PurchaseWay);
                    }
                    //单号
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        DeviceInStorages = DeviceInStorages.Where(s => s.No == model.No);
                    }
                    //时间轴
                    if (param.StartDate != DateTime.MinValue && param.EndDate != DateTime.MinValue)
                    {
                        // The range is applied only when both dates are set, and both ends are
                        // inclusive. The query type chooses which date column is tested; a type
                        // outside these four leaves dates unfiltered.
                        switch (param.StorDateQuerType)
                        {
                            case StorDateQuerType.CreateData:
                                DeviceInStorages = DeviceInStorages.Where(s => param.StartDate <= s.CreatDate && s.CreatDate <= param.EndDate);
                                break;
                            case StorDateQuerType.ApplicatDate:
                                DeviceInStorages = DeviceInStorages.Where(s => param.StartDate <= s.ApplicatDate && s.ApplicatDate <= param.EndDate);
                                break;
                            case StorDateQuerType.CompleteDateTime:
                                DeviceInStorages = DeviceInStorages.Where(s => param.StartDate <= s.DateTime && s.DateTime <= param.EndDate);
                                break;
                            case StorDateQuerType.OrderDate:
                                DeviceInStorages = DeviceInStorages.Where(s => param.StartDate <= s.OrderDate && s.OrderDate <= param.EndDate);
                                break;
                            default:
                                break;
                        }
                    }
                    
                    //设备状态
                    if (model.Statue != -1)
                    {
                        // A status of -1 turns the filter off. -2 and -3 test the IsToTovoid flag
                        // instead of Statue, and any other value must equal Statue.
                        switch (model.Statue)
                        {
                            case -2:
                                DeviceInStorages = DeviceInStorages.Where(s => s.IsToTovoid == (int?)ToToVoid.ToToVoid);
                                break;
                            case -3:
                                DeviceInStorages = DeviceInStorages.Where(s => s.IsToTovoid == (int?)ToToVoid.Voided);
                                break;
                            default:
                                DeviceInStorages = DeviceInStorages.Where(s => s.Statue == model.Statue);
                                break;
                        }
                    }
                   
                    // totle counts every filtered record in both status groups, so the page count
                    // covers priority and remaining records together.
                    totle = DeviceInStorages.Count();
                    var data2 = DeviceInStorages.Where(s => s.Statue == 1 || s.Statue == 5 || s.Statue == -2 || s.Statue == 9);
                    // Priority records fill page positions first. Page n skips pageSize*(n-1) of
                    // them, so the page comes back short or empty once they run out. pageSize must
                    // be positive, because the modulo below throws DivideByZeroException for zero.
                    var inStorageMO = data2.OrderByDescending(s => s.Id).Skip(param.pageSize * (param.pageIndex - 1)).Take(param.pageSize).ToList();
                    // These lookup tables are read whole once and shared by every conversion on
                    // this page; ProductionInfoes is read again for each record.
                    var staffInfoes = entity.StaffInfoes.ToList();
                    var userIofs = entity.UserInfoes.ToList();
                    var deviceTypes = entity.DeviceTypes.ToList();
                    var materials = entity.PositionOfInMaterialInfoes.ToList();
                    var devices = entity.DeviceInfoes.ToList();
                    foreach (var item in inStorageMO)
                    {
                        inStorages.Add(ConverToInStorageInfo(item, staffInfoes, userIofs, deviceTypes, materials, devices, entity.ProductionInfoes.ToList()));
                    }
                    //本页剩余容量
                    var num = param.pageSize - inStorages.Count();

                    //取余
                    var yu = data2.Count() % param.pageSize;

                    // The offset into the remaining records is the number of them already shown on
                    // earlier pages.
                    var tempNum = Math.Max(0, param.pageSize * (param.pageIndex - 1) - (data2.Count() - yu));
                    //第一页没有数据执行
                    if (inStorages.Count <= 0)
                        tempNum -= yu;
                    // Remaining records fill the room left on the page. With pageSize 10 and 23
                    // priority records, yu is 3. Page 3 shows 3 priority records, so num is 7 and
                    // tempNum is 0. Page 4 shows none, so tempNum is max(0, 30-20) minus 3, which
                    // is 7: the records already used on page 3 are skipped and the next 10 are
                    // taken.
                    var others = DeviceInStorages.Where(s => !(s.Statue == 1 || s.Statue == 5 || s.Statue == -2 || s.Statue == 9)).OrderByDescending(s => s.Id).Skip(tempNum).Take(num).ToList();
                    foreach (var item in others)
                    {
                        inStorages.Add(ConverToInStorageInfo(item, staffInfoes, userIofs, deviceTypes, materials, devices, entity.ProductionInfoes.ToList()));
                    }

                    // The list holds at most pageSize items, priority records before the rest.
                    return inStorages;
                }
            }
            catch
            {
                throw;
            }
        }

        public string GetInStoragesOfTadys()
        {
            try
            {
                using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
                {
                    DateTime startTime = DateTime.Now.ToStartDateTime();
                    DateTime endTime = DateTime.Now.ToEndDateTime();
                    // Only records whose CreatDate falls between the bounds the two extension
                    // methods give for the current time are loaded. The edits below change only
                    // these loaded objects; nothing here saves them.
                    var DeviceInStorages = entity.DeviceInStorages.Where(u => u.CreatDate >= startTime && u.CreatDate <= endTime).ToList();
                    foreach(var u in DeviceInStorages)
                    {
                        // A null No throws NullReferenceException here. Every "DB" in a number is
                        // removed, so such numbers compete by what remains. When the number is
                        // chosen, a number shorter than two characters makes Substring(2) throw.
                        // For example, "RK0012" beats "AB0009" because their lengths tie and
                        // "0012" sorts after "0009". With no records created today, the method
                        // returns null.
                        if(u.No.Contains("DB"))
                        {
                            u.No = u.No.Replace("DB","");
                        }
                    }
                    // The highest sequence wins whatever the letters before the date: the longer
                    // number, then the larger digits.
                    return  DeviceInStorages.Select(i=>i.No).OrderBy(i=>i.Length).ThenBy(i=>i.Substring(2)).LastOrDefault();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取分页信息
        /// </summary>
        /// <param name="pageIndex">页码索引</param>
        /// <param name="pageSize">页数容量</param>
        /// <returns></returns>
        public IEnumerable<InStorageInfo> GetInStoragesByPage(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, StorDateQuerType type,int staffId, out int totle)
        {
            try
            {
                List<InStorageInfo> inStorages = new List<InStorageInfo>();
                using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
                {
                    // If the date type matches none of the cases, this list stays empty and totle
                    // stays 0, so an empty page is returned.
                    List<DeviceInStorage> inStorageMO1s = new List<DeviceInStorage>();
                    totle = 0;
                    switch (type)
                    {
                        case StorDateQuerType.CreateData:
                           // Each case filters one date column with both ends inclusive, excludes
                           // Type 1 and keeps only the given applicant.
                           var qury = entity.DeviceInStorages.Where(s => s.CreatDate >= startTime && s.CreatDate <= endTime && s.ApplicatUserId == staffId && s.Type != 1);
                            // A staffId of 0 replaces the query with one that has no applicant
                            // filter, so records from every applicant are returned.
                            if(staffId==0)
                            {
                                qury = entity.DeviceInStorages.Where(s => s.CreatDate >= startTime && s.CreatDate <= endTime && s.Type != 1);
                            }
                            // totle is taken before the status split, so it counts both groups.
                            totle = qury.Count();
                            // Every match is loaded here, so the status split, paging and counts
                            // below run in memory.
                            inStorageMO1s = qury.OrderByDescending(s => s.Id).ToList();
                            break;
                        case StorDateQuerType.ApplicatDate:
                              var qury1 = entity.DeviceInStorages.Where(s => s.ApplicatDate >= startTime && s.ApplicatDate <= endTime && s.ApplicatUserId == staffId && s.Type != 1);
                            if(staffId==0)
                            {
                                qury1 = entity.DeviceInStorages.Where(s => s.ApplicatDate >= startTime && s.ApplicatDate <= endTime && s.Type != 1);
                            }
                            totle = qury1.Count();
                            inStorageMO1s = qury1.OrderByDescending(s => s.Id).ToList();
                            break;
                        case StorDateQuerType.CompleteDateTime:
                            var qury2 = entity.DeviceInStorages.Where(s => s.DateTime >= startTime && s.DateTime <= endTime && s.ApplicatUserId == staffId && s.Type != 1);
                            if(staffId==0)
                            {
                                qury2 = entity.DeviceInStorages.Where(s => s.DateTime >= startTime && s.DateTime <= endTime && s.Type != 1);
                            }
                            totle = qury2.Count();
                            inStorageMO1s = qury2.OrderByDescending(s => s.Id).ToList();
                            break;
                        case StorDateQuerType.OrderDate:
                            var qury3 = entity.DeviceInStorages.Where(s => s.OrderDate >= startTime && s.OrderDate <= endTime && s.ApplicatUserId == staffId && s.Type != 1);
                            if(staffId==0)
                            {
                                qury3 = entity.DeviceInStorages.Where(s => s.OrderDate >= startTime && s.OrderDate <= endTime && s.Type != 1);
                            }
                            totle = qury3.Count();
                            inStorageMO1s = qury3.OrderByDescending(s => s.Id).ToList();
                            break;
                    }
                    var data2 = inStorageMO1s.Where(s => s.Statue == 1 || s.Statue == 5 || s.Statue == -2 || s.Statue == 9);

                    // The paging is the same as in the query overload: page n skips pageSize*(n-1)
                    // priority records and may come back short. A pageSize of 0 throws at the
                    // modulo below.
                    var inStorageMO = data2.OrderByDescending(s => s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    var staffInfoes = entity.StaffInfoes.ToList();
                    var userIofs = entity.UserInfoes.ToList();
                    var deviceTypes = entity.DeviceTypes.ToList();
                    var materials = entity.PositionOfInMaterialInfoes.ToList();
                    var devices = entity.DeviceInfoes.ToList();
                    foreach (var item in inStorageMO)
                    {
                        inStorages.Add(ConverToInStorageInfo(item, staffInfoes, userIofs, deviceTypes, materials, devices, entity.ProductionInfoes.ToList()));
                    }
                    //本页剩余容量
                    var num = pageSize - inStorages.Count();

                    //取余
                    var yu = data2.Count() % pageSize;

                   // With 23 priority records and pageSize 10, page 3 gives tempNum 0 and num 7.
                   // Page 4 gets max(0, 30-20) minus yu 3, so 7, which skips the remaining records
                   // already shown on page 3.
                   var tempNum = Math.Max(0, pageSize * (pageIndex - 1) - (data2.Count() - yu));
                    //第一页没有数据执行
                    if (inStorages.Count <= 0)
                        tempNum -= yu;

                    // The non-priority records are sorted by Id again on their own, so they come
                    // after every priority record, on this page and across pages.
                    var others = inStorageMO1s.Where(s => !(s.Statue == 1 || s.Statue == 5||s.Statue==-2 || s.Statue == 9)).OrderByDescending(s => s.Id).Skip(tempNum).Take(num).ToList();
                    foreach (var item in others)
                    {
                        // ProductionInfoes is queried again for each record added here, as in the
                        // priority loop.
                        inStorages.Add(ConverToInStorageInfo(item, staffInfoes, userIofs, deviceTypes, materials, devices, entity.ProductionInfoes.ToList()));
                    }

                    return inStorages;
                }


            }
            catch
            {
                throw;
            }
        }

    }
}
