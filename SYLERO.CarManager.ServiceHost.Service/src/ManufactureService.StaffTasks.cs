/*
 * Returns one page of a staff member's production tasks. A query joins each task to its production
 * system, the system info record, the production info record and the project, then filters by
 * charger, deleted flag, optional status and optional system. Each matching row is converted by
 * ConverToResProductionTask using project teams and task images loaded in full. The total is
 * counted before sorting and paging, which both run in memory.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{

    public partial class ManufactureService : IManufactureService
    {
        #region 获取工作列表
        /// <summary>
        /// 获取工作列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="staffId"></param>
        /// <param name="systemId"></param>
        /// <param name="status"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<ResProductionTask> GetProductionTasksByStaff(int pageIndex, int pageSize, int staffId, int systemId, ProductStatusEnum status, out int totle)
        {
            // Stays zero until the full count is known.
            totle = 0;
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    var datas = new List<ResProductionTask>();

                    // These are inner joins, so a task whose system, system info, production info
                    // or project row is missing never appears in the result.
                    var taskSystems = from t in context.ProductionTasks
                              join p in context.ProductionSystems
                              on t.ProductionSystemId equals p.Id
                              select new { t, ProductionId = p.ProductionId, SystemId = p.SystemId };
                    var pros = from ps in taskSystems
                               join s in context.SystemInfoes on ps.SystemId equals s.Id
                               select new { ps.t, ps.ProductionId, ProductionName = s.Name };

                    // ProductionName here holds the SystemInfo name, while ProjectName holds the
                    // ProductionInfo name. Both are copied onto the result below.
                    var productions = from t in pros
                               join prop in context.ProductionInfoes
                               on t.ProductionId equals prop.Id
                               select new { t.t, t.ProductionId, t.ProductionName, prop.ProjectId, ProjectName = prop.Name };

                    var projects = from t in productions
                             join pro in context.ProjectManagements
                             on t.ProjectId equals pro.Id
                             select new
                             {
                                 t.t,
                                 pro.Concludingdate,
                                 t.ProductionName,
                                 t.ProjectName
                             };

                    // The query is deferred: the optional filters below are added to it, and it
                    // runs against the database only when enumerated in the loop.
                    var query = projects
                        .Where(t => t.t.ChargerId == staffId && t.t.IsDelete != (int)ProductDeleteEnum.Deleted);

                    if (status != ProductStatusEnum.All)
                    {
                        query = query.Where(t => t.t.ProductStatus == (int)(status));
                    }
                    // A systemId of zero or less applies no system filter.
                    if (systemId > 0)
                    {
                        query = query.Where(s => s.t.ProductionSystemId == systemId);
                    }
                    // Whole tables are loaded once and searched per task, rather than queried per
                    // row.
                    var projectteams = context.ProjectTeams.ToList();
                    var productionTasks = context.ProductionTaskImages.ToList();
                    foreach (var item in query)
                    {
                        var product = ConverToResProductionTask(item.t, projectteams, productionTasks);
                        product.ProjecName = item.ProjectName;
                        product.ProductName = item.ProductionName;
                        datas.Add(product);
                    }
                    totle = datas.Count();
                    // With pageIndex 2 and pageSize 10, ten items are skipped and the next ten are
                    // returned.
                    datas = datas.OrderBy(t => { return t.sortId; }).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    return datas;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
