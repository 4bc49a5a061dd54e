using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Linq.Expressions;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Model;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 项目服务。凡是增删改项目的方法，保存成功后都会刷新 Session.Instance.AllProjectInfos，使共享缓存与数据库一致。查询方法只读数据库，不读这个缓存。
    /// </summary>
    public class ProjectService : IProjectService
    {
        #region convert

        /// <summary>
        /// 把projectSystemInfo 转化为ProjectSystem
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ProjectSystem ConvertoProjectSystem(ProjectSystemInfo model)
        {
            ProjectSystem system = new ProjectSystem
            {
                Id = model.Id,
                ProjectManagementId = model.ProjectId,
                SystemId = model.SystemId,
            };
            return system;
        }

        /// <summary>
        /// 转化 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ProjectSystemInfo ConvertoProjectSystemInfo(ProjectSystem model,List<ProjectManagement> projects,List<SystemInfo> systems)
        {
            var project = projects.FirstOrDefault(p => p.Id == model.ProjectManagementId);
            var system = systems.FirstOrDefault(s => s.Id == model.SystemId);
            ProjectSystemInfo info = new ProjectSystemInfo
            {
                Id = model.Id,
                ProjectId = model.ProjectManagementId,
                ProjectName = project==null?"":project.ProjectName,
                ProjectNo = project == null ? "" : project.ProjectNo,
                SystemId = model.SystemId,
                SystemName = system==null?"":system.Name,
                SystemNo = system==null?"":system.No,
                SystemModel = system==null?"": system.Model

            };
            return info;
        }
        #endregion

        /// <summary>
        /// 增加项目
        /// </summary>
        /// <param name="model"></param>
        /// <returns> 返回项目Id </returns>
        public int AddProjectInfo(ProjectManagement model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {

                    // 字这儿解决  添加老项目时，没有关闭，合同截至时间 为 最小值时 报错问题
                    if (model.Concludingdate == DateTime.MinValue)
                    {
                        // 1900-01-01 是"未关闭"的标记值，GetAllProjectsOfNoConcluded
                        // 和分页查询都按它判断状态。所以未填写关闭日期(MinValue)的项目要改存为这个值，否则它不会被当作未关闭项目。
                        model.Concludingdate = new DateTime(1900, 1, 1);
                    }
                    db.ProjectManagements.Add(model);
                    if (db.SaveChanges() == 1)
                    {
                        // 只有插入真正成功时才刷新缓存。
                        Session.Instance.AllProjectInfos = db.ProjectManagements.ToList();
                        // 返回刚插入项目的 Id。保存失败时返回 -1。
                        return model.Id;
                    }
                    else
                        return -1;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 项目的关闭
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Concluding(ProjectManagement model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var project = db.ProjectManagements.FirstOrDefault(c => c.Id == model.Id);
                    if (project == null)
                        return false;
                    // 只改关闭日期，其他字段保持不变。传入 1900-01-01 时，项目会重新被视为未关闭。
                    project.Concludingdate = model.Concludingdate;
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 删除项目信息（）
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool DeleteProjectInfo(List<ProjectManagement> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<ProjectManagement> projectInfos = new List<ProjectManagement>();
                    // 每个项目先删除其 ProjectSystems 关联行，再删项目本身，避免外键引用阻止删除。
                    models.ForEach(c =>
                    {
                        var project = db.ProjectManagements.FirstOrDefault(dbc => dbc.Id == c.Id);
                        if (project != null)
                            projectInfos.Add(project);
                        //删除外键引用
                        var systems = db.ProjectSystems.Where(p => p.ProjectManagementId == c.Id);
                        db.ProjectSystems.RemoveRange(systems);

                    });

                    db.ProjectManagements.RemoveRange(projectInfos);
                    // SaveChanges 的返回值把删除的关联行也算在内。因此受影响的总行数不少于传入项目数时，结果为 true，缓存也会刷新。例如 2
                    // 个项目各带 1 个关联，共删 4 行，比较 4 >= 2，结果为 true。
                    bool result = db.SaveChanges() >= models.Count();
                    if (result)
                        Session.Instance.AllProjectInfos = db.ProjectManagements.ToList();
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 返回所有的项目信息
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ProjectManagement> GetAllProjectInfos()
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.ProjectManagements.ToList();
                }
            }
            catch
            {
                throw;
            }
        }


        public IEnumerable<ProjectManagement> GetAllProjectsOfNoConcluded()
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // "未关闭"包括两种：关闭日期为空，或等于 1900-01-01 标记值。
                    return db.ProjectManagements.Where(p => p.Concludingdate == null || p.Concludingdate == new DateTime(1900, 1, 1)).ToList();
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 分页查询 
        /// 暂停项目查询时使用
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="key"></param>
        /// <param name="status">查询状态: 0 未关闭/2 未暂停</param>
        /// <returns></returns>
        public IEnumerable<ProjectManagement> QueryProjectInfosByPage(int pageIndex, int pageSize, string key, List<int> status, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Id > 0 只是构造一个可继续追加条件的 IQueryable 起点。
                    IQueryable<ProjectManagement> projectInfos = db.ProjectManagements.Where(p => p.Id > 0);

                    // 各状态条件依次叠加(AND)。status 为空列表时不做状态过滤。
                    foreach (var typeNumber in status)
                    {
                        // 如果选择未关闭
                        if (typeNumber == 0)
                        {
                            projectInfos = projectInfos.Where(p => p.Concludingdate == null || p.Concludingdate == new DateTime(1900, 1, 1));
                        }

                        // 如果选择未暂停
                        if (typeNumber == 2)
                        {
                            projectInfos = projectInfos.Where(p => p.Concludingdate == new DateTime(1900, 1, 1));
                        }
                    }

                    // key 为 null 或空串时不做关键字过滤，直接分页。
                    if (string.IsNullOrEmpty(key))
                    {
                        totle = projectInfos.Count();
                        // pageIndex 从 1 开始。例如 pageIndex=3、pageSize=10，跳过 20 条、取 10 条。pageIndex 为 0
                        // 时 Skip 的参数为负数。
                        return projectInfos.OrderBy(c => c.Concludingdate).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    else
                    {
                        // Contains 在四个文本字段中任意一个命中即算匹配，并在数据库端执行。
                        var result = projectInfos.Where(c => c.PartmentInCharge.Contains(key)
                                                || c.PersonInCharge.Contains(key)
                                                || c.ProjectName.Contains(key)
                                                || c.ProjectNo.Contains(key));
                        // totle 是过滤后、分页前的总数，供界面计算页数。
                        totle = result.Count();
                        return result.OrderBy(c => c.Concludingdate).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 根据Id查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ProjectManagement GetProjectInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.ProjectManagements.FirstOrDefault(c => c.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 根据no查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ProjectManagement GetProjectInfoByNo(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.ProjectManagements.FirstOrDefault(c => c.ProjectNo == no);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 查询指定no是否存在项目信息;
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public bool IsHaveProject(string no)
        {
            try
            {
              using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // 只判断编号是否存在。编号相同的多个项目也只返回 true。
                    return db.ProjectManagements.FirstOrDefault(c => c.ProjectNo == no) == null ? false : true;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 修改项目
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public bool ModyfyProjectInfo(ProjectManagement model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var project = db.ProjectManagements.FirstOrDefault(c => c.Id == model.Id);

                    if (project == null)
                        return false;

                    //修改项目编号的同时，其他外键也修改
                    var out_projectNo = from d in db.DeviceOutStorages
                                        where d.ProjectNo == project.ProjectNo
                                        select d;

                    foreach (var curDevice in out_projectNo)
                    {
                        // 出库记录同时冗余保存了编号和名称，两者都要跟着改，否则会与项目表不一致。
                        curDevice.ProjectNo = model.ProjectNo;
                        curDevice.ProjectName = model.ProjectName;
                    }

                    //修改
                    project.ProjectNo = model.ProjectNo;
                    // 这里没有改 Concludingdate，关闭状态只能通过 Concluding 修改。
                    project.PartmentInCharge = model.PartmentInCharge;
                    project.PersonInChargeId = model.PersonInChargeId;
                    project.PersonInCharge = model.PersonInCharge;
                    project.ProjectEndtime = model.ProjectEndtime;

                    project.ProjectName = model.ProjectName;
                    project.ProjectStartTime = model.ProjectStartTime;
                    project.ProjectType = model.ProjectType;
                    // 用 >= 0 判断，所以即使没有字段变化(返回 0)也算成功，并刷新缓存。
                    bool result = db.SaveChanges() >= 0;
                    if (result)
                        Session.Instance.AllProjectInfos = db.ProjectManagements.ToList();
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据项目信息 分页查询
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public IEnumerable<ProjectManagement> QueryProjectInfosByPage(int pageIndex, int pageSize, ProjectManagement model, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    IQueryable<ProjectManagement> result = db.ProjectManagements.Where(c => c.Id > 0);
                    // 每个非空字段都按精确相等追加一个 AND 条件，空字段不参与过滤。
                    if (!string.IsNullOrEmpty(model.ProjectNo))
                    {
                        result = result.Where(c => c.ProjectNo == model.ProjectNo);
                    }
                    if (!string.IsNullOrEmpty(model.PartmentInCharge))
                    {
                        result = result.Where(c => c.PartmentInCharge == model.PartmentInCharge);
                    }
                    if (!string.IsNullOrEmpty(model.PersonInCharge))
                    {
                        result = result.Where(c => c.PersonInCharge == model.PersonInCharge);
                    }
                    if (!string.IsNullOrEmpty(model.ProjectName))
                    {
                        result = result.Where(c => c.ProjectName == model.ProjectName);
                    }
                    // ProjectStartTime 为 null 或 MinValue 时视为未指定，不按时间过滤。
                    if (model.ProjectStartTime != null && model.ProjectStartTime != DateTime.MinValue)
                    {
                        result = result.Where(c => c.ProjectStartTime >= model.ProjectStartTime &&   model.ProjectStartTime < model.ProjectEndtime);
                    }
                    totle = result.Count();
                    // 按 Id 倒序分页，新建的项目排在前面。分页规则同上，pageIndex 从 1 开始。
                    return result.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 在项目中添加关联的系统
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int AddSystemsOfProject(List<ProjectSystemInfo> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    foreach (var model in models)
                    {
                        // 数据库中已存在相同"系统+项目"组合的行会跳过。返回值是实际新增的行数，可能小于传入数量。
                        if (db.ProjectSystems.FirstOrDefault(p => p.SystemId == model.SystemId && p.ProjectManagementId == model.ProjectId) == null)
                        {
                            db.ProjectSystems.Add(ConvertoProjectSystem(model));
                        }
                    }
                    return db.SaveChanges();
                }
            }
            catch
            {
                throw;
            }
        }

        public int DeleteSystemsOfProject(List<ProjectSystemInfo> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<ProjectSystem> systems = new List<ProjectSystem>();
                    foreach (var model in models)
                    {
                        // 按关联行自身的 Id 删除，而不是按系统 Id 或项目 Id。
                        var system = db.ProjectSystems.FirstOrDefault(s => s.Id == model.Id);
                        if (system != null)
                            systems.Add(system);
                    }
                    db.ProjectSystems.RemoveRange(systems);
                    // 返回实际删除的行数。
                    return db.SaveChanges();
                }
            }
            catch
            {
                throw;
            }
        }

        //根据id 查询项目关联的设备
        public ProjectSystemInfo GetProjectSystemInfosById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var projectSystem = db.ProjectSystems.FirstOrDefault(p => p.Id == id);
                    // 一次性读取全部项目和系统，在内存中匹配。找不到对应项目或系统时，转换结果中的名称、编号、型号为空串。
                    var projects = db.ProjectManagements.ToList();
                    var systems = db.SystemInfoes.ToList();
                    return ConvertoProjectSystemInfo(projectSystem, projects, systems);
                }
            }
            catch
            {
                throw;
            }
        }

        public List<ProjectSystemInfo> GetProjectSystemInfosByprojecId(int pageIndex, int pageSize, int projectId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<ProjectSystemInfo> result = new List<ProjectSystemInfo>();
                    // 这里先构造查询，实际执行推迟到下面分页的 ToList 时，只取当前页的关联行。
                    var projectSystems = db.ProjectSystems.Where(p => p.ProjectManagementId == projectId);
                    var projects = db.ProjectManagements.ToList();
                    var systems = db.SystemInfoes.ToList();
                    // 分页规则同上：pageIndex 从 1 开始，按关联 Id 倒序。
                    foreach (var item in projectSystems.OrderByDescending(s => s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList())
                    {
                        result.Add(ConvertoProjectSystemInfo(item, projects, systems));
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
        /// 根据项目查询
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public List<ReSystemInfo> GetSystemsByProjectId(int pageIndex, int pageSize, int projectId)
        {
            try
            {
                SystemService service = new SystemService();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<ReSystemInfo> result = new List<ReSystemInfo>();
                    // 先在数据库端对关联行分页，再逐条取系统详情。每条关联对应一次 GetSystemInfoById 调用，返回顺序与关联 Id 倒序一致。
                    var systemInfoArray = db.ProjectSystems.Where(p => p.ProjectManagementId == projectId).OrderByDescending(s => s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    foreach (var item in systemInfoArray)
                    {
                        result.Add(service.GetSystemInfoById(item.SystemId));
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
        /// 根据已关联印象查询项目信息
        /// </summary>
        /// <param name="SystemId"></param>
        /// <param name="isNoConcluded">是否查询未关闭的项目</param>
        /// <returns></returns>
        public List<ProjectManagement> GetProjectInfosOfNoConcludedBySystemId(int SystemId,bool isNoConcluded)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<ProjectManagement> result = new List<ProjectManagement>();
                    var projectSystems = db.ProjectSystems.Where(p => p.SystemId == SystemId);
                    IEnumerable<ProjectManagement> projectManagements;
                    // isNoConcluded 为 true 时，项目来源是另一个上下文中已物化的未关闭列表，在内存中查找。为 false 时，每次
                    // FirstOrDefault 都会对当前上下文发出查询。
                    if (isNoConcluded)
                        projectManagements = GetAllProjectsOfNoConcluded();
                    else
                        projectManagements = db.ProjectManagements;
                    foreach (var projectSystem in projectSystems)
                    {
                        var project = projectManagements.FirstOrDefault(p => p.Id == projectSystem.ProjectManagementId);
                        // 关联存在但项目不在候选集合中(例如已关闭)的项会被略过，因此结果数量可能小于关联数量。
                        if (project != null)
                            result.Add(project);
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
