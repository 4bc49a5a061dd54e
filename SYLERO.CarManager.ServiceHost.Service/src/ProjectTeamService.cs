/*
 * Stores and reads project teams and their members through an Entity Framework context, converting
 * between the ProjectTeam and TeamMenber database entities and the ProjectTeamInfo and
 * ProjectMenber models. Each public method opens its own SYLEROCarManagerEntities context. The
 * writes that touch several rows run inside a TransactionScope that commits only when Complete is
 * reached. The paged queries build a filtered query, count it into totle, then fetch one page in
 * descending id order. Each row then passes through ConverToProjectTeamInfo, which opens further
 * contexts to look up production and staff names and reads project names from
 * Session.Instance.AllProjectInfos.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Common;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// Implements IProjectTeamService and holds no fields, so each call works only from its
    /// arguments and the contexts it creates.
    /// </summary>
    public class ProjectTeamService:IProjectTeamService
    {

        public bool AddProjectTeam(ProjectTeamInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The scope is opened before any SaveChanges, so the connection used by the
                    // saves joins it; leaving the block without Complete, as when a save throws,
                    // rolls back the team and every member saved so far.
                    using (TransactionScope ts = new TransactionScope())
                    {
                        int result;
                        // The creation time is stamped on the incoming model, so the caller's
                        // object also carries it after the call, and ConverToProjectTeam copies it
                        // into the entity.
                        model.CreatTime = DateTime.Now;
                        var projectTeam = db.ProjectTeams.Add(this.ConverToProjectTeam(model));
                        // The team must be saved before its members so that its database id exists
                        // for each member's ProjectTeamId.
                        result = db.SaveChanges();
                        // The new team's id is read back from the added entity, which the save
                        // fills in with the id the database assigned.
                        model.ProjectMenbers.ForEach(m =>
                        {
                            TeamMenber teamMenber = this.ConverToTeamMenber(m);
                            teamMenber.ProjectTeamId = projectTeam.Id;
                            db.TeamMenbers.Add(teamMenber);
                            // Each member is saved on its own and result is overwritten each time.
                            // With members, the return value reflects the last member's save; with
                            // an empty list, result keeps the count from the team save.
                            result = db.SaveChanges();
                        });
                        db.SaveChanges();
                        ts.Complete();   // 完成创建事务 
                        return result > 0;
                    } // transaction 在这里被dispose 
                }
            }
            catch
            {
                throw;
            }
        }
        public bool ModifyProjectTeam(ProjectTeamInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    using (TransactionScope ts = new TransactionScope())
                    {
                        // The team is looked up by id and its fields are overwritten from the
                        // model; CreatTime is not among them, so the stored creation time is kept.
                        var projectTeam = db.ProjectTeams.FirstOrDefault(t => t.Id == model.Id);
                        projectTeam.Name = model.GroupName;
                        projectTeam.Extend = model.Extend;
                        projectTeam.ExtendEx = model.ExtendEx;
                        projectTeam.ProductionId = model.ProductionId;
                        projectTeam.ProjectId = model.ProjectId;
                        projectTeam.Status = (int)model.Status;
                        projectTeam.SystemId = model.SystemId;
                        projectTeam.Type = model.Type;
                        projectTeam.StartDate = model.StartDate;
                        projectTeam.EndDate = model.EndDate;
                        // Members are replaced rather than merged. Every current member row of the
                        // team is deleted, and this save writes both the deletions and the field
                        // edits before the model's members are added again as new rows.
                        db.TeamMenbers.RemoveRange(projectTeam.TeamMenbers);
                        db.SaveChanges();
                        model.ProjectMenbers.ForEach(m =>
                        {
                            TeamMenber teamMenber = this.ConverToTeamMenber(m);
                            teamMenber.ProjectTeamId = projectTeam.Id;
                            db.TeamMenbers.Add(teamMenber);
                        });

                        // result counts only the rows written by this last save, that is, the
                        // re-added members; with an empty member list it is 0 and false is
                        // returned, while the earlier save has already stored the team edits.
                        int result = db.SaveChanges();
                        ts.Complete();   // 完成创建事务 
                        return result > 0;
                    } // transaction 在这里被dispose 
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 修改团队成员信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModifyTeamMenber(ProjectMenber model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Only the two flags change, each stored as 1 or 0; no transaction is used for
                    // this single-row write.
                    var teamMenber = db.TeamMenbers.FirstOrDefault(t => t.Id == model.Id);
                    teamMenber.IsCharger = model.IsCharger ? 1 : 0;
                    teamMenber.SuerOK = model.SuerOK ? 1 : 0;
                    int result = db.SaveChanges();
                    return result > 0;
                }
            }
            catch
            {
                throw;
            }
        }
        public bool DeleteProjectTeam(List<ProjectTeamInfo> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    using (TransactionScope ts = new TransactionScope())
                    {
                        foreach (var model in models)
                        {
                            // Member rows are found by the ids listed in each model's
                            // ProjectMenbers, not by querying the team, so only those members are
                            // removed before the team itself.
                            model.ProjectMenbers.ForEach(m =>
                            {
                                TeamMenber teamMenber = db.TeamMenbers.FirstOrDefault(tm => tm.Id == m.Id);
                                db.TeamMenbers.Remove(teamMenber);
                            });

                            var projectTeam = db.ProjectTeams.FirstOrDefault(t => t.Id == model.Id);
                            db.ProjectTeams.Remove(projectTeam);
                        }
                        // One save writes every removal for all teams in the list; an empty list
                        // gives 0 and a false result.
                        int result = db.SaveChanges();

                        ts.Complete();   // 完成创建事务 
                        return result > 0;
                    } // transaction 在这里被dispose 
                }
            }
            catch
            {
                throw;
            }
        }
        public IEnumerable<ProjectTeamInfo> GetProjectTeamInfosByPage(int pageIndex, int pageSize, ProjectTeamInfo model, out int totle)
        {
            try
            {
                List<ProjectTeamInfo> list = new List<ProjectTeamInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Id > 0 starts a query that the optional filters below narrow one by one;
                    // each filter is skipped when its value is empty or not positive.
                    var records = db.ProjectTeams.Where(p => p.Id > 0);
                    if (!string.IsNullOrEmpty(model.GroupName))
                    {
                        // The name filter here is an exact match, unlike the key overload, which
                        // matches by Contains.
                        records = records.Where(p => p.Name.Equals(model.GroupName));
                    }
                    if (model.ProductionId > 0)
                    {
                        records = records.Where(p => p.ProductionId == model.ProductionId);
                    }
                    if (model.ProjectId > 0)
                    {
                        records = records.Where(p => p.ProjectId == model.ProjectId);
                    }
                    if (model.SystemId > 0)
                    {
                        records = records.Where(p => p.SystemId == model.SystemId);
                    }
                    // The status filter applies unless the status, cast to int, equals 0xFFFFFF.
                    if ((int)model.Status != 0xFFFFFF)
                    {
                        records = records.Where(p => p.Status == (int)model.Status);
                    }
                    // The total is counted on the filtered query before paging, so it covers all
                    // matching teams, not just the returned page.
                    totle = records.Count();
                    // pageIndex is 1-based. For example, pageIndex 3 with pageSize 10 skips 20
                    // rows and returns rows 21 to 30, ordered newest id first.
                    records = records.OrderByDescending(p => p.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    // Enumerating runs the page query, and each row is converted while this
                    // context is still open.
                    foreach (var item in records)
                    {
                        list.Add(ConverToProjectTeamInfo(item));
                    }
                    return list;
                }
            }
            catch
            {
                throw;
            }
        }
        public IEnumerable<ProjectTeamInfo> GetProjectTeamInfosByPage(int pageIndex, int pageSize, string key, out int totle)
        {
            try
            {
                List<ProjectTeamInfo> list = new List<ProjectTeamInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var records = db.ProjectTeams.Where(p => p.Id > 0);
                    if (!string.IsNullOrEmpty(key))
                    {
                        // The key matches any team whose name contains it; an empty or null key
                        // returns all teams, paged.
                        records = records.Where(p => p.Name.Contains(key));
                    }
                    totle = records.Count();
                    records = records.OrderByDescending(p => p.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    foreach (var item in records)
                    {
                        list.Add(ConverToProjectTeamInfo(item));
                    }
                    return list;
                }
            }
            catch
            {
                throw;
            }
        }
        public IEnumerable<ProjectTeamInfo> GetProjectTeamInfosByproductionId(int pageIndex, int pageSize, int productionId, out int totle)
        {
            try
            {
                List<ProjectTeamInfo> list = new List<ProjectTeamInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The production filter is always applied, with no check that the id is
                    // positive.
                    var records = db.ProjectTeams.Where(p => p.ProductionId == productionId);
                    totle = records.Count();
                    records = records.OrderByDescending(p => p.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    foreach (var item in records)
                    {
                        list.Add(ConverToProjectTeamInfo(item));
                    }
                    return list;
                }
            }
            catch
            {
                throw;
            }
        }
        public IEnumerable<ProjectTeamInfo> GetProjectTeamInfosSystemId(int pageIndex, int pageSize, int systemId, out int totle)
        {
            try
            {
                List<ProjectTeamInfo> list = new List<ProjectTeamInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var records = db.ProjectTeams.Where(p => p.Id > 0);
                    // A systemId of zero or less applies no system filter and returns all teams,
                    // paged.
                    if (systemId > 0)
                    {
                        records = records.Where(p => p.SystemId == systemId);
                    }
                    totle = records.Count();
                    records = records.OrderByDescending(p => p.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    foreach (var item in records)
                    {
                        list.Add(ConverToProjectTeamInfo(item));
                    }
                    return list;
                }
            }
            catch
            {
                throw;
            }
        }
        public bool IsHaveTeamOfSystem(int productionId, int systemId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Returns true when at least one team has both the given production id and the
                    // given system id.
                    return null != db.ProjectTeams.FirstOrDefault(p => p.ProductionId == productionId && p.SystemId == systemId) ? true : false;
                }
            }
            catch
            {
                throw;
            }
        }

        public ProjectTeamInfo GetProjectTeamInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // FirstOrDefault gives null when no team has the id, and the result is passed
                    // straight to the converter.
                    var model = db.ProjectTeams.FirstOrDefault(p => p.Id == id);
                    return ConverToProjectTeamInfo(model);
                }
            }
            catch
            {
                throw;
            }
        }
        #region converToModel

        /// <summary>
        /// 把ProjectTeamInfo实体对象转换成ProjectTeam的数据实体对象
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ProjectTeam ConverToProjectTeam(ProjectTeamInfo model)
        {
            // Maps GroupName to Name and casts the status enum to its int value. Members are not
            // copied here; callers add them as separate TeamMenber rows.
            return new ProjectTeam
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                Name = model.GroupName,
                ProductionId = model.ProductionId,
                ProjectId = model.ProjectId,
                Status = (int)model.Status,
                SystemId = model.SystemId,
                Type = model.Type,
                StartDate = model.StartDate,
                EndDate = model.EndDate,
                CreatTime = model.CreatTime
            };
        }
        /// <summary>
        /// 把ProjectTeam数据实体对象转换成ProjectTeamInfo实体对象
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ProjectTeamInfo ConverToProjectTeamInfo(ProjectTeam model)
        {
            string productionName = "";
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                // The production name comes from a separate context opened for each conversion, so
                // every converted team costs its own lookup.
                productionName = db.ProductionInfoes.FirstOrDefault(p => p.Id == model.ProductionId).Name;
            }
            // Project names come from Session.Instance.AllProjectInfos rather than the database;
            // when no project matches, the name is an empty string.
            var project = Session.Instance.AllProjectInfos.FirstOrDefault(p => p.Id == model.ProjectId);
            // Empty nullable dates become DateTime.MinValue, and the stored columns are cast back
            // to the model's int and enum types.
            ProjectTeamInfo projectTeamInfo = new ProjectTeamInfo
            {
                Extend = (int)model.Extend,
                ExtendEx = model.ExtendEx,
                GroupName = model.Name,
                Id = model.Id,
                ProductionId = (int)model.ProductionId,
                ProductionName = productionName,
                ProjectId = model.ProjectId,
                ProjectName = project == null ? "" : project.ProjectName,
                Status = (ProductStatusEnum)model.Status,
                SystemId = (int)model.SystemId,
                Type = (int)model.Type,
                StartDate = model.StartDate != null ? model.StartDate.Value : DateTime.MinValue,
                EndDate = model.EndDate != null ? model.EndDate.Value : DateTime.MinValue,
                CreatTime = model.CreatTime != null ? model.CreatTime.Value : DateTime.MinValue,
            };
            // Members come from the entity's TeamMenbers collection and are each converted through
            // ConverToProjectMenber.
            foreach (var item in model.TeamMenbers)
            {
                projectTeamInfo.ProjectMenbers.Add(ConverToProjectMenber(item));
            }
            return projectTeamInfo;
        }
        /// <summary>
        ///  把TeamMenber数据实体对象转换成ProjectMenbers实体对象
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ProjectMenber ConverToProjectMenber(TeamMenber model)
        {
            // The staff name is looked up in a new context created for each member; a missing
            // staff row gives an empty name.
            var staffInfo = new SYLEROCarManagerEntities().StaffInfoes.FirstOrDefault(s => s.Id == model.StaffId);
            // The two flags are read differently. IsCharger is true for any nonzero value, but
            // SuerOK is true only for exactly 1, so a stored 2 gives IsCharger true and SuerOK
            // false.
            ProjectMenber m = new ProjectMenber
            {
                Id = model.Id,
                IsCharger = model.IsCharger == 0 ? false : true,
                StaffId = (int)model.StaffId,
                StaffName = staffInfo == null ? "" : staffInfo.Name,
                SuerOK = model.SuerOK == 1 ? true : false,
            };
            return m;
        }

        /// <summary>
        /// 把projectMenber数据实体对象转换成TeamMenber实体对象
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private TeamMenber ConverToTeamMenber(ProjectMenber model)
        {
            // ProjectTeamId is left unset here; AddProjectTeam and ModifyProjectTeam assign it
            // after conversion. SuerOK is not carried into the new row.
            return new TeamMenber
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                IsCharger = (bool)model.IsCharger ? 1 : 0,
                StaffId = (int)model.StaffId
            };
        }
        #endregion
    }
}
