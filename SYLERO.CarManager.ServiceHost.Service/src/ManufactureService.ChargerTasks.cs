/*
 * Lists one page of production tasks for which a given staff member is the charger (IsCharger ==
 * 1) in a project team. A chain of inner joins links each production system to its system name,
 * production, project, project teams, team members and tasks. Optional system, status and keyword
 * filters are added before the query runs. Each matching row is converted to a ResProductionTask
 * in memory, with project and production names copied onto it. Rows are then counted, sorted by
 * sortId and paged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ManufactureService : IManufactureService
    {
        #region 门店财务查询

        /// <summary>
        /// 根据执行人获取任务
        /// </summary>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="staffId">执行人</param>
        /// <param name="systemId">系统</param>
        /// <param name="status">状态</param>
        /// <param name="keyword">作业活动</param>
        /// <returns>返回执行人任务</returns>
        public IEnumerable<ResProductionTask> GetProductionTasksByCharger(int pageIndex, int pageSize, int staffId, int systemId, ProductStatusEnum status, string keyword, out int totle)
        {
            try
            {
                List<ResProductionTask> resTaskList = new List<ResProductionTask>();
                using (var entity = new SYLEROCarManagerEntities())
                {
                    // The query is deferred and runs only when enumerated at the foreach. Each
                    // step is an inner join, so a task is dropped if any link in the chain has no
                    // match. A task is repeated once for each qualifying membership row, for
                    // example if the staff member is charger in two teams on the same system.
                    // ProductionName is filled from the system name, not from the production's own
                    // name.
                    var sql =
                    (from ps in entity.ProductionSystems
                     join s in entity.SystemInfoes on ps.SystemId equals s.Id
                     select new
                     {
                         ps.ProductionId,
                         SystemName = s.Name,
                         ps.Id
                     })
                    .Join(
                     entity.ProductionInfoes,
                     s => s.ProductionId,
                     p => p.Id,
                     (s, p) => new
                     {
                         s,
                         ProjectId = p.ProjectId,
                         ProductionName = s.SystemName,
                         ProjectName = p.Name
                     })
                    .Join(
                    entity.ProjectManagements,
                    p => p.ProjectId,
                    pro => pro.Id,
                    (p, pro) => new
                    {
                        p.s.Id,
                        p.s.ProductionId,
                        Concludingdate = pro.Concludingdate,
                        p.ProductionName,
                        p.ProjectName

                    }).Join(
                    entity.ProjectTeams, s => s.Id, t => t.SystemId,
                    (s, t) => new
                    {
                        SystemId = s.Id,
                        s.ProductionId,
                        TeamId = t.Id,
                        s.Concludingdate,
                        s.ProjectName,
                        s.ProductionName,
                    }).Join(
                    entity.TeamMenbers, st => st.TeamId, m => m.ProjectTeamId,
                    (st, m) => new
                    {
                        st.SystemId,
                        st.ProductionId,
                        m.StaffId,
                        m.IsCharger,
                        st.Concludingdate,
                        st.ProductionName,
                        st.ProjectName
                    })
                    .Join(entity.ProductionTasks, i => i.SystemId, t => t.ProductionSystemId,
                    (i, t) => new
                        {
                            i.SystemId,
                            i.ProjectName,
                            i.ProductionName,
                            i.ProductionId,
                            t,
                            i.StaffId,
                            i.IsCharger
                        }).Where(t => t.t.IsDelete != 1).Where(p => p.StaffId == staffId && p.IsCharger == 1);

                    // A systemId of zero or less means every system; only positive values filter.
                    if (systemId > 0)
                    {
                        sql = sql.Where(i => i.SystemId == systemId);
                    }
                    // ProductStatusEnum.All skips the status filter. Any other value is compared
                    // as its integer against ProductStatus.
                    if (status != ProductStatusEnum.All)
                    {
                        sql = sql.Where(t => t.t.ProductStatus == (int)status);
                    }
                    // Null or empty keyword skips the filter; otherwise a task matches when its
                    // Name contains the keyword.
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        sql = sql.Where(t => t.t.Name.Contains(keyword));
                    }
                    // Both tables are read in full into memory while the context is still open and
                    // handed to the converter for every row. The converter is called once per row,
                    // so the reads are done once, before the loop.
                    var tasklist = entity.ProjectTeams.ToList();
                    var tasklistEx = entity.ProductionTaskImages.ToList();
                    // Enumerating here sends the composed query to the database; all filtering
                    // above it happens there, and everything below happens in memory.
                    foreach (var item in sql)
                    {
                        ResProductionTask resTask = ConverToResProductionTask(item.t, tasklist, tasklistEx);
                        resTask.ProjecName = item.ProjectName;
                        resTask.ProductName = item.ProductionName;
                        resTaskList.Add(resTask);

                    }
                    // totle counts every converted row before paging, duplicates included, so it
                    // is the full match count rather than the page size.
                    totle = resTaskList.Count();
                    // Sorting has to wait until here because sortId exists only on the converted
                    // objects. Pages are 1-based: pageIndex 2 with pageSize 10 skips 10 rows and
                    // takes the next 10. A pageIndex of 1 or less makes the Skip count zero or
                    // negative, which Enumerable.Skip treats as skipping nothing.
                    resTaskList = (from p in resTaskList orderby p.sortId select p).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    return resTaskList;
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
