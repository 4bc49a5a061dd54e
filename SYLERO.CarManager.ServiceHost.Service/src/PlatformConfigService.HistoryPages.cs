/*
 * Serves two paged lookups of vehicle-model configurations, each joining a configuration table to
 * PlatformCarInfoes and returning the total match count through an out parameter. Both build a
 * LINQ query, narrow it with optional filters, count it, then sort by descending configuration Id,
 * take one page inside the entity context and convert each row with a helper of the partial class.
 * The history lookup filters by configuration Id and a free-text key. The agreed lookup filters by
 * status, the caller's rights and exact field values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IService = SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Transactions;
using Nullable = SYLERO.CarManager.ServiceHost.Common.Nullable;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 项目组的车型配置
    /// </summary>
    public partial class PlatformConfigService : IService.IPlatformConfigService
    {
        /// <summary>
        /// 查询历史配置
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="key">关键字</param>
        /// <param name="platformConfigId">车型配置Id</param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<PlatformCarConfigInfo> GetHistoryPlatformConfigsByPage(int pageIndex, int pageSize, string key, int platformConfigId, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The join keeps only history rows whose PlatformCarInfoId matches an existing
                    // PlatformCarInfoes row, and only those with a positive Id.
                    var query = from c in db.HistoryPlatformCarInfoConfigs
                                join p in db.PlatformCarInfoes on c.PlatformCarInfoId equals p.Id
                                where c.Id > 0
                                select new { c, p };

                    // Zero means no configuration filter, so every history row passes this step.
                    if (platformConfigId != 0)
                    {
                        query = query.Where(d => d.c.PlatformCarInfoConfigId == platformConfigId);
                    }

                    // A row matches if the key occurs in any of the six columns, four from the
                    // platform row and two from the history row. A null or empty key skips the
                    // filter.
                    if (!string.IsNullOrEmpty(key))
                    {
                        query = query.Where(cp =>
                            cp.p.Name.Contains(key) || cp.p.Abbreviation.Contains(key) || cp.p.FactoryName.Contains(key) || cp.p.Model.Contains(key)
                            || cp.c.Bogie.Contains(key) || cp.c.CarNo.Contains(key));
                    }


                    // The count is taken before paging, so totle is the number of matches across
                    // all pages, not the size of the returned page.
                    totle = query.Count();
                    List<PlatformCarConfigInfo> results = new List<PlatformCarConfigInfo>();
                    // pageIndex is one-based: pageIndex 3 with pageSize 20 skips 40 rows and takes
                    // rows 41 to 60. ToList loads the page while the context is still open, and
                    // the conversion then runs in memory.
                    query.OrderByDescending(cp => cp.c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p =>
                    {
                        results.Add(this.ConverToPlatformCarConfigInfo(p.c, p.p));
                    });
                    return results;
                }
            }
            catch
            {
                // Rethrows the caught exception unchanged, keeping its stack trace.
                throw;
            }
        }

        /// <summary>
        /// 查询经协商后的车型配置
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model">查询条件</param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<PlatformCarConfigInfo> GetPlatformConfigsOfAgreedByPage(int pageIndex, int pageSize, PlatformCarConfigInfo model, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The status test keeps rows with Status 2, 3, 4 or above 5, and drops 0, 1
                    // and 5.
                    var query = from c in db.PlatformCarInfoConfigs
                                join p in db.PlatformCarInfoes on c.PlatformCarInfoId equals p.Id
                                where c.Status > 1 && c.Status != 5
                                select new { c, p };
                    //登录人
                    if (model.LoginStaffId > 0)
                    {
                        // Finds the user whose StaffNo matches the No of the staff row with the
                        // caller's Id, and reads that user's RepairRight text.
                        var loginUser = (from u in db.UserInfoes
                                         join s in db.StaffInfoes on u.StaffNo equals s.No
                                         select new { u.RepairRight, s.Id })
                           .FirstOrDefault(s => s.Id == model.LoginStaffId);

                        // The test checks whether the RepairRight text contains the numeric value
                        // of any of the three listed RepairRightEnum members. A caller with none
                        // of them sees only their own applications. A caller with any of them
                        // keeps the unrestricted query.
                        if (!loginUser.RepairRight.Contains(((int)Nullable.RepairRightEnum.容器中心).ToString()) && !loginUser.RepairRight.Contains(((int)Nullable.RepairRightEnum.表检组).ToString()) && !loginUser.RepairRight.Contains(((int)Nullable.RepairRightEnum.质量组).ToString()))
                        {
                            query = query.Where(p => p.c.AplicationId == model.LoginStaffId);
                        }
                    }

                    // Each filter below applies only when its field is non-empty or positive, and
                    // needs an exact match rather than a substring.
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        query = query.Where(cp => cp.p.Name == model.Name);
                    }
                    if (!string.IsNullOrEmpty(model.FactoryName))
                    {
                        query = query.Where(cp => cp.p.FactoryName == model.FactoryName);
                    }
                    if (model.FactoryId > 0)
                    {
                        query = query.Where(cp => cp.p.FactoryId == model.FactoryId);
                    }
                    if (!string.IsNullOrEmpty(model.Abbreviation))
                    {
                        query = query.Where(cp => cp.p.Abbreviation == model.Abbreviation);
                    }
                    if (!string.IsNullOrEmpty(model.Bogie))
                    {
                        query = query.Where(cp => cp.c.Bogie == model.Bogie);
                    }
                    if (!string.IsNullOrEmpty(model.CarNo))
                    {
                        query = query.Where(cp => cp.c.CarNo == model.CarNo);
                    }
                    if (!string.IsNullOrEmpty(model.Model))
                    {
                        query = query.Where(cp => cp.p.Model == model.Model);
                    }
                    if (model.TypId > 0)
                    {
                        query = query.Where(cp => cp.p.TypId == model.TypId);
                    }


                    totle = query.Count();
                    // All staff rows are loaded once and passed to the converter for every row on
                    // the page.
                    List<PlatformCarConfigInfo> results = new List<PlatformCarConfigInfo>();
                    //人员 
                    var staffInfos = db.StaffInfoes.ToList();
                    // Uses the same one-based paging as the history lookup: pageIndex 1 skips
                    // nothing and takes the first pageSize rows, newest Id first.
                    query.OrderByDescending(cp => cp.c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p =>
                    {
                        results.Add(this.ConverToPlatformCarInfoConfig(p.c, p.p, staffInfos));
                    });
                    return results;
                }
            }
            catch
            {
                // Rethrows the original exception without handling it.
                throw;
            }
        }
    }
}
