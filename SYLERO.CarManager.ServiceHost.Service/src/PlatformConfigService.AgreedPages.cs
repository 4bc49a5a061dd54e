/*
 * Returns one page of platform car configurations joined with their platform car records, keeping
 * only rows whose status is above 1 and not 5. Optional filters narrow the join by car, by the
 * requesting staff member's repair rights and by a search key. The total is counted after
 * filtering but before paging and returned through the out parameter with the page.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlatformConfigService : IPlatformConfigService
    {
        /// <summary>
        /// 获取已完成的平台车辆配置信息
        /// </summary>
        public IEnumerable<PlatformCarConfigInfo> GetPlatformConfigsOfAgreedByPage(int pageIndex, int pageSize, string key, int carId, int staffId, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The query stays deferred, so each filter below is composed into it before
                    // Count and ToList run it.
                    var query = (from c in db.PlatformCarInfoConfigs
                                 join p in db.PlatformCarInfoes on c.PlatformCarInfoId equals p.Id
                                 where c.Status > 1 && c.Status != 5
                                 select new { c, p });
                    if (carId > 0)
                    {
                        query = query.Where(d => d.p.Id == carId);
                    }
                    if (staffId > 0)
                    {
                        var staff = (from u in db.UserInfoes
                                     join s in db.StaffInfoes on u.StaffNo equals s.No
                                     select new
                                     {
                                         u.RepairRight,
                                         s.Id
                                     }).FirstOrDefault(s => s.Id == staffId);
                        // RepairRight is a string, so each Contains is a substring test. A value
                        // holding any of the digits 0, 1 or 2 sees every configuration, while a
                        // value of "3", for example, sees only the configurations that staff
                        // member applied for.
                        if (!staff.RepairRight.Contains(0.ToString()))
                        {
                            if (!staff.RepairRight.Contains(1.ToString()))
                            {
                                if (!staff.RepairRight.Contains(2.ToString()))
                                {
                                    query = query.Where(p => p.c.AplicationId == staffId);
                                }
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(key))
                    {
                        query = query.Where(cp => cp.p.Name.Contains(key) || cp.p.Abbreviation.Contains(key) || cp.p.FactoryName.Contains(key) || cp.p.Model.Contains(key) || cp.c.Bogie.Contains(key) || cp.c.CarNo.Contains(key));
                    }
                    // Count runs before Skip and Take, so totle is the full filtered total.
                    totle = query.Count();

                    var results = new List<PlatformCarConfigInfo>();

                    List<StaffInfo> staffInfos = db.StaffInfoes.ToList();
                    // Pages start at 1: pageIndex 3 with pageSize 10 skips 30 rows and takes the
                    // next 10, highest config Id first.
                    query.OrderByDescending(cp => cp.c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList()
                        .ForEach(p => { results.Add(ConverToPlatformCarInfoConfig(p.c, p.p, staffInfos)); });

                    return results;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
