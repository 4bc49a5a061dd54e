/*
 * Reads out-storage records from the database and turns them into OutStorageInfo objects for the
 * service contract. Each method opens its own SYLEROCarManagerEntities context for the call.
 * Conversion goes through ConverToOutStorageInfo, which receives the entity together with the
 * staff, user, customer, device type, position, device and renewal tables loaded in full. The
 * paged query filters records, counts them, then fills a page first from a priority group
 * (statuses 1, 5 and -2, or a matching Extend) and then from the remaining records, both in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Common.Extension;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IService.IStockService
    {
        #region 库存出库


        public IEnumerable<OutStorageInfo> GetOutStorageInfosbyDeliverManagerId(int deliverManagerId)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Results are collected into a list inside the using block so all conversion
                    // finishes before the context is disposed.
                    List<OutStorageInfo> query = new List<OutStorageInfo>();
                    foreach (var model in context.DeviceOutStorages.Where(u => u.DeliverManagerId == deliverManagerId))
                    {
                        // The seven ToList calls sit inside the loop, so the lookup tables are
                        // read again for every matching record rather than once.
                        query.Add(ConverToOutStorageInfo(model, context.StaffInfoes.ToList(), context.UserInfoes.ToList()
                                , context.CustomerInfoes.ToList(), context.DeviceTypes.ToList(), context.PositionOfOutMaterias.ToList(), context.DeviceInfoes.ToList(), context.DeviceOutStorageRenews.ToList()));
                    }
                    return query;
                }
            }
            catch
            {
                // A bare throw keeps the original exception and stack trace; the same holds for
                // the other catch blocks here.
                throw;
            }
        }

        public OutStorageInfo GetOutStorageByNo(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // FirstOrDefault yields null when no number matches, and that null is passed
                    // on to ConverToOutStorageInfo unchanged.
                    var model = context.DeviceOutStorages.FirstOrDefault(u => u.No == no);
                    return ConverToOutStorageInfo(model, context.StaffInfoes.ToList(), context.UserInfoes.ToList()
                        , context.CustomerInfoes.ToList(), context.DeviceTypes.ToList(), context.PositionOfOutMaterias.ToList(), context.DeviceInfoes.ToList(), context.DeviceOutStorageRenews.ToList());
                }
            }
            catch
            {
                throw;
            }
        }

        public string GetOutStragesOfTadys()
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Both bounds come from the current local time through the Common.Extension
                    // helpers, and the filter below includes both ends.
                    DateTime starttime = DateTime.Now.ToStartDateTime();
                    DateTime endtime = DateTime.Now.ToEndDateTime();
                    // ToList runs the date filter in the database and brings the records into
                    // memory, where the string edits and ordering happen.
                    var query = context.DeviceOutStorages.Where(u => u.CreatDate >= starttime && u.CreatDate <= endtime).ToList();
                    foreach (var model in query)
                    {
                        // The prefix is taken off the loaded numbers only; nothing is saved.
                        if (model.No.Contains("DB"))
                        {
                            // Replace removes every occurrence of DB, wherever it sits in the
                            // number, not only a leading one.
                            model.No = model.No.Replace("DB", "");
                        }
                    }
                    // The highest sequence wins whatever the letters before the date: the longer
                    // number, then the larger digits; with no records today the result is null.
                    return query.Select(i => i.No).OrderBy(i => i.Length).ThenBy(i => i.Substring(2)).LastOrDefault();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one page of out-storage records of the given type, with totle set to the full
        /// match count.
        /// </summary>
        public IEnumerable<OutStorageInfo> GetOutStoragesByPage(StorageQueryParam param, int type, out int totle)
        {
            try
            {
                List<OutStorageInfo> resul = new List<OutStorageInfo>();
                totle = 0;
                // param.Data must hold an OutStorageInfo; null or any other type returns an empty
                // list with totle left at 0.
                var model = param.Data as OutStorageInfo;
                if (model == null)
                {
                    return new List<OutStorageInfo>();
                }
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    var query = context.DeviceOutStorages.Where(s => s.Id > 0);
                    // Type 0 also takes records whose Type is null, while any other value must
                    // match exactly; either branch replaces the starting query.
                    if (type == 0)
                    {
                        query = context.DeviceOutStorages.Where(s => s.Type == 0 || s.Type == null);
                    }
                    else
                    {
                        query = context.DeviceOutStorages.Where(s => s.Type == type);
                    }
                    // Each filter below narrows the query only when its field is set, meaning
                    // ApplicatUserId above zero or a non-empty string, and compares for equality.
                    if (model.ApplicatUserId > 0)
                    {
                        query = query.Where(s => s.ApplicatUserId == model.ApplicatUserId);
                    }
                    if (!string.IsNullOrEmpty(model.FactoryName))
                    {
                        query = query.Where(s => s.FctoryName == model.FactoryName);
                    }
                    if (!string.IsNullOrEmpty(model.ProjectNo))
                    {
                        query = query.Where(s => s.ProjectNo == model.ProjectNo);
                    }
                    if (!string.IsNullOrEmpty(model.MoveType))
                    {
                        query = query.Where(s => s.MoveType == model.MoveType);
                    }
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        query = query.Where(s => s.No == model.No);
                    }
                    // Dates filter only when both are set; the bounds are inclusive,
                    // StorDateQuerType picks the column (e.g. ApprovalDate), and a type not listed
                    // adds no date filter.
                    if (param.StartDate != DateTime.MinValue && param.EndDate != DateTime.MinValue)
                    {
                        switch (param.StorDateQuerType)
                        {
                            case StorDateQuerType.DateTime:
                                query = query.Where(s => param.StartDate <= s.CreatDate && s.CreatDate <= param.EndDate);
                                break;
                            case StorDateQuerType.ApplicatDate:
                                query = query.Where(s => param.StartDate <= s.ApplicatDate && s.ApplicatDate <= param.EndDate);
                                break;

                            case StorDateQuerType.BackchargeDate:
                                query = query.Where(s => param.StartDate <= s.DateTime && s.DateTime <= param.EndDate);
                                break;
                            case StorDateQuerType.ApprovalDate:
                                query = query.Where(s => param.StartDate <= s.ApprovalDate && s.ApprovalDate <= param.EndDate);
                                break;
                            default:
                                break;
                        }
                    }
                    // Statue -1 means no status filter. -3 and -2 test IsToTovoid instead of
                    // Statue, 4 keeps status 4 and above except 5, and any other value needs an
                    // exact match.
                    if (model.Statue != -1)
                    {
                        switch (model.Statue)
                        {
                            case -3:
                                query = query.Where(s => s.IsToTovoid == (int?)ToToVoid.Voided);
                                break;

                            case -2:
                                query = query.Where(s => s.IsToTovoid == (int?)ToToVoid.ToToVoid);
                                break;
                            case 4:
                                query = query.Where(s => s.Statue >= model.Statue && s.Statue != 5);
                                break;
                            default:
                                query = query.Where(s => s.Statue == model.Statue);
                                break;
                        }
                    }
                    // Marks queried records that have an active renewal so they land in the first
                    // group; the records are read first so that the groups below see the marks,
                    // which are never saved.
                    if (type == 1)
                    {
                        // For type 1 only, query becomes an in-memory list here, so the counting,
                        // grouping, ordering and paging below run as LINQ to Objects over all
                        // matching records; for other types they stay database queries.
                        query = query.ToList().AsQueryable();
                        // Only renewals with Status 1 mark a record; a renewal whose record is
                        // outside the filtered set finds nothing and is ignored.
                        foreach (var renew in context.DeviceOutStorageRenews.Where(r => r.Status == 1))
                        {
                            var db = query.FirstOrDefault(o => o.Id == renew.OutStorageId);
                            if (db != null)
                                db.Extend = 1;
                        }
                    }
                    // totle counts every matching record in both groups, before any paging.
                    totle = query.Count();
                    var hasExend = query.Where(s => s.Statue == 1 || s.Statue == 5 || s.Statue == -2 || s.Extend == (int?)Extend.Statue);
                    // The first group is ordered by status ascending, then newest Id first, and
                    // paged normally: with pageSize 10 and 23 such rows, page 3 skips 20 and takes
                    // the last 3.
                    var temp = hasExend.OrderBy(s => s.Statue).ThenByDescending(s => s.Id).Skip((param.pageSize) * (param.pageIndex - 1)).Take(param.pageSize).ToList();
                    // The lookup tables are read once here and shared by both conversion loops.
                    var staff = context.StaffInfoes.ToList();
                    var user = context.UserInfoes.ToList();
                    var customer = context.CustomerInfoes.ToList();
                    var devType = context.DeviceTypes.ToList();
                    var POOM = context.PositionOfOutMaterias.ToList();
                    var divc = context.DeviceInfoes.ToList();
                    var devRenew = context.DeviceOutStorageRenews.ToList();
                    foreach (var srm in temp)
                    {
                        resul.Add(ConverToOutStorageInfo(srm, staff, user, customer, devType, POOM, divc, devRenew));
                    }
                    // pageSize now holds what the second group must fill, e.g. 10 - 3 = 7 on page
                    // 3.
                    var pageSize = param.pageSize - resul.Count();
                    // Cs is the size of the first group, e.g. 23.
                    var Cs = hasExend.Count();

                    // The offset into the second group is zero while this page still holds first-
                    // group rows.
                    var skip = 0;
                    // Only a page with no first-group rows moves the offset; on page 3 it stays 0,
                    // so its 7 second-group rows are exactly the ones that page 4's offset of 7
                    // passes over.
                    if (resul.Count <= 0)
                    {
                        // On pages the first group no longer reaches, the offset is the rows before
                        // this page less Cs. For example, pageSize 10 on page 4 gives 30 - 23 = 7.
                        skip = param.pageSize * (param.pageIndex - 1) - Cs;
                    }
                    // The second group is built as the negation of the first-group test with the
                    // same ordering, so the pages continue from one group into the other.
                    var skipquery = query.Where(s => !(s.Statue == 1 || s.Statue == 5 || s.Statue == -2 || s.Extend == (int?)Extend.Statue)).OrderBy(s => s.Statue).ThenByDescending(s => s.Id).Skip(skip).Take(pageSize).ToList();
                    foreach (var srm in skipquery)
                    {
                        resul.Add(ConverToOutStorageInfo(srm, staff, user, customer, devType, POOM, divc, devRenew));
                    }
                }
                // The page holds first-group rows before second-group rows, at most pageSize in
                // all.
                return resul;
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
