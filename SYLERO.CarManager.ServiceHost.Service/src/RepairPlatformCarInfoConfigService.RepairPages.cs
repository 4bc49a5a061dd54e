/*
 * Returns one page of rescue platform car-info configuration rows for a given platform
 * configuration id. Each row is joined to its platform car info and converted to an info object,
 * using staff and customer lists loaded once per call. The total count of matching rows is
 * reported through the out parameter.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Service;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 救援平台车型配置单
    /// </summary>
    public partial class RepairPlatformCarInfoConfigService : IRepairPlatformCarInfoConfigService
    {
        private PlatformConfigService _platformConfigService = new PlatformConfigService();
        private ISystemService _systemService = new SystemService();

        /// <summary>
        /// 根据条件查询救援平台分页数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="platformConfigId"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<RepairPlatformCarInfoConfigInfo> GetRepairPlatformCarInfoConfigInfosOfRepairBypage(int pageIndex, int pageSize, int platformConfigId, out int totle)
        {
            try
            {
                List<RepairPlatformCarInfoConfigInfo> resultList = new List<RepairPlatformCarInfoConfigInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {                  
                    var query = (from c in db.RepairPlatformCarInfoConfigs
                                 join p in db.PlatformCarInfoes on c.PlatformCarInfoId equals p.Id
                                 where c.PlatformCarInfoConfigId == platformConfigId
                                 select new { c, p }
                      );
                    // The total is counted before paging, so it covers every matching row rather
                    // than just the current page.
                    totle = query.Count();
                    // Ordering by configuration Id gives Skip a stable order. pageIndex is
                    // 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes rows 41 to 60.
                    query = query.OrderBy(d => d.c.Id).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                    // All staff and customers are loaded once and passed to every conversion call,
                    // instead of being queried inside the loop.
                    var staffs = db.StaffInfoes.ToList();
                    var customers = db.CustomerInfoes.ToList();
                    // The paged query runs only when it is enumerated here, while the context is
                    // still open.
                    foreach (var config in query)
                    {
                        resultList.Add(ConverToRepairPlatformCarInfoConfigInfo(config.c, config.p, staffs, customers));
                    }
                    // The list is filled before the context is disposed, so callers can still use
                    // it afterwards.
                    return resultList;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
