/*
 * Stores and reads plan teams and their members by converting between the PlanTeamInfo and
 * ProjectMenber models and the PlanTeam and PlanTeamMenber entities, opening a new
 * SYLEROCarManagerEntities context for each call. Add, delete and modify wrap their SaveChanges
 * calls in a TransactionScope, so the steps of one call commit together or not at all. Reads load
 * the whole PlanInfoes, PlanTeamMenbers and StaffInfoes tables into lists and hand them to
 * ConverToProjectTeamInfo, which joins them in memory to fill plan names, members and staff names.
 * Every public method rethrows any exception unchanged.
 */
using System;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class PlanTeamService: IPlanTeamService
    {
        #region 

        /// <summary>
        /// DateTime.MinValue in CreatTime, StartDate or EndDate is treated as unset and replaced by
        /// the fixed default date built here; other dates pass through unchanged.
        /// </summary>
        private PlanTeam ConverToPlanTeam(PlanTeamInfo model)
        {
            return new PlanTeam()
            {
                CreatTime = model.CreatTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CreatTime,
                EndDate = model.EndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.EndDate,
                Name = model.Name,
                PlanId = model.PlanId,
                StartDate = model.StartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.StartDate,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id
            };
        }

        /// <summary>
        /// IsCharger becomes 1 for true and 0 for false. PlanTeamId is left unset, so every caller
        /// assigns it after conversion.
        /// </summary>
        private PlanTeamMenber ConverToTeamMenber(ProjectMenber model)
        {
            return new PlanTeamMenber()
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                IsCharger = model.IsCharger ? 1 : 0,
                StaffId = model.StaffId
            };
        }

        /// <summary>
        /// Null nullable columns come back as 0 or DateTime.MinValue, but a date stored as the
        /// default from ConverToPlanTeam is returned as that stored date, not as MinValue.
        /// </summary>
        private PlanTeamInfo ConverToProjectTeamInfo(PlanTeam model, List<PlanInfo> planInfos, List<PlanTeamMenber> planTeamMenbers, List<StaffInfo> staffInfos)
        {
            // The plan name is looked up in planInfos and is null when the team's plan is not
            // present there.
            string planName = planInfos.Where(p => p.Id == model.PlanId).Select(p => p.Name).FirstOrDefault();
            // Members belong to this team when their PlanTeamId equals the team's Id; the filter
            // runs over the preloaded list, not the database.
            var planteamMenbers = planTeamMenbers.Where(t => t.PlanTeamId == model.Id).ToList();
            PlanTeamInfo planTeamInfo = new PlanTeamInfo()
            {
               Extend = model.Extend ?? 0,
               ExtendEx = model.ExtendEx,
               Name = model.Name,
               Id = model.Id,
               PlanId = model.PlanId ?? 0,
               StartDate = model.StartDate ?? DateTime.MinValue,
               EndDate = model.EndDate ?? DateTime.MinValue,
               CreatTime = model.CreatTime ?? DateTime.MinValue,
            };
            foreach (var item in planteamMenbers)
            {
                planTeamInfo.ProjectMenbers.Add(ConverToProjectMenber(item, staffInfos));
            }
            return planTeamInfo;
        }

        /// <summary>
        /// Any IsCharger value other than 0 reads as true. StaffId must have a value, since .Value
        /// throws when it is null; an unknown staff Id yields an empty StaffName rather than an
        /// error.
        /// </summary>
        private ProjectMenber ConverToProjectMenber(PlanTeamMenber model, List<StaffInfo> staffInfos)
        {
            var staffInfo = staffInfos.FirstOrDefault(s => s.Id == model.StaffId);
            return new ProjectMenber
            {
               Id = model.Id,
               IsCharger = model.IsCharger == 0 ? false : true,
               StaffId = model.StaffId.Value,
               StaffName = staffInfo == null ? "" : staffInfo.Name
            };
        }

        #endregion
        /// <summary>
        /// 添加团队
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool AddPlanTeamInfo(PlanTeamInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (TransactionScope ts = new TransactionScope())
                    {
                        // The creation time is always the server's current time; any value the
                        // caller set is overwritten.
                        model.CreatTime = DateTime.Now;
                        // The team is saved on its own before any member, so the database has
                        // assigned planTeam.Id by the time the members need it.
                        var planTeam = db.PlanTeams.Add(ConverToPlanTeam(model));
                        int result = db.SaveChanges();
                        // The team just saved carries its database-assigned Id, which becomes the
                        // PlanTeamId of every member.

                        //批量添加团队成员
                        model.ProjectMenbers.ForEach(m => {
                            var teamMenber = ConverToTeamMenber(m);
                            teamMenber.PlanTeamId = planTeam.Id;
                            db.PlanTeamMenbers.Add(teamMenber);
                            // Each member is saved separately, so result ends up holding the count
                            // from the last save only; for example with two members it is 1, and
                            // with no members it stays the count from the team save.
                            result = db.SaveChanges();
                        });

                        // When members are given, the plan with model.PlanId must exist, since its
                        // status fields are written without a null check.
                        var planInfo = db.PlanInfoes.FirstOrDefault(p => p.Id == model.PlanId);
                        if (model.ProjectMenbers.Count() != 0)
                        {
                            // Both Status and CurrentStatus are set to 5, and only when the team
                            // has at least one member.
                            planInfo.CurrentStatus = planInfo.Status = 5;
                        }

                        db.SaveChanges();
                        // Complete must run before the scope is disposed; otherwise the team,
                        // member and plan saves above are all rolled back.
                        ts.Complete();
                        return result > 0 ? true : false;

                    }
                }
            }
            catch
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
        /// <summary>
        /// 删除团队
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeletePlanTeamInfo(List<PlanTeamInfo> models)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (TransactionScope ts = new TransactionScope())
                    {
                        // Only members listed in each model's ProjectMenbers are removed; rows of
                        // the team not in that list are left in place.
                        foreach (var model in models)
                        {
                            model.ProjectMenbers.ForEach(m => {
                                // Each listed member Id and each team Id must exist in the
                                // database for Remove to get an entity.
                                var teamMenber = db.PlanTeamMenbers.FirstOrDefault(tm => tm.Id == m.Id);
                                db.PlanTeamMenbers.Remove(teamMenber);
                            });
                            var team = db.PlanTeams.FirstOrDefault(t => t.Id == model.Id);
                            db.PlanTeams.Remove(team);

                        }

                        // One SaveChanges covers the whole batch, so result counts every deleted
                        // row; for example one team with two members gives 3, and an empty models
                        // list gives 0 and so false.
                        int result = db.SaveChanges();
                        ts.Complete();
                        return result > 0 ? true : false;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 根据ID查找团队（不包括附件）
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PlanTeamInfo GetPlanTeamInfoById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // model is null when no team has this Id, and the conversion then fails on it,
                    // so the Id must exist.
                    var model = db.PlanTeams.FirstOrDefault(p => p.Id == id);
                    return ConverToProjectTeamInfo(model, db.PlanInfoes.ToList(),db.PlanTeamMenbers.ToList(), db.StaffInfoes.ToList());
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 条件查询分页团队信息（不包括附件）
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model">包含名称或方案Id</param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<PlanTeamInfo> GetPlanTeamInfosByPage(int pageIndex, int pageSize, PlanTeamInfo model, out int totle)
        {
            try
            {
                List<PlanTeamInfo> result = new List<PlanTeamInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The Id > 0 condition gives a query to which the optional filters are
                    // appended.
                    var temp = db.PlanTeams.Where(p => p.Id > 0);
                    // Name must match exactly here, unlike the key overload, which matches any
                    // substring.
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        temp = temp.Where(p => p.Name.Equals(model.Name));
                    }
                    // A PlanId of 0 or less means no plan filter.
                    if (model.PlanId > 0)
                    {
                        temp = temp.Where(p => p.PlanId == model.PlanId);
                    }

                    // The total is counted after filtering but before paging, so it covers every
                    // matching team.
                    totle = temp.Count();
                    // pageIndex starts at 1 and pages are ordered newest Id first; for example
                    // pageIndex 3 and pageSize 10 skips 20 rows and takes rows 21 to 30.
                    temp = temp.OrderByDescending(p => p.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    var planInfos = db.PlanInfoes.ToList();
                    var planTeamMenbers = db.PlanTeamMenbers.ToList();
                    var staffInfos = db.StaffInfoes.ToList();
                    // The paged query runs here, while the context is still open.
                    foreach (var item in temp)
                    {
                        result.Add(ConverToProjectTeamInfo(item, planInfos, planTeamMenbers, staffInfos));
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 条件查询分页团队信息（不包括附件）
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="key"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<PlanTeamInfo> GetPlanTeamInfosByPage(int pageIndex, int pageSize,string key, out int totle)
        {
            try
            {
                List<PlanTeamInfo> result = new List<PlanTeamInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    var temp = db.PlanTeams.Where(p => p.Id > 0);
                    if (!string.IsNullOrEmpty(key))
                    {
                        // A team matches when its name contains key anywhere; an empty or null key
                        // matches all teams.
                        temp = temp.Where(p => p.Name.Contains(key));
                    }

                    totle = temp.Count();
                    // Paging and the total work as in the overload above.
                    temp = temp.OrderByDescending(p => p.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    var planInfos = db.PlanInfoes.ToList();
                    var planTeamMenbers = db.PlanTeamMenbers.ToList();
                    var staffInfos = db.StaffInfoes.ToList();
                    foreach (var item in temp)
                    {
                        result.Add(ConverToProjectTeamInfo(item, planInfos, planTeamMenbers, staffInfos));
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 检测方案是否已有团队
        /// </summary>
        /// <param name="planId"></param>
        /// <returns></returns>
        public bool IsHaveTeamOfPlan(int planId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Any team linked to the plan, with or without members, makes this true.
                    var team = db.PlanTeams.FirstOrDefault(p => p.PlanId == planId);
                    return team == null ? false : true;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改团队
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModifyPlanTeamInfo(PlanTeamInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (TransactionScope ts = new TransactionScope())
                    {
                        // The team must exist; its CreatTime is kept, while the other fields take
                        // the model's values.
                        var planTeam = db.PlanTeams.FirstOrDefault(t => t.Id == model.Id);
                        planTeam.Name = model.Name;
                        planTeam.Extend = model.Extend;
                        planTeam.ExtendEx = model.ExtendEx;
                        planTeam.PlanId = model.PlanId;
                        planTeam.StartDate = model.StartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.StartDate;
                        planTeam.EndDate = model.EndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.EndDate;

                        //批量移除团队成员
                        var planMenber = db.PlanTeamMenbers.Where(t => t.PlanTeamId == planTeam.Id);
                        // All existing members of the team are deleted and saved first, then the
                        // model's list is added back, so the team ends up with exactly the members
                        // in model.ProjectMenbers.
                        db.PlanTeamMenbers.RemoveRange(planMenber);
                        db.SaveChanges();
                        //批量添加团队成员
                        model.ProjectMenbers.ForEach(m => {
                            var teamMenber = ConverToTeamMenber(m);
                            teamMenber.PlanTeamId = planTeam.Id;
                            db.PlanTeamMenbers.Add(teamMenber);                           
                        });

                        int result = db.SaveChanges();
                        ts.Complete();
                        // SaveChanges never returns a negative count, so any call that reaches
                        // here returns true; failures show up only as exceptions.
                        return result >= 0 ? true : false;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
