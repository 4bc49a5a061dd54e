/*
 * Reads device out-storage orders for paged lists and a list of production numbers.
 * GetOutStoragesByPage and GetBorrowOrderInfos each open their own context, build a filtered
 * query, count it into the out parameter and take one page. They then turn each row into an
 * OutStorageInfo with ConverToOutStorageInfo, passing lookup tables loaded whole into memory.
 * GetOutStoragesByPage also reorders its page so rows with Statue 1, 5 or -2 come first.
 * GetBorrowOrderInfos narrows borrow orders by the caller's staff record and marks those with a
 * renewal in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Common;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {
        #region 出库管理

        /// <summary>
        /// Lists outbound orders, excluding StorageIn type, whose date field chosen by type lies
        /// within startTime..endTime inclusive, for one applicant or for everyone when staffId
        /// &lt;= 0. totle is the match count before paging.
        /// </summary>
        public IEnumerable<OutStorageInfo> GetOutStoragesByPage(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, StorDateQuerType type, int staffId, out int totle)
        {
            try
            {
                List<OutStorageInfo> list = new List<OutStorageInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<DeviceOutStorage> allOutStorages = new List<DeviceOutStorage>();
                    // If type matches no case below, totle stays 0 and an empty list is returned.
                    totle = 0;

                    #region 分页获取所有出库订单

                    switch (type)
                    {
                        case StorDateQuerType.CreateTime:
                            var tempOutStorages = db.DeviceOutStorages.Where(s => s.CreatDate >= startTime && s.CreatDate <= endTime && s.ApplicatUserId == staffId&&s.Type!=(int)DeviceStorageType.StorageIn);
                            // The staff-filtered query is only built, not run, so replacing it
                            // here drops the ApplicatUserId condition without an extra database
                            // call.
                            if (staffId <= 0)
                            {
                                tempOutStorages = db.DeviceOutStorages.Where(s => s.CreatDate >= startTime && s.CreatDate <= endTime && s.Type != (int)DeviceStorageType.StorageIn);
                            }
                            totle = tempOutStorages.Count();
                            // pageIndex is 1-based. For example, pageIndex 3 with pageSize 20
                            // skips 40 rows by descending Id and keeps the next 20.
                            allOutStorages = tempOutStorages.OrderByDescending(s => s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                            break;

                        case StorDateQuerType.ApplyTIme:
                            var tempOutStorages1 = db.DeviceOutStorages.Where(s => s.ApplicatDate >= startTime && s.ApplicatDate <= endTime && s.ApplicatUserId == staffId&&s.Type!=(int)DeviceStorageType.StorageIn);
                            if (staffId <= 0)
                            {
                                tempOutStorages1 = db.DeviceOutStorages.Where(s => s.ApplicatDate >= startTime && s.ApplicatDate <= endTime && s.Type != (int)DeviceStorageType.StorageIn);
                            }
                            totle = tempOutStorages1.Count();
                            allOutStorages = tempOutStorages1.OrderByDescending(s => s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                            break;
                        case StorDateQuerType.Storage:
                            var tempOutStorages2 = db.DeviceOutStorages.Where(s => s.DateTime >= startTime && s.DateTime <= endTime && s.ApplicatUserId == staffId&&s.Type!=(int)DeviceStorageType.StorageIn);
                            if (staffId <= 0)
                            {
                                tempOutStorages2 = db.DeviceOutStorages.Where(s => s.DateTime >= startTime && s.DateTime <= endTime && s.Type != (int)DeviceStorageType.StorageIn);
                            }
                            totle = tempOutStorages2.Count();
                            allOutStorages = tempOutStorages2.OrderByDescending(s => s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                            break;
                    }

                    #endregion

                    // Rows with Statue 1, 5 or -2 fill the page first, ordered by Statue, then by
                    // newest Id.
                    var tempOutStorage = allOutStorages.Where(s=> s.Statue==1 || s.Statue==5 || s.Statue == -2);
                    // The loaded rows already belong to the requested page, so they are only
                    // reordered here.
                    var paginOutStorages =
                        tempOutStorage.OrderBy(s=>s.Statue).ThenByDescending(s=>s.Id).Take(pageSize).ToList();


                    var staffInfos = db.StaffInfoes.ToList();
                    var users = db.UserInfoes.ToList();
                    var customers = db.CustomerInfoes.ToList();
                    var devceTypes = db.DeviceTypes.ToList();
                    var transportTools = db.PositionOfOutMaterias.ToList();
                    var deviceInfos = db.DeviceInfoes.ToList();
                    var deviceOutStorageRenews = db.DeviceOutStorageRenews.ToList();
                    foreach (DeviceOutStorage os in paginOutStorages)
                    {
                        list.Add(ConverToOutStorageInfo(os, staffInfos, users, customers, devceTypes, transportTools, deviceInfos, deviceOutStorageRenews));
                    }

                    // Free slots left after the priority rows. For example, pageSize 10 with 3
                    // priority rows leaves 7.
                    var paginampty = pageSize - list.Count();
                    // A pageSize of 0 makes this modulo throw DivideByZeroException.
                    var Count_mod = tempOutStorage.Count() % pageSize;
                    // The other rows also come from the loaded page, so the free slots are taken
                    // from its first row.
                    var temp_skip_cont = 0;
                    // With pageSize above zero, an empty list means no priority rows, so Count_mod
                    // is 0 and temp_skip_cont stays 0. A Skip of zero or less skips nothing.
                    if (list.Count <= 0)
                    {
                        temp_skip_cont = temp_skip_cont - Count_mod;
                    }
                    
                   // The remaining rows of the loaded page fill the free slots in Statue order,
                   // then newest Id. In the 3-priority example, 7 of them are added, giving 10 in
                   // all.
                   var othes = allOutStorages.Where(s => s.Statue != 1 && s.Statue != 5 && s.Statue != -2).OrderBy(s => s.Statue).ThenByDescending(s => s.Id)
                        .Skip(temp_skip_cont).Take(paginampty);
                    foreach (DeviceOutStorage os in othes.ToList())
                    {
                        list.Add(ConverToOutStorageInfo(os, staffInfos, users, customers, devceTypes, transportTools, deviceInfos, deviceOutStorageRenews));
                    }
                }
                return list;
            }
            catch
            {
                
                throw;
            }
        }

        /// <summary>
        /// Pages borrow-device orders visible to staffId, optionally filtered by return status and
        /// a search key. It returns null with totle 0 when the staff member or their user account
        /// cannot be found.
        /// </summary>
        public IEnumerable<OutStorageInfo> GetBorrowOrderInfos(int pageIndex, int pageSize, string key, int RetrunStatus,int staffId, out int totle)
        {
            try
            {
                List<OutStorageInfo> list = new List<OutStorageInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    IQueryable<DeviceOutStorage> outStorages = db.DeviceOutStorages.Where(s => s.Type == (int)DeviceStorageType.BorrowDeviceBills);
                    // A negative RetrunStatus applies no return filter. ReturnComplete matches
                    // exactly, PartlyReturn matches rows whose RetrunStatus is null, and any other
                    // value matches rows below ReturnComplete.
                    if (RetrunStatus >= 0)
                    {
                        if (RetrunStatus == (int) ReturnStatus.ReturnComplete)
                        {
                            outStorages =outStorages.Where(s => s.RetrunStatus == (int) ReturnStatus.ReturnComplete);
                        }
                        else if (RetrunStatus == (int)ReturnStatus.PartlyReturn)
                        {
                            outStorages =outStorages.Where(s => s.RetrunStatus == null);
                        }
                        else
                        {
                            outStorages=outStorages.Where(s => s.RetrunStatus < (int) ReturnStatus.ReturnComplete);
                           
                        }
                    }

                    // The staff record comes from the shared Session cache, while the matching
                    // user account is read from the database.
                    var staff = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == staffId);
                    if (staff == null)
                    {
                        totle = 0;
                        return null;
                    }
                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffId == staff.Id);
                    if (user == null)
                    {
                        totle = 0;
                        return null;
                    }
                    // Only Position 7, Position 1 or user Right 1 see others' orders. Since &&
                    // binds tighter than ||, those callers see every order with Statue above
                    // Finished, plus their own orders in Quit or Changing.
                    if (staff.Position != 7 && staff.Position != 1 && user.Right != 1)
                    {
                        outStorages = outStorages.Where(os => os.ApplicatUserId == staff.Id);
                    }
                    else
                    {
                        outStorages =
                            outStorages.Where(
                                x => x.Statue > (int) OutStorageState.Finished || (x.Statue == (int) OutStorageState.Quit || x.Statue==(int)OutStorageState.Changing) && x.ApplicatUserId == staff.Id);
                    }

                    

                    if (!string.IsNullOrEmpty(key))
                    {
                        // The key may appear anywhere in No or in ProjectName.
                        outStorages = outStorages.Where(x => x.No.Contains(key) || x.ProjectName.Contains(key));
                    }

                   // Each renewal still in Renewing state sets Extend on its order, if that order
                   // passed the filters above. Nothing in this method saves the change; it only
                   // touches the entity instance that this context holds.
                   var renews = db.DeviceOutStorageRenews.Where(r => r.Status == (int)ReturnRenewStatus.Renewing);
                    foreach (var renew in renews)
                    {
                        var order = outStorages.FirstOrDefault(o => o.Id == renew.OutStorageId);
                        if (order != null)
                        {
                            order.Extend = (int)RenewStatus.Renewing;
                        }
                    }
                   

                    // The total is counted after all filters and before paging.
                    totle = outStorages.Count();
                    // The second OrderByDescending is not a ThenBy, so it sets the sort key, and
                    // rows come newest ApplicatDate first before the 1-based page is taken.
                    outStorages = outStorages.OrderByDescending(i => i.ApprovalDate).OrderByDescending(i=>i.ApplicatDate).Skip(pageSize*(pageIndex - 1)).Take(pageSize);

                    // Each lookup table is read once per call and handed to every
                    // ConverToOutStorageInfo call, rather than queried per row.
                    var staffInfos = db.StaffInfoes.ToList();
                    var users = db.UserInfoes.ToList();
                    var customers = db.CustomerInfoes.ToList();
                    var devceTypes = db.DeviceTypes.ToList();
                    var transportTools = db.PositionOfOutMaterias.ToList();
                    var deviceInfos = db.DeviceInfoes.ToList();
                    var deviceOutStorageRenews = db.DeviceOutStorageRenews.ToList();
                    // Enumerating here runs the paged query inside the open context.
                    foreach (DeviceOutStorage os in outStorages)
                    {
                        OutStorageInfo obj = ConverToOutStorageInfo(os, staffInfos, users, customers, devceTypes, transportTools,deviceInfos,deviceOutStorageRenews);
                        list.Add(obj);
                    }
                    return list;
                }
            }
            catch
            {
                
                // The bare throw rethrows with the original stack trace, after the using block has
                // disposed the context.
                throw;
            }
        }

     

       
        #endregion

        public IEnumerable<string> GetProjectTaskNos()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Returns each distinct, non-empty ProductionNo of orders at or past
                    // CkWaitingCk, excluding InspectionQuit and Rollbacking. ToList materialises
                    // the result before the context is disposed.
                    return db.DeviceOutStorages.Where(s => s.Statue >= (int)OutStorageState.CkWaitingCk && s.Statue != (int)OutStorageState.InspectionQuit && s.Statue != (int)OutStorageState.Rollbacking && !string.IsNullOrEmpty(s.ProductionNo)).Select(s=>s.ProductionNo).Distinct().ToList();
                }
            }
            catch
            {

                throw;
            }
        }
    }
}
