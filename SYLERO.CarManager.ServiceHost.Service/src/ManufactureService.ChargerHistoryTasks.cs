/*
 * Lists the production tasks in systems where a given staff member is a team charger, for a single
 * page of results. It builds one deferred query, optionally narrows it by system and status, then
 * runs it once. Each result row goes through ConverToResProductionTask together with the team and
 * image tables already loaded into memory. The total count is taken before paging.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 生产管理接口；
    /// </summary>
    public partial class ManufactureService : IService.IManufactureService
    {
        #region 已完成制作任务列表
        /// <summary>
        ///  已完成制作任务列表；
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="staffId"></param>
        /// <param name="systemId"></param>
        /// <param name="status"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<ResProductionTask> GetHistoryProductionTasksByCharger(int pageIndex, int pageSize, int staffId, int systemId, ProductStatusEnum status, out int totle)
        {
            try
            {
                List<ResProductionTask> tasks = new List<ResProductionTask>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Chains system to production info, project, team, team member and task. Only
                    // rows for the given staff member with IsCharger equal to 1 are kept. Projects
                    // whose Concludingdate equals the fixed DateTime in the where clause are also
                    // left out. One row is produced per task.
                    var query = from s in db.ProductionSystems
                                join p in db.ProductionInfoes on s.ProductionId equals p.Id
                                select new { s, p.ProjectId } into p1
                                join pro in db.ProjectManagements
                                on p1.ProjectId equals pro.Id
                                select new { p1.s.Id, pro.Concludingdate } into p2
                                join t in db.ProjectTeams
                                on p2.Id equals t.SystemId
                                select new { SystemId = p2.Id, TeamId = t.Id, p2.Concludingdate } into st
                                join m in db.TeamMenbers
                                on st.TeamId equals m.ProjectTeamId
                                select new { st.SystemId, m.StaffId, m.IsCharger, st.Concludingdate } into c
                                where c.StaffId == staffId && c.IsCharger == 1 && c.Concludingdate != new DateTime(1900, 1, 1)
                                join i in db.ProductionTasks on c.SystemId equals i.ProductionSystemId
                                select new { SystemId = c.SystemId, t = i };
                    // A systemId of zero or less means every qualifying system is included.
                    if (systemId > 0)
                    {
                        query = query.Where(i => i.SystemId == systemId);
                    }
                    // The full team and image tables are read into memory once, so each task
                    // conversion looks them up without another database trip.
                    var _team = db.ProjectTeams.ToList();
                    var _img = db.ProductionTaskImages.ToList();

                    // NotInitiated serves as the "no status filter" value, so tasks in that status
                    // cannot be selected on their own.
                    if (status != ProductStatusEnum.NotInitiated)
                    {
                        query = query.Where(t => t.t.ProductStatus == (int)status);
                    }
                    // Enumerating here runs the query while the context is still open. The using
                    // block disposes it after the return.
                    foreach (var t in query)
                    {
                        tasks.Add(ConverToResProductionTask(t.t, _team, _img));
                    }
                    // totle holds the number of matches before paging, so a caller can work out
                    // the page count.
                    totle = tasks.Count();
                    // Sorting and paging happen in memory. For example, pageIndex 2 and pageSize
                    // 10 sort by sortId, skip 10 items and return the next 10.
                    tasks = tasks.OrderBy(p => p.sortId).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    return tasks;
                }
            }
            catch
            { throw; }
        }
        #endregion
    }
}
