/*
 * Returns one page of stock-in records that match the query, filling each page first with
 * unfinished records (submitted, pretesting, returned or cancelled) and then with the rest. The
 * filters are chained onto one IQueryable, and the total count is taken from it. Two ordered
 * slices are then read from it and converted, using lookup lists loaded once from the same
 * context. pageIndex is counted from 1.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {
        /// <summary>
        /// totle receives the number of matching records across all pages, not the size of the
        /// returned page.
        /// </summary>
        public IEnumerable<InStorageInfo> StorGetInStoragesByPage(StorageQueryParam param, out int totle)
        {
            try
            {
                List<InStorageInfo> Stors = new List<InStorageInfo>();
                var model = param.Data as InStorageInfo;
                // The out parameter is set before the early return so it is assigned on every
                // path; a query whose Data is not an InStorageInfo yields an empty list and zero.
                totle = 0;

                if (model == null)
                {
                    return new List<InStorageInfo>();
                }
                using (var dbContent = new SYLEROCarManagerEntities())
                {
                    // Records with a status of zero or less are never returned, whatever the other
                    // filters say.
                    IQueryable<DeviceInStorage> stors = dbContent.DeviceInStorages.Where(s => s.Statue> 0);

                    // Each status listed in QuerStatyps is excluded from the results.
                    foreach (var status in param.QuerStatyps)
                    {
                        stors = stors.Where(s => s.Statue != (int)status);
                    }
                    var test = stors.Count();
                    // Each text filter applies only when its value is non-empty, and then matches
                    // exactly.
                    if (!string.IsNullOrEmpty(model.FactoryName))
                    {
                        stors = stors.Where(s => s.FactoryName == model.FactoryName);
                    }

                    test = stors.Count();
                    if (!string.IsNullOrEmpty(model.OrderNo))
                    {
                        stors = stors.Where(s => s.OrderNo == model.OrderNo);
                    }

                    test = stors.Count();
                    if (!string.IsNullOrEmpty(model.PurchaseWay))
                    {
                        stors = stors.Where(s => s.PurchaseWay == model.PurchaseWay);
                    }
                    test = stors.Count();
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        stors = stors.Where(s => s.No == model.No);
                    }
                    test = stors.Count();
                    if (!string.IsNullOrEmpty(model.ContractNo))
                    {
                        stors = stors.Where(s => s.ContractNo == model.ContractNo);
                    }
                    test = stors.Count();
                    // An InPersonId of zero or less means no person filter.
                    if (model.InPersonId > 0)
                    {
                        stors = stors.Where(s => s.InPersonId == model.InPersonId);
                    }
                    test = stors.Count();
                    if (!string.IsNullOrEmpty(model.ApplicatUserNo))
                    {
                        stors = stors.Where(s => s.ApplicatUserNo == model.ApplicatUserNo );
                    }

                    test = stors.Count();
                   
                  

                    // A status of -1 means any status; -3 and -2 select by the void flag instead
                    // of by status, while any other value must match Statue exactly.
                    if (model.Statue != -1)
                    {
                        switch (model.Statue)
                        {
                            case -3:
                                stors = stors.Where(s => s.IsToTovoid == (int?)ToToVoid.Voided);
                                break;
                            case -2:
                                stors = stors.Where(s => s.IsToTovoid == (int?)ToToVoid.ToToVoid);
                                break;

                            default:
                                stors = stors.Where(s => s.Statue == model.Statue);
                                break;
                        }
                    }

                    // Both dates must be set for the range to apply, and both ends are exclusive.
                    if (param.StartDate != DateTime.MinValue && param.EndDate != DateTime.MinValue)
                    {
                        stors = stors.Where(s => param.StartDate < s.CreatDate && s.CreatDate < param.EndDate);
                    }
                    // Counted after all filters and before paging, so it includes both finished
                    // and unfinished records.
                    totle = stors.Count();
                    #region 获取未完成
                    // Unfinished records are paged as if they stood before all others, in status
                    // order and then newest Id first; with pageSize 10 and pageIndex 3, this slice
                    // takes items 21 to 30 of them.
                    var noCompleteAry = stors.Where(s => s.Statue == (int)StorageStatuType.Submit||s.Statue == (int)StorageStatuType.Pretesting||s.Statue == (int)StorageStatuType.Return || s.Statue == (int)StorageStatuType.Canel);
                    var noCompleteAry11 = noCompleteAry.OrderBy(s => s.Statue).ThenByDescending(s => s.Id);
                    var nocompleteList=noCompleteAry11.Skip(param.pageSize * (param.pageIndex - 1)).Take(param.pageSize).ToList();
                    // These lookup lists are read in full once and passed to each conversion
                    // below.
                    var staffInfoes = dbContent.StaffInfoes.ToList();
                    var userInfoes = dbContent.UserInfoes.ToList();
                    var DeviceTypes = dbContent.DeviceTypes.ToList();

                    var positionList = dbContent.PositionOfInMaterialInfoes.ToList();

                    var deviceInfoList = dbContent.DeviceInfoes.ToList();

                    foreach (var item in nocompleteList)
                    {
                        Stors.Add(ConverToInStorageInfo(item, staffInfoes, userInfoes, DeviceTypes, positionList, deviceInfoList, dbContent.ProductionInfoes.ToList()));
                    }
                    #endregion

                    // Slots left on this page for finished records; zero when unfinished records
                    // fill the page.
                    int firtPage = param.pageSize - Stors.Count() ;

                    // Unfinished records on the last page that holds any, for example 3 when there
                    // are 23 and pageSize is 10; zero when the count divides evenly.
                    int firtPageSkip = stors.Where(s => s.Statue == (int)StorageStatuType.Submit || s.Statue == (int)StorageStatuType.Pretesting || s.Statue == (int)StorageStatuType.Canel || s.Statue == (int)StorageStatuType.Return).Count() % param.pageSize;

                    // Records before this page, less the unfinished ones on full pages, to reach the
                    // finished records already shown.
                    int skip = Math.Max(0, param.pageSize * (param.pageIndex - 1) - (noCompleteAry.Count() - firtPageSkip));
                    // On a page with no unfinished records, firtPage equals pageSize, and the
                    // offset is pulled back by the unfinished records on the last partly
                    // unfinished page. With 23 unfinished, page 4 skips 30 - 20 - 3 = 7, the 7
                    // that page 3 showed.
                    if (Stors.Count <= 0)
                    {
                        skip -= firtPageSkip;
                    }

                    #region  

                    // Finished records use the same order and fill the remaining slots, starting
                    // from the offset worked out above.
                    foreach (var item in stors.Where(s => s.Statue != (int)StorageStatuType.Submit && s.Statue != (int)StorageStatuType.Pretesting && s.Statue != (int)StorageStatuType.Canel&& s.Statue != (int)StorageStatuType.Return).OrderBy(s => s.Statue).ThenByDescending(s => s.Id).Skip(skip).Take(firtPage).ToList())
                    {
                        Stors.Add(ConverToInStorageInfo(item, staffInfoes, userInfoes, DeviceTypes, positionList, deviceInfoList, dbContent.ProductionInfoes.ToList()));
                    }
                    #endregion
                }
                // Unfinished records come first in the returned list, followed by finished ones.
                return Stors;
            }
            catch
            {
                throw;
            }
        }
    }
}
