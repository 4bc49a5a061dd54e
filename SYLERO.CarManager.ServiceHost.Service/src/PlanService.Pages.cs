/*
 * Lists plan records one page at a time for three kinds of listing: by the caller's rights plus
 * field filters, by the caller's rights plus a keyword, or by plans whose team the staff member
 * leads. Each method narrows an Entity Framework query over PlanInfoes and stores the full match
 * count in totle before paging. It then loads the staff, platform car config and project tables
 * into memory and maps each row of the page through ConverToResPlanInfo. Pages are 1-based and
 * ordered by Status, and each call opens its own context, which is disposed when the method
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Common.Extension;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 车辆项目计划
    /// </summary>
    public partial class PlanService : IPlanService
    {

        /// <summary>
        /// 根据条件获取首页A2车辆项目计划列表
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">单页显示数</param>
        /// <param name="model">计划</param> 
        /// <param name="totle">总数</param>
        /// <returns>list</returns>
        public IEnumerable<ResPlanInfo> GetPlanInfosByPage(int pageIndex, int pageSize, ResPlanInfo model,out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The always-true Id filter turns the set into an IQueryable that the later
                    // Where calls can extend; nothing runs against the database until Count or
                    // ToList.
                    var queryModel = db.PlanInfoes.Where(cp => cp.Id > 0);

                    #region 判断权限
                    // A LoginStaffId of zero or less skips the rights check, so every plan stays
                    // in the query.
                    if (model.LoginStaffId > 0)
                    {
                        // Links the login account to the staff record by staff number and picks
                        // the row whose staff Id is the caller's.
                        var login = (from u in db.UserInfoes
                                     join s in db.StaffInfoes
                                     on u.StaffNo equals s.No
                                     select new
                                     {
                                         RepairRight = u.RepairRight,
                                         Id = s.Id
                                     }).FirstOrDefault(s => s.Id == model.LoginStaffId);

                        // RepairRight is stored as text, and each right is tested by looking for
                        // its numeric enum code within that text. A caller with none of the three
                        // rights sees only the plans they applied for. A caller with any of them
                        // also sees every plan whose Status is above 1.
                        if (!(login.RepairRight.Contains(((int)RepairRight.创建计划).ToString())
                            || login.RepairRight.Contains(((int)RepairRight.配置计划).ToString())
                            || login.RepairRight.Contains(((int)RepairRight.确认闭环).ToString())))
                        {
                            queryModel = queryModel.Where(p => p.AplicationId == model.LoginStaffId);
                        }
                        else
                        {
                            queryModel = queryModel.Where(p => p.AplicationId == model.LoginStaffId || p.Status > 1);
                        }
                    }
                    #endregion

                    #region 查询条件
                    // Name and No filters use exact equality here, not substring matching; an
                    // empty or null value adds no filter.
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        queryModel = queryModel.Where(cp => cp.Name == model.Name);
                    }
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        queryModel = queryModel.Where(cp => cp.No == model.No);
                    }
                    if (model.PlatformCarConfigId > 0)
                    {
                        queryModel = queryModel.Where(cp => cp.PlatformCarConfigId == model.PlatformCarConfigId);
                    }
                    if (model.AplicationId > 0)
                    {
                        queryModel = queryModel.Where(cp => cp.AplicationId == model.AplicationId);
                    }
                    if (model.ApproveId > 0)
                    {
                        queryModel = queryModel.Where(cp => cp.ApproveId == model.ApproveId);
                    }
                    if (model.ProjectId > 0)
                    {
                        queryModel = queryModel.Where(cp => cp.ProjectId == model.ProjectId);
                    }
                    // Type and Status use zero as "not set", so a caller cannot filter for a value
                    // whose code is zero.
                    if (model.Type != 0)
                    {
                        queryModel = queryModel.Where(cp => cp.Type == (int)model.Type);
                    }
                    if ((int)model.Status > 0)
                    {
                        queryModel = queryModel.Where(cp => cp.Status == (int)model.Status);
                    }
                    // DateTime.MinValue means no date was given; otherwise the bounds come from
                    // the ToStartDateTime and ToEndDateTime extensions, and both ends are
                    // inclusive.
                    if (model.CreatDate != DateTime.MinValue)
                    {
                        var startDate = model.CreatDate.ToStartDateTime();
                        var endDate = model.CreatDate.ToEndDateTime();
                        queryModel = queryModel.Where(cp => cp.CreatDate >= startDate && cp.CreatDate <= endDate);
                    }
                    // The count is taken after every filter but before paging, so totle is the
                    // full number of matches and not the page size.
                    totle = queryModel.Count();

                    #endregion

                    var results = new List<ResPlanInfo>();

                    // These three tables are read in full on every call, so they can serve as
                    // in-memory lookups for each converted row.
                    var staffInfos = db.StaffInfoes.ToList();
                    var platcarConfig = db.PlatformCarInfoConfigs.ToList();
                    var projects = db.ProjectManagements.ToList();

                    // OrderBy must come before Skip, because LINQ to Entities rejects Skip on an
                    // unordered query. For example, pageIndex 3 with pageSize 10 skips 20 rows and
                    // returns rows 21 to 30. Rows with the same Status have no set order, so they
                    // may shift between pages.
                    queryModel
                        .OrderBy(cp => cp.Status)
                        .Skip(pageSize * (pageIndex - 1))
                        .Take(pageSize)
                        .ToList()
                        .ForEach(p =>
                        {
                            results.Add(ConverToResPlanInfo(p, staffInfos, platcarConfig, projects));
                        });
                    return results;
                }
            }
            catch
            {
                // The bare throw rethrows the exception with its stack trace intact; the catch
                // does no handling of its own.
                throw;
            }
        }


        /// <summary>
        /// 根据条件获取首页A2车辆项目计划列表
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">单页显示数</param>
        /// <param name="key">关键字</param> 
        /// <param name="staffId">员工</param> 
        /// <param name="totle">总数</param>
        /// <returns>list</returns>
        public IEnumerable<ResPlanInfo> GetPlanInfosByPage(int pageIndex, int pageSize,string key,int staffId, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var queryModel = db.PlanInfoes.Where(cp => cp.Id > 0);

                    #region 判断权限
                    // Applies the same rights rule as the field-filter overload, taking the staff
                    // Id directly and not from a model.
                    if (staffId > 0)
                    {
                        var login = (from u in db.UserInfoes
                                     join s in db.StaffInfoes
                                     on u.StaffNo equals s.No
                                     select new
                                     {
                                         RepairRight = u.RepairRight,
                                         Id = s.Id
                                     }).FirstOrDefault(s => s.Id == staffId);

                        if (!(login.RepairRight.Contains(((int)RepairRight.创建计划).ToString())
                            || login.RepairRight.Contains(((int)RepairRight.配置计划).ToString())
                            || login.RepairRight.Contains(((int)RepairRight.确认闭环).ToString())))
                        {
                            queryModel = queryModel.Where(p => p.AplicationId == staffId);
                        }
                        else
                        {
                            queryModel = queryModel.Where(p => p.AplicationId == staffId || p.Status > 1);
                        }
                    }
                    #endregion

                    #region 查询条件
                    // The keyword is matched as a substring of either Name or No, so one key can
                    // hit both fields.
                    if (!string.IsNullOrEmpty(key))
                    {
                        queryModel = queryModel.Where(cp => cp.Name.Contains(key) || cp.No.Contains(key));
                    }
                    totle = queryModel.Count();

                    #endregion

                    var results = new List<ResPlanInfo>();

                    var staffInfos = db.StaffInfoes.ToList();
                    var platcarConfig = db.PlatformCarInfoConfigs.ToList();
                    var projects = db.ProjectManagements.ToList();

                    queryModel
                        .OrderBy(cp => cp.Status)
                        .Skip(pageSize * (pageIndex - 1))
                        .Take(pageSize)
                        .ToList()
                        .ForEach(p =>
                        {
                            results.Add(ConverToResPlanInfo(p, staffInfos, platcarConfig, projects));
                        });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 根据条件获取首页A2车辆项目计划列表
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">单页显示数</param>
        /// <param name="key">关键字</param> 
        /// <param name="staffId">负责人</param> 
        /// <param name="totle">总数</param>
        /// <returns>list</returns>
        public IEnumerable<ResPlanInfo> GetPlanInfosOfChagerByPage(int pageIndex, int pageSize, string key, int staffId, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Pairs each plan with each of its teams, so a plan with several teams yields
                    // several rows, and a plan with no team is dropped.
                    var queryModel = from plan in db.PlanInfoes
                                     join team in db.PlanTeams
                                     on plan.Id equals team.PlanId
                                     select new
                                     {
                                         plan,
                                         teamId = team.Id
                                     };
                    // Widens each plan-team pair to one row per team member; the filter below then
                    // keeps the wanted members.
                    var menbers = from planTeam in queryModel
                                  join menber in db.PlanTeamMenbers
                                  on planTeam.teamId equals menber.PlanTeamId
                                  select new
                                  {
                                     planTeam,
                                     menber
                                  };
                    // Keeps rows where the given staff member is a team's charger (IsCharger equal
                    // to 1) and the plan's status is at or past PlanState.InMinning. No rights
                    // check is applied and staffId is not tested for being positive.
                    menbers=menbers.Where(cp => cp.menber.StaffId == staffId && cp.menber.IsCharger == 1&& cp.planTeam.plan.Status>=(int)PlanState.InMinning);
                    #region 查询条件
                    if (!string.IsNullOrEmpty(key))
                    {
                        menbers = menbers.Where(cp => cp.planTeam.plan.Name.Contains(key) || cp.planTeam.plan.No.Contains(key));
                    }
                    // Counts joined rows, not distinct plans, so a plan where this staff member
                    // leads two teams adds two to totle.
                    totle = menbers.Count();

                    #endregion

                    var results = new List<ResPlanInfo>();

                    var staffInfos = db.StaffInfoes.ToList();
                    var platcarConfig = db.PlatformCarInfoConfigs.ToList();
                    var projects = db.ProjectManagements.ToList();

                    // Paging and ordering work as in the other overloads, but they act on joined
                    // rows, so the same plan can appear more than once on a page.
                    menbers
                        .OrderBy(cp => cp.planTeam.plan.Status)
                        .Skip(pageSize * (pageIndex - 1))
                        .Take(pageSize)
                        .ToList()
                        .ForEach(p =>
                        {
                            // Only the plan part of each joined row is converted; the team and
                            // member data are discarded.
                            results.Add(ConverToResPlanInfo(p.planTeam.plan, staffInfos, platcarConfig, projects));
                        });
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
