/*
 * Pages plan records for list screens and checks plan numbers. One method pages plans with status
 * 4 through 10, filtered by a keyword in name or number. Another pages distinct plans with status
 * 4 or above that have a task charged to a given staff member. Both load all staff, platform car
 * configs and projects once and pass them to ConverToResPlanInfo for each row on the page. Each
 * method opens and disposes its own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService
    {
        /// <summary>
        /// 获取审批通过(包含完成)的计划信息
        /// </summary>
        public IEnumerable<ResPlanInfo> GetPlanInfosByPageOfApproved(int pageIndex, int pageSize, string keyword, out int totle)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    // Status bounds are 4 inclusive to 11 exclusive.
                    var planInfos = context.PlanInfoes.Where(p => p.Status >= 4 && p.Status < 11);
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        planInfos = planInfos.Where(x => x.Name.Contains(keyword) || x.No.Contains(keyword));
                    }
                    // The count is taken after the keyword filter but before paging, so it covers
                    // all matching plans.
                    totle = planInfos.Count();
                    var results = new List<ResPlanInfo>();
                    var staffInfos = context.StaffInfoes.ToList();
                    var platcarConfigs = context.PlatformCarInfoConfigs.ToList();
                    var projects = context.ProjectManagements.ToList();
                    // pageIndex is 1-based, so pageIndex 3 with pageSize 10 skips 20 rows and
                    // takes rows 21 to 30, newest Id first.
                    planInfos.OrderByDescending(cp => cp.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p => results.Add(ConverToResPlanInfo(p, staffInfos, platcarConfigs, projects)));
                    return results;
                }
            }
            catch
            {
                // Exceptions are rethrown unchanged with their stack trace.
                throw;
            }
        }

        public IEnumerable<ResPlanInfo> GetPlanInfosOfTaskChagerByPage(int pageIndex, int pageSize, string key, int staffId, out int totle)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    // Joins each of the staff member's tasks to its group and then to the group's
                    // plan, so a plan with several such tasks appears once per task.
                    var planInfos = context.PlanTasks.Where(t => t.ChargerId == staffId).Join(context.PlanGroups, t => t.GroupId, pg => pg.Id, (t, pg) => new { pg = pg }).Join(context.PlanInfoes, pg => pg.pg.PlanId, p => p.Id, (pg, p) => new { Id = p.Id, p = p }).Where(q => q.p.Status >= 4);
                    if (!string.IsNullOrEmpty(key))
                    {
                        planInfos = planInfos.Where(cp => cp.p.Name.Contains(key) || cp.p.No.Contains(key));
                    }
                    var newPlans = new List<PlanInfo>();
                    // Removes duplicate plans by Id, keeping the first occurrence.
                    foreach (var p in planInfos)
                    {
                        if (newPlans.FirstOrDefault(re => re.Id == p.p.Id) == null)
                            newPlans.Add(p.p);
                    }
                    // This total counts distinct plans.
                    totle = newPlans.Count();
                    var results = new List<ResPlanInfo>();
                    var staffInfos = context.StaffInfoes.ToList();
                    var platcarConfigs = context.PlatformCarInfoConfigs.ToList();
                    var projects = context.ProjectManagements.ToList();
                    // Paging runs in memory after deduplication, and the stable status sort keeps
                    // query order among equal statuses.
                    newPlans.OrderBy(cp => cp.Status).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p => results.Add(ConverToResPlanInfo(p, staffInfos, platcarConfigs, projects)));
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 该编号是否存在
        /// </summary>
        public bool IsHavePlanInfoOfNo(string no)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    // Returns true when any plan's No equals the given number exactly.
                    return context.PlanInfoes.FirstOrDefault(c => c.No == no) != null ? true : false;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
