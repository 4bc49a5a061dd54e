using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Common;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 当前系统Api
    /// </summary>
    public class SystemService : ISystemService
    {
        /// <summary>
        /// 添加当前系统
        /// </summary>
        /// <param name="model">当前系统模型</param>
        /// <returns>系统Id</returns>
        public int AddSystemInfo(ReSystemInfo model)
        {
            // The catch only rethrows. When an exception leaves the using blocks, the
            // TransactionScope is disposed without Complete, so the saves already made inside it
            // are rolled back.
            try
            {
                // Each save below overwrites result, so the return check sees only the row count
                // of the last save.
                int result = 0;
                // A single context serves the whole insert. Every added entity stays tracked in
                // it, so its database Id can be read back after each save.
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                using (TransactionScope scope = new TransactionScope())
                {
                    // ConverToSystemInfo copies the model's Status and stores a DateTime.MinValue
                    // date as 1900-01-01. Status is then overwritten, so a new system always
                    // starts with Status 0 and IsDelete 0, whatever the caller sent.
                    SystemInfo systemInfo = ConverToSystemInfo(model);
                    systemInfo.IsDelete = 0;
                    systemInfo.Status = 0;
                    db.SystemInfoes.Add(systemInfo);
                    result = db.SaveChanges();
                    // The save sets the new row's Id on systemInfo. Every sub-type added below
                    // is attached to that Id.
                    model.SystemInerTypes.ForEach(s =>
                        {
                            // The Id is set on the model, not on the entity, because
                            // ConverToSystemInerType copies SystemId from the model into the new
                            // row.
                            s.SystemId = systemInfo.Id;
                            // DbSet.Add returns the entity it was given, so inerTyper is the
                            // tracked row whose Id the following save fills in.
                            SystemInerType inerTyper = db.SystemInerTypes.Add(ConverToSystemInerType(s));
                            result = db.SaveChanges();
                            // The save sets the sub-type's Id. It becomes the InerTypeId of every
                            // device, software, document and task in the loops below.

                            s.SystemDevices.ForEach(d =>
                                {
                                    // Set on the model before conversion, because
                                    // ConverToSystemDevice takes InerTypeId (and ParentId) from
                                    // the model.
                                    d.InerTypeId = inerTyper.Id;
                                    SystemDevice systemDev = db.SystemDevices.Add(ConverToSystemDevice(d));
                                    result = db.SaveChanges();
                                    // The parent device's Id is set by its save. Each part in
                                    // 子件集 then gets it as ParentId, so parts must be added
                                    // only after their parent is saved.
                                    int systemDevId = systemDev.Id;
                                    // Parts are stored in the same SystemDevices table as their
                                    // parent. They differ only by a non-empty ParentId, which
                                    // ConverToReSystemInerType later uses to nest them under the
                                    // parent.
                                    d.子件集.ForEach(sd =>
                                    {
                                        sd.ParentId = systemDevId;
                                        // Parts also carry the sub-type Id. Readers and the
                                        // approval snapshot load devices by InerTypeId alone, so a
                                        // part without it would not be found with its sub-type.
                                        sd.InerTypeId = d.InerTypeId;
                                        db.SystemDevices.Add(ConverToSystemDevice(sd));
                                        result = db.SaveChanges();
                                    });
                                });
                            // Software, documents and tasks need only the sub-type Id, so the
                            // order of these three loops does not matter.
                            s.ProductionSoftWareInfos.ForEach(w =>
                                {
                                    w.InerTypeId = inerTyper.Id;
                                    db.SystemSoftWares.Add(ConverToProductionSoftWare(w));
                                    result = db.SaveChanges();
                                });
                            s.SystemDocments.ForEach(doc =>
                                {
                                    doc.InerTypeId = inerTyper.Id;
                                    db.SystemDocments.Add(ConverToSystemDocment(doc));
                                    result = db.SaveChanges();
                                });
                            s.SystemTasks.ForEach(t=>
                                {
                                    t.InerTypeId = inerTyper.Id;
                                    db.SystemTasks.Add(ConverToSystemTask(t));
                                    result = db.SaveChanges();
                                });
                        });
                    // Complete is called only after every insert has succeeded. Any exception
                    // before it skips this call, and the scope then undoes the whole tree.
                    scope.Complete();
                    // A system with no sub-types gives result = 1 from its own insert, and the new
                    // Id is returned. The value 0 is returned only when the last save reported no
                    // rows.
                    return result > 0 ? systemInfo.Id : result;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除当前系统集
        /// </summary>
        /// <param name="models">当前系统模型（用这个主要是为了获取要删除当前系统Id集）</param>
        /// <returns>是否成功</returns>
        public bool DeletSystemInfo(List<ReSystemInfo> models)
        {
            // The catch only rethrows, so callers see the original exception.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Systems are resolved before anything is removed. Each entry comes from a
                    // FirstOrDefault on the model's Id.
                    List<SystemInfo> querys = new List<SystemInfo>();
                    foreach (ReSystemInfo model in models)
                    {
                        SystemInfo query = db.SystemInfoes.FirstOrDefault(s=>s.Id == model.Id);
                        querys.Add(query);
                    }
                    querys.ForEach(s =>
                        {
                            // A system referenced by any ProductionSystem row keeps its row and
                            // tree. Only a system with no such reference is removed physically
                            // below.
                            var projects = db.ProductionSystems.Where(ps => ps.SystemId == s.Id);
                            // Count() runs a COUNT query, and zero means no production system uses
                            // this system.
                            if (projects == null || projects.Count() <= 0)
                            {
                                // Sub-types are found by SystemId. Their children are then removed
                                // per sub-type through InerTypeId, matching how AddSystemInfo
                                // linked them.
                                var inerTypes = db.SystemInerTypes.Where(i => i.SystemId == s.Id);
                                foreach (var type in inerTypes)
                                {
                                    var softWares = db.SystemSoftWares.Where(w => w.InerTypeId == type.Id);
                                    db.SystemSoftWares.RemoveRange(softWares);
                                    // Devices are taken from the sub-type's SystemDevices
                                    // navigation property, not from a query, and parts are
                                    // included because they share the sub-type's InerTypeId.
                                    db.SystemDevices.RemoveRange(type.SystemDevices);
                                    var docment = db.SystemDocments.Where(w => w.InerTypeId == type.Id);
                                    db.SystemDocments.RemoveRange(docment);
                                    var tasks = db.SystemTasks.Where(w => w.InerTypeId == type.Id);
                                    db.SystemTasks.RemoveRange(tasks);
                                }
                                // Sub-types and the system are only marked for removal here. The
                                // single SaveChanges at the end issues every delete together.
                                db.SystemInerTypes.RemoveRange(inerTypes);
                                db.SystemInfoes.Remove(s);
                            }
                            // The flag is set on every resolved system. For a system still used by
                            // a production system it is the only change, so the row stays as a
                            // soft-deleted record that the IsDelete == 0 filters elsewhere leave
                            // out.
                            s.IsDelete = 1;
                        });
                    // One save covers all systems in the list, so an empty list saves nothing and
                    // returns false.
                    return db.SaveChanges() > 0;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 通过Id获取当前系统
        /// </summary>
        /// <param name="id">当前系统Id</param>
        /// <returns>当前系统模型</returns>
        public ReSystemInfo GetSystemInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // A missing Id gives null, and ConverToReSystemInfo then returns null. The
                    // lookup lists in the next call are still loaded first.
                    SystemInfo query = db.SystemInfoes.FirstOrDefault(s => s.Id == id);
                    // Whole staff, factory, type, sub-type and device tables are loaded into
                    // memory, so the converter resolves names by list lookups. isDetail = true
                    // also builds the full sub-type tree.
                    return ConverToReSystemInfo(query, db.StaffInfoes.ToList(), db.FactoryInfoes.ToList(), db.SystemTypes.ToList(), db.SystemInerTypes.ToList(), db.DeviceInfoes.ToList(), true);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 获取该集团内所有的当前系统
        /// </summary>
        /// <returns>当前系统集</returns>
        public IEnumerable<ReSystemInfo> GetAllSystemInfos()
        {
            try
            {
                // Unlike the other read methods, this one returns null instead of rethrowing when
                // anything fails, so callers must expect null.
                List<ReSystemInfo> resules = new List<ReSystemInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    //带条件查询
                    IEnumerable<SystemInfo> query = db.SystemInfoes.Where(d => d.Id > 0).OrderByDescending(c => c.IsEnable).Where(system => system.Status > (int)ProjectStatusEnum.NotCheck);
                    // The query keeps every row with Status above NotCheck, with no IsDelete
                    // filter, ordered with enabled systems (IsEnable 1) before disabled ones.
                    // ConverToOnlyReSystemInfo opens its own context for each row.
                    foreach (SystemInfo s in query)
                    {
                        resules.Add(ConverToOnlyReSystemInfo(s));
                    }

                    return resules;
                }
            }
            catch (Exception)
            {
                // Any exception, including one from the lookups in ConverToOnlyReSystemInfo, ends
                // here as a null result.
                return null;
            }
        }
        /// <summary>
        /// 分页获取当前系统
        /// </summary>
        /// <param name="pageIndex">分页页码</param>
        /// <param name="pageSize">一页显示数量</param>
        /// <param name="key">关键字</param>
        /// <param name="typeId">系统类型</param>
        /// <param name="staffId">责任人</param>
        /// <param name="totle">总数</param>
        /// <returns>当前系统集</returns>
        public IEnumerable<ReSystemInfo> GetSystemInfosByPage(int pageIndex, int pageSize, string key, int typeId, int staffId, out int totle)
        {
            try
            {
                List<ReSystemInfo> resules = new List<ReSystemInfo>();

                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    //带条件查询
                    var query = db.SystemInfoes.Where(d => d.Id > 0 && d.IsDelete == 0);
                    // A typeId of 0 means "all types". Any other value, including a negative one,
                    // filters by that exact TypeId.
                    if (typeId != 0)
                    {
                        query = query.Where(d => d.TypeId == typeId);
                    }
                    // The key is matched as a substring of ExtendEx, Name, Model or No. A row
                    // matching in any of the four columns is kept.
                    if (!string.IsNullOrEmpty(key))
                    {
                        query = query.Where(d => d.ExtendEx.Contains(key) || d.Name.Contains(key) || d.Model.Contains(key) || d.No.Contains(key));
                    }
                    // Only positive staff Ids filter by the responsible person. 0 or a negative
                    // value lists everyone's systems.
                    if (staffId > 0)
                    {
                        query = query.Where(d => d.DefinePersonId == staffId);
                    }
                    // totle counts every filtered row across both status groups, before paging, so
                    // it is not the number of items returned.
                    totle = query.Count();
                    // The first group holds systems waiting for review (NotCheck) or sent back
                    // (Back), ordered by Status and then enabled first. pageIndex is 1-based:
                    // pageIndex 2 with pageSize 10 skips 10 rows.
                    query.Where(s => s.Status == (int)ProjectStatusEnum.NotCheck || s.Status == (int)ProjectStatusEnum.Back).
                          OrderBy(c => c.Status).
                          ThenByDescending(c => c.IsEnable).
                          Skip(pageSize * (pageIndex - 1)).
                          Take(pageSize).
                          ToList().ForEach(s=>{resules.Add(ConverToOnlyReSystemInfo(s));});
                    // The second group holds all other statuses, paged with the same Skip/Take and
                    // appended after the first group. Example: pageIndex 1, pageSize 10 can return
                    // up to 20 items, with at most 10 pending ones first.
                    query.Where(s => s.Status != (int)ProjectStatusEnum.NotCheck && s.Status != (int)ProjectStatusEnum.Back).
                          OrderBy(c => c.Status).
                          ThenByDescending(c => c.IsEnable).
                          Skip(pageSize * (pageIndex - 1)).
                          Take(pageSize).
                          ToList().ForEach(s => { resules.Add(ConverToOnlyReSystemInfo(s)); });
                    return resules;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 根据管理员分页获取当前系统（该管理方法才用筛选工程状态为工程状态不为空）
        /// </summary>
        /// <param name="pageIndex">分页页码</param>
        /// <param name="pageSize">一页显示数量</param>
        /// <param name="key">关键字</param>
        /// <param name="typeId">系统类型</param>
        /// <param name="staffId">责任人</param>
        /// <param name="totle">总数</param>
        /// <returns>当前系统集</returns>
        public IEnumerable<ReSystemInfo> GetSystemInfosByPageOfManager(int pageIndex, int pageSize, string key, int typeId, int staffId, out int totle)
        {
            try
            {
                List<ReSystemInfo> resules = new List<ReSystemInfo>();

                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    //带条件查询
                    var query = db.SystemInfoes.Where(d => d.Id > 0 && d.IsDelete == 0);
                    if (typeId != 0)
                    {
                        query = query.Where(d => d.TypeId == typeId);
                    }
                    if (!string.IsNullOrEmpty(key))
                    {
                        query = query.Where(d => d.ExtendEx.Contains(key) || d.Name.Contains(key) || d.Model.Contains(key) || d.No.Contains(key));
                    }
                    // Keeps rows whose Status is null or non-negative, so systems with a negative
                    // Status are never listed for managers.
                    query = query.Where(d => d.Status >= 0 || d.Status == null);
                    // Unlike the non-manager listing, any non-zero staffId filters, negative
                    // values included.
                    if (staffId != 0)
                    {
                        query = query.Where(sysInfo => sysInfo.DefinePersonId == staffId);
                    }
                    // As in GetSystemInfosByPage, totle is the full filtered count, and each
                    // status group below is paged on its own.
                    totle = query.Count();
                    query.Where(s => s.Status == (int)ProjectStatusEnum.NotCheck || s.Status == (int)ProjectStatusEnum.Back).
                          OrderBy(c => c.Status).
                          ThenByDescending(c => c.IsEnable).
                          Skip(pageSize * (pageIndex - 1)).
                          Take(pageSize).
                          ToList().ForEach(s => { resules.Add(ConverToOnlyReSystemInfo(s)); });
                    query.Where(s => s.Status != (int)ProjectStatusEnum.NotCheck && s.Status != (int)ProjectStatusEnum.Back).
                          OrderBy(c => c.Status).
                          ThenByDescending(c => c.IsEnable).
                          Skip(pageSize * (pageIndex - 1)).
                          Take(pageSize).
                          ToList().ForEach(s => { resules.Add(ConverToOnlyReSystemInfo(s)); });
                    return resules;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 获取当前类型下软件系统
        /// </summary>
        /// <param name="typeId">系统型号</param>
        /// <returns>软件系统集</returns>
        public IEnumerable<ReSystemInfo> GetSoftWareInfosByTypeId(int typeId)
        {
            try
            {
                List<ReSystemInfo> resules = new List<ReSystemInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The lookup tables are loaded once and shared by every conversion in this
                    // call, instead of querying them per system.
                    var staffInfos = db.StaffInfoes.ToList();
                    var factorys = db.FactoryInfoes.ToList();
                    var systemtypes = db.SystemTypes.ToList();
                    var systeminertypes = db.SystemInerTypes.ToList();
                    var devices = db.DeviceInfoes.ToList();
                    // Only enabled, not deleted systems of this type with Status CheckSuccess or
                    // Modify are returned. isDetail = false leaves each result's SystemInerTypes
                    // unfilled.
                    db.SystemInfoes.Where(p => p.TypeId == typeId && p.IsDelete == 0 && p.IsEnable == 1 && (p.Status == (int)ProjectStatusEnum.CheckSuccess || p.Status == (int)ProjectStatusEnum.Modify)).ToList().ForEach(s => { resules.Add(ConverToReSystemInfo(s, staffInfos, factorys, systemtypes, systeminertypes, devices, false)); });
                    return resules;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Lists approved, enabled, not deleted systems, optionally of one type, as light models
        /// carrying only Id, Name, Model and No, with no lookups or sub-types resolved.
        /// </summary>
        public IEnumerable<ReSystemInfo> GetSystemSemplInfosByTypeId(int typeId)
        {
            try
            {
                List<ReSystemInfo> resules = new List<ReSystemInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var staffInfos = db.StaffInfoes.ToList();
                    var factorys = db.FactoryInfoes.ToList();
                    var systemtypes = db.SystemTypes.ToList();
                    var systeminertypes = db.SystemInerTypes.ToList();
                    var devices = db.DeviceInfoes.ToList();
                    var sysInfos = db.SystemInfoes.Where(t => t.Id > 0);
                    // A typeId of 0 or less returns systems of all types.
                    if (typeId > 0)
                    {
                        sysInfos = sysInfos.Where(t => t.TypeId == typeId);
                    }
                    // These are the same status and flag conditions GetSoftWareInfosByTypeId uses:
                    // enabled, not deleted, and Status CheckSuccess or Modify.
                    sysInfos = sysInfos.Where(p => p.IsDelete == 0 && p.IsEnable == 1 && (p.Status == (int)ProjectStatusEnum.CheckSuccess || p.Status == (int)ProjectStatusEnum.Modify));
                    sysInfos.ToList().ForEach(s => { resules.Add(new ReSystemInfo() { 
                    Id=s.Id,
                    Name=s.Name,
                    Model=s.Model,
                    No=s.No
                    }); });
                    return resules;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 通过系统名称和型号判断系统是否重复
        /// </summary>
        /// <param name="systemName">系统名称</param>
        /// <param name="model">型号</param>
        /// <returns>是否成功</returns>
        public bool IsHaveSystemInfoName(string systemName, string model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Only rows with IsDelete == 0 count, so the name and model of a soft-deleted
                    // system can be used again. Both fields must match exactly.
                    return db.SystemInfoes.FirstOrDefault(d => d.Name == systemName && d.Model == model && d.IsDelete == 0) != null;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 通过系统编号判断系统是否重复
        /// </summary>
        /// <param name="no">系统编号</param>
        /// <returns>是否成功</returns>
        public bool IsHaveSystemInfoNo(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Uniqueness of No is checked only against systems that are not soft-deleted.
                    return db.SystemInfoes.FirstOrDefault(d => d.No == no && d.IsDelete == 0) != null;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 通过系统模型改变系统状态
        /// </summary>
        /// <param name="model">系统模型</param>
        /// <returns>是否成功</returns>
        public bool ChangSystemStatus(ReSystemInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The row is tracked by this method's context. Status, approver, approval time
                    // and reason are written to it for every status value.
                    SystemInfo query = db.SystemInfoes.FirstOrDefault(d => d.Id == model.Id);//源
                    query.Status = (int)model.Status;
                    query.ApproverId = model.ApproverId;
                    query.ApproveDate = DateTime.Now;
                    query.RebackeReson = model.RebackeReson;
                    // Only CheckSuccess and Back trigger extra work. Every other status just
                    // records the fields set above at the final save.
                    switch (model.Status)
                    {
                        case ProjectStatusEnum.CheckSuccess:
                            //审核成功(通过审核后系统添加的第一次状态为此状态)
                            //第一步：添加一条历史
                            HistoySystemInfo hsystem = db.HistoySystemInfoes.Add(ConverToHistoySystemInfo(query));
                            // This save inserts the snapshot row and also writes the status fields
                            // changed above. The snapshot was copied after those changes, so it
                            // records the new status and approval time.
                            db.SaveChanges();
                            // Sub-types come from the caller's model, not from the database. Each
                            // model sub-type's Id is used to find its live children, so the model
                            // must list the system's sub-types with their stored Ids.
                            foreach (ReSystemInerType inerType in model.SystemInerTypes)
                            {
                                //第三步：根据源依次往历史添加
                                #region 添加历史系统类型
                                HistorySystemInerType hinerType = ConverToHistorySystemInerType(inerType);
                                // The history sub-type belongs to the history system row.
                                // ConverToHistorySystemInerType keeps the live sub-type Id in
                                // SystemInerTypeId.
                                hinerType.SystemId = hsystem.Id;
                                db.HistorySystemInerTypes.Add(hinerType);
                                // Saved at once because hinerType.Id is needed as the InerTypeId
                                // of the history children below.
                                db.SaveChanges();
                                //第四步：添加系统类型下一级
                                HistorySystemInerType hsinertype = hinerType;
                                #endregion
                                #region 添加系统型号
                                // Parts are copied too, since they share the live sub-type's
                                // InerTypeId. ConverToHistorySystemDevice copies no ParentId, so
                                // history reads list devices and parts side by side.
                                foreach (SystemDevice device in db.SystemDevices.Where(i => i.InerTypeId == inerType.Id))
                                {
                                    HistorySystemDevice hsType = ConverToHistorySystemDevice(device);
                                    // History children point at the history sub-type through
                                    // InerTypeId. SystemInerTypeId, set by the converter, still
                                    // holds the live sub-type Id.
                                    hsType.InerTypeId = hsinertype.Id;
                                    db.HistorySystemDevices.Add(hsType);
                                }
                                foreach (SystemDocment doc in db.SystemDocments.Where(i => i.InerTypeId == inerType.Id))
                                {
                                    HistorySystemDocment hsType = ConverToHistorySystemDocment(doc);

                                    // Same linking as devices: InerTypeId goes to the snapshot
                                    // sub-type, and the converter keeps the live document Id in
                                    // SystemDocmentId.
                                    hsType.InerTypeId = hsinertype.Id;
                                    db.HistorySystemDocments.Add(hsType);
                                }
                                foreach (SystemTask task in db.SystemTasks.Where(i => i.InerTypeId == inerType.Id))
                                {
                                    HistorySystemTask hsType = ConverToHistorySystemTask(task);
                                    // The live task Id survives in SystemTaskId, which
                                    // ConverToProductionTask(HistorySystemTask) later returns as
                                    // the task Id.
                                    hsType.InerTypeId = hsinertype.Id;
                                    db.HistorySystemTasks.Add(hsType);
                                }
                                foreach (SystemSoftWare softWare in db.SystemSoftWares.Where(i => i.InerTypeId == inerType.Id))
                                {
                                    HistorySystemSoftWare hsType = ConverToHistorySystemSoftWare(softWare);
                                    // The live software Id survives in SystemSoftWareId, so a
                                    // restored snapshot can match the live row again.
                                    hsType.InerTypeId = hsinertype.Id;
                                    db.HistorySystemSoftWares.Add(hsType);
                                }
                                #endregion
                                // Each sub-type's children are saved before the next sub-type is
                                // added.
                                db.SaveChanges();
                            }
                            break;
                        case ProjectStatusEnum.Back:
                            // Reads the newest snapshot through its own context. Without any
                            // snapshot, only the status fields set above change.
                            ReSystemInfo backSystem = GetNearHistorySystemInfo(query.Id);
                            if (backSystem != null)
                            {
                                backSystem.RebackeReson = model.RebackeReson;
                                // The snapshot model carries the history row's Id. Swapping in
                                // SystemId makes ModifySystemInfo update the live system and match
                                // its children by their live Ids.
                                backSystem.Id = backSystem.SystemId;
                                // ModifySystemInfo uses its own context and transaction. It
                                // rewrites the live row and its tree from the snapshot, including
                                // the snapshot's Status, and does nothing if the system is
                                // soft-deleted.
                                ModifySystemInfo(backSystem);
                            }
                            // This context already tracks the row, so the lookup returns the same
                            // instance as query. EF saves only properties changed in this context,
                            // so the final save writes Status = Back and the approval fields
                            // without undoing the restored values.
                            SystemInfo nowSystem = db.SystemInfoes.FirstOrDefault(s => s.Id == query.Id);
                            if (nowSystem != null)
                            {
                                nowSystem.Status = (int)model.Status;
                            }
                            break;
                        default:
                            break;
                    }

                    // SaveChanges returns a row count, which is never negative, so the method
                    // returns true whenever no exception is thrown.
                    return db.SaveChanges() >= 0;
                }
            }
            catch (Exception)
            { 
                throw;
            }
        }

        /// <summary>
        /// 修改当前系统
        /// </summary>
        /// <param name="model">系统模型</param>
        /// <returns>是否成功</returns>
        public bool ModifySystemInfo(ReSystemInfo model)
        {
            // The catch only rethrows. When the exception passes the using blocks, the scope is
            // disposed without Complete, so every save in this method is rolled back.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                using (TransactionScope scope = new TransactionScope())
                {
                    #region 查询原有的当前系统信息
                    // Soft-deleted systems cannot be modified. Returning false here leaves the
                    // scope uncompleted, but nothing has been written yet.
                    var query = db.SystemInfoes.FirstOrDefault(d => d.Id == model.Id && d.IsDelete == 0);
                    if (query == null)
                    {
                        return false;
                    }
                    query.Name = model.Name;
                    query.Model = model.Model;
                    query.FactoryId = model.FactoryId;
                    query.No = model.No;
                    query.TypeId = model.TypeId;
                    query.IsEnable = model.IsEnable ? 1 : 0;
                    query.DefinePersonId = model.DefinePersonId;
                    // AplicateDate is always reset to the current time on modify, whatever the
                    // model holds.
                    query.AplicateDate = DateTime.Now;
                    query.ReviseRemark = model.ReviseRemark;
                    query.Status = (int)model.Status;
                    query.ProjectId = model.ProjectId;
                    query.DeviceId = model.DeviceId;
                    query.IsSoftware = model.IsSoftware?1:0;
                    // The system row is saved first, inside the same transaction as the child
                    // changes below.
                    var result = db.SaveChanges();
                    #endregion
                    #region 查询该系统原有的当前系统类型型号规格所有相关问题
                    // inerTypes stays an IQueryable, so each use runs a new query: at the
                    // collection loop, at each per-sub-type FirstOrDefault, and again at the
                    // removal loop, where sub-types inserted in this call are already included.
                    var inerTypes = db.SystemInerTypes.Where(t => t.SystemId == query.Id);
                    // The first four lists hold the rows stored before the change. The allModel*
                    // lists hold the Ids the model keeps or adds, and the removal step compares
                    // the two.
                    List<SystemSoftWare> systemSoftWares = new List<SystemSoftWare>();
                    List<SystemDevice> systemDevices = new List<SystemDevice>();
                    List<SystemDocment> systemDocments = new List<SystemDocment>();
                    List<SystemTask> systemTasks = new List<SystemTask>();
                    List<SystemInerType> allModelSystemInerType = new List<SystemInerType>();
                    List<SystemSoftWare> allModelSystemSoftWare = new List<SystemSoftWare>();
                    List<SystemDevice> allModelSystemDevice = new List<SystemDevice>();
                    List<SystemDocment> allModelSystemDocment = new List<SystemDocment>();
                    List<SystemTask> allModelSystemTask = new List<SystemTask>();
                    // Existing children are collected before any update or insert, so rows added
                    // during this call are never candidates for removal.
                    foreach (var type in inerTypes)
                    {
                        var softWares = db.SystemSoftWares.Where(w => w.InerTypeId == type.Id);
                        systemSoftWares.AddRange(softWares);
                        systemDevices.AddRange(type.SystemDevices);
                        var docment = db.SystemDocments.Where(w => w.InerTypeId == type.Id);
                        systemDocments.AddRange(docment);
                        var tasks = db.SystemTasks.Where(w => w.InerTypeId == type.Id);
                        systemTasks.AddRange(tasks);
                    }
                    #endregion
                    #region 查询当前系统类型型号规格型号相关
                    model.SystemInerTypes.ForEach(s =>
                    {
                        s.SystemId = query.Id;
                        // Matching is by Id and only among this system's sub-types. A model
                        // sub-type with no match is inserted; a match has IsMixed, Type and Name
                        // updated in place.
                        var modifyInerType = inerTypes.FirstOrDefault(t => t.Id == s.Id);
                        // Always built. It is the inserted row for a new sub-type, and otherwise
                        // serves only to carry the matched Id into allModelSystemInerType.
                        SystemInerType addInerType = ConverToSystemInerType(s);
                        if (modifyInerType == null)
                        {
                            db.SystemInerTypes.Add(addInerType);
                        }
                        else
                        {
                            modifyInerType.IsMixed = s.IsMixed ? 1 : 0;
                            modifyInerType.Type = (int)s.Type;
                            modifyInerType.Name = s.Name;
                        }
                        result = db.SaveChanges();
                        // The save sets the Id of a just-inserted sub-type. It is used as the
                        // sub-type Id only in that case; an updated one keeps its own Id.
                        SystemInerType inerTyper = addInerType;
                        addInerType.Id = modifyInerType == null ? inerTyper.Id : modifyInerType.Id;
                        allModelSystemInerType.Add(addInerType);
                        s.SystemDevices.ForEach(d =>
                        {
                            // The same choice of sub-type Id is repeated for devices, software,
                            // documents and tasks: the freshly inserted row's Id, or the matched
                            // existing Id.
                            d.InerTypeId = modifyInerType == null ? inerTyper.Id : modifyInerType.Id;
                            // Devices are matched by Id across the whole table, not only within
                            // this system, so a model device carrying another row's Id updates
                            // that row.
                            SystemDevice device = db.SystemDevices.FirstOrDefault(d1 => d1.Id == d.Id);
                            SystemDevice addDevice = ConverToSystemDevice(d);
                            if (device == null)
                            {
                                db.SystemDevices.Add(addDevice);
                            }
                            else
                            {
                                device.DeviceId = d.DeviceId;
                                device.InerTypeId = d.InerTypeId;
                                device.No = d.No;
                                device.Num = d.Num;
                                device.IsPurchase = d.IsPurchase ? 1 : 0;
                                // An updated device takes ParentId from the model as sent.
                                device.ParentId = d.ParentId;
                            }
                            result = db.SaveChanges();
                            // A new device's Id is set by its save. Its parts below need it as
                            // ParentId.
                            if (device != null) addDevice.Id = device.Id;
                            // Parts are matched by Id the same way. Whether new or existing, each
                            // part is placed under addDevice, whose Id is the parent's Id by this
                            // point.
                            d.子件集.ForEach(sd =>
                            {

                                var sDevice = db.SystemDevices.FirstOrDefault(d1 => d1.Id == sd.Id);
                                SystemDevice sAddDevice = ConverToSystemDevice(sd);
                                if (sDevice == null)
                                {
                                    // A new part takes the parent's Id and sub-type from
                                    // addDevice, so the model part needs neither set.
                                    sAddDevice.ParentId = addDevice.Id;
                                    sAddDevice.InerTypeId = addDevice.InerTypeId;
                                    db.SystemDevices.Add(sAddDevice);
                                }
                                else
                                {
                                    sDevice.DeviceId = sd.DeviceId;
                                    sDevice.InerTypeId = d.InerTypeId;
                                    sDevice.No = sd.No;
                                    sDevice.Num = sd.Num;
                                    sDevice.IsPurchase = sd.IsPurchase ? 1 : 0;
                                    // An existing part is moved under this parent and sub-type
                                    // even if it belonged elsewhere before.
                                    sDevice.ParentId = addDevice.Id;
                                }
                                sAddDevice.Id = sDevice == null ? db.SystemDevices.Max(ssd => ssd.Id) : sDevice.Id;
                                result = db.SaveChanges();
                                // Parts and their parent are both recorded, so the removal step
                                // keeps every device still listed in the model.
                                allModelSystemDevice.Add(sAddDevice);
                            });
                            allModelSystemDevice.Add(addDevice);
                        });
                        s.ProductionSoftWareInfos.ForEach(w =>
                        {
                            w.InerTypeId = modifyInerType == null ? inerTyper.Id : modifyInerType.Id;
                            SystemSoftWare sw = db.SystemSoftWares.FirstOrDefault(evv => evv.Id == w.Id);
                            // The conversion reads w.SoftWareInfo.Id, so every software entry must
                            // carry its SoftWareInfo, even one that is only updated.
                            SystemSoftWare addsw = ConverToProductionSoftWare(w);
                            if (sw == null)
                            {
                                db.SystemSoftWares.Add(addsw);
                            }
                            else
                            {
                                sw.InerTypeId = w.InerTypeId;
                                // The stored No comes from the model's SoftWareNo.
                                sw.No = w.SoftWareNo;
                                sw.SoftWareId = w.SoftWareId;
                            }
                            result = db.SaveChanges();
                            // New software rows get their Id from the save, so they are not
                            // taken as missing in the removal step.
                            if (sw != null) addsw.Id = sw.Id;
                            allModelSystemSoftWare.Add(addsw);
                        });
                        // Documents follow the same match-by-Id, update-or-insert pattern as
                        // software.
                        s.SystemDocments.ForEach(doc =>
                        {
                            doc.InerTypeId = modifyInerType == null ? inerTyper.Id : modifyInerType.Id;
                            SystemDocment sdoc = db.SystemDocments.FirstOrDefault(d => d.Id == doc.Id);
                            SystemDocment sAdddoc = ConverToSystemDocment(doc);
                            if (sdoc == null)
                            {
                                db.SystemDocments.Add(sAdddoc);
                            }
                            else
                            {
                                sdoc.InerTypeId = doc.InerTypeId;
                                sdoc.No = doc.No;
                                sdoc.DocmentId = doc.DocmentId;
                            }
                            result = db.SaveChanges();
                            if (sdoc != null) sAdddoc.Id = sdoc.Id;
                            allModelSystemDocment.Add(sAdddoc);
                        });
                        // Tasks follow the same pattern, updating description, name, number and
                        // file fields of a matched row.
                        s.SystemTasks.ForEach(t =>
                        {
                            t.InerTypeId = modifyInerType == null ? inerTyper.Id : modifyInerType.Id;
                            SystemTask st = db.SystemTasks.FirstOrDefault(tsk => tsk.Id == t.Id);
                            SystemTask sAddt = ConverToSystemTask(t);
                            if (st == null)
                            {
                                db.SystemTasks.Add(sAddt);
                            }
                            else
                            {
                                st.Describle = t.Describle;
                                st.InerTypeId = t.InerTypeId;
                                st.Name = t.Name;
                                st.No = t.No;
                                st.FileIcon = t.FileIcon;
                                st.FilePath = t.FilePath;
                                st.FileSize = t.FileSize;
                            }
                            result = db.SaveChanges();
                            if (st != null) sAddt.Id = st.Id;
                            allModelSystemTask.Add(sAddt);
                        });
                    });
                    #endregion
                    #region 删除系统相关的
                    // A stored row is removed when its Id is absent from the model lists. Example:
                    // stored documents 5, 6, 7 and a model listing 5, 7 and a new one lead to the
                    // removal of 6 only.
                    foreach (var item in systemDevices)
                    {
                        if (allModelSystemDevice.FirstOrDefault(d => d.Id == item.Id) == null)
                        {
                            db.SystemDevices.Remove(item);
                        }
                    }
                    foreach (var item in systemDocments)
                    {
                        if (allModelSystemDocment.FirstOrDefault(d => d.Id == item.Id) == null)
                        {
                            db.SystemDocments.Remove(item);
                        }
                    }
                    foreach (var item in systemSoftWares)
                    {
                        if (allModelSystemSoftWare.FirstOrDefault(s => s.Id == item.Id) == null)
                        {
                            db.SystemSoftWares.Remove(item);

                        }
                    }
                    foreach (var item in systemTasks)
                    {
                        if (allModelSystemTask.FirstOrDefault(t => t.Id == item.Id) == null)
                        {
                            db.SystemTasks.Remove(item);
                        }
                    }
                    // Re-queried here, so sub-types inserted above are included, and they survive
                    // because their saved Ids are in allModelSystemInerType. A sub-type dropped
                    // from the model is removed together with its children, none of which appear
                    // in the model lists.
                    foreach (var item in inerTypes)
                    {
                        if (allModelSystemInerType.FirstOrDefault(i => i.Id == item.Id) == null)
                        {
                            db.SystemInerTypes.Remove(item);
                        }
                    }
                    #endregion

                    // All removals are written in this one save, still inside the transaction.
                    db.SaveChanges();
                    scope.Complete();
                    // result is the count of the last save in the loops, or of the first save when
                    // the model has no sub-types. It is never negative, so true is returned once
                    // the scope completes.
                    return result >= 0;
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// 通过当前系统id获取历史当前系统
        /// </summary>
        /// <param name="pageIndex">分页页码</param>
        /// <param name="pageSize">一页显示数量</param>
        /// <param name="key">关键字</param>
        /// <param name="systemId">当前系统ID</param>
        /// <param name="totle">总数</param>
        /// <returns>历史当前系统集</returns>
        public IEnumerable<ReSystemInfo> GetHistorySystemInfoBySystemId(int pageIndex, int pageSize, string key, int systemId,out int totle)
        {
            try
            {
                List<ReSystemInfo> resules = new List<ReSystemInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    //带条件查询
                    var query = db.HistoySystemInfoes.Where(d => d.SystemId == systemId && d.IsDelete == 0);
                    if (!string.IsNullOrEmpty(key))
                    {
                        // The same four-column substring search as for live systems, applied to
                        // the snapshots of one system.
                        query = query.Where(d => d.ExtendEx.Contains(key) || d.Name.Contains(key) || d.Model.Contains(key) || d.No.Contains(key));
                    }
                    // totle counts every snapshot of the system that matches the key, before
                    // paging.
                    totle = query.Count();
                    // A higher Id means a later snapshot, so the newest comes first. The 1-based
                    // page then takes pageSize rows.
                    query = query.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    // Each result's Id is the history row Id and SystemId the live system's Id. No
                    // sub-types are loaded for the list.
                    query.ToList().ForEach(s => { resules.Add(ConverToSystemInfo(s)); });
                    return resules;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 通过当前系统Id获取最近一条历史
        /// </summary>
        /// <param name="systemId">当前系统Id</param>
        /// <returns>历史当前系统</returns>
        public ReSystemInfo GetNearHistorySystemInfo(int systemId)
        {
            try
            {
                // This instance is replaced by the conversion result or discarded when no snapshot
                // exists.
                ReSystemInfo resule = new ReSystemInfo();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var historySystems = db.HistoySystemInfoes.Where(s => s.SystemId == systemId);
                    // The newest snapshot is the one with the highest Id. The Max subquery runs
                    // inside the same database query.
                    HistoySystemInfo historySystem = historySystems.FirstOrDefault(hs =>hs.Id == historySystems.Max(c => c.Id));
                    if (historySystem == null)
                    {
                        // A system never approved has no snapshot, and the caller then receives
                        // null.
                        return null;
                    }
                    resule = ConverToSystemInfo(historySystem);
                    // Snapshot sub-types hang off the history row's Id, not the live system Id,
                    // and are ordered by Type then Name, as live details are.
                    foreach (HistorySystemInerType inerType in db.HistorySystemInerTypes.Where(i => i.SystemId == historySystem.Id).OrderBy(t => t.Type).ThenBy(t=>t.Name))
                    {
                        resule.SystemInerTypes.Add(ConverToReSystemInerType(inerType));
                    }
                    return resule;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 通过历史当前系统Id获取历史当前系统
        /// </summary>
        /// <param name="id">历史当前系统Id</param>
        /// <returns>历史当前系统</returns>
        public ReSystemInfo GetHistorySystemInfoById(int id)
        {
            try
            {
                ReSystemInfo resule = new ReSystemInfo();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Looks up a snapshot by its own history Id, unlike GetNearHistorySystemInfo,
                    // which takes the live system Id.
                    var historySystem = db.HistoySystemInfoes.FirstOrDefault(s => s.Id == id);
                    if (historySystem == null)
                    {
                        return null;
                    }
                    resule = ConverToSystemInfo(historySystem);
                    // Sub-types are loaded and ordered exactly as in GetNearHistorySystemInfo,
                    // each with its history devices, software, documents and tasks.
                    foreach (HistorySystemInerType inerType in db.HistorySystemInerTypes.Where(i => i.SystemId == historySystem.Id).OrderBy(t => t.Type).ThenBy(t => t.Name))
                    {
                        resule.SystemInerTypes.Add(ConverToReSystemInerType(inerType));
                    }
                    return resule;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 转移系统
        /// </summary>
        public int ChangeDefinePerson(List<ReSystemInfo> systems,int staffId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    foreach (ReSystemInfo system in systems)
                    {
                        // Each listed system is reassigned in this context's memory; nothing is
                        // written until the save after the loop.
                        SystemInfo query = db.SystemInfoes.FirstOrDefault(s => s.Id == system.Id);
                        if (query == null)
                        {
                            // The first unknown Id returns -1 before any save, so no system in the
                            // list is reassigned, including those already set in earlier
                            // iterations.
                            return -1;
                        }
                        query.DefinePersonId = staffId;
                    }
                    // Returns the number of rows written. A system that already had this staffId
                    // is not marked changed, so three systems with one already assigned give 2.
                    return db.SaveChanges();
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        #region 内部方法

        #region Model转换

        /// <summary>
        /// SystemInfo转换REsystemInfo
        /// </summary>
        private ReSystemInfo ConverToReSystemInfo(SystemInfo model,List<StaffInfo> staffInfos,List<FactoryInfo> factorys,List<SystemType> systemtypes,List<SystemInerType> systemInerTypes,List<DeviceInfo> devices,bool isDetail=true)
        {
            // A null row gives a null model, which callers such as GetSystemInfoById pass on
            // unchanged.
            if (model == null)
            {
                return null;
            }
            StaffInfo definePresonInfo = new StaffInfo();
            StaffInfo approveInfo = new StaffInfo();
            FactoryInfo factory = new FactoryInfo();
            SystemType type = new SystemType();
            List<SystemInerType> inerTypes = new List<SystemInerType>();
            // Projects come from the shared Session.Instance list, not from this context, so
            // project names reflect that cached list.
            ProjectManagement project = SYLERO.CarManager.ServiceHost.Common.Session.Instance.AllProjectInfos.FirstOrDefault(p => p.Id == model.ProjectId);
            DeviceInfo device = new DeviceInfo();
            definePresonInfo = staffInfos.FirstOrDefault(s => s.Id == model.DefinePersonId);
            approveInfo = staffInfos.FirstOrDefault(s => s.Id == model.ApproverId);
            factory = factorys.FirstOrDefault(f => f.Id == model.FactoryId);
            type = systemtypes.FirstOrDefault(t => t.Id == model.TypeId);
            inerTypes = systemInerTypes.Where(t => t.SystemId == model.Id).ToList();
            // When DeviceId is null, device stays the empty instance created above, so the Device
            // fields below come from that instance rather than from the "" and 0 fallbacks.
            if (model.DeviceId!=null)
            {
                device = devices.FirstOrDefault(d => d.Id ==model.DeviceId);
            }
            // DefinePersonId is cast without a null check, so a row without a responsible person
            // throws here. Null dates become DateTime.MinValue, and a null Status becomes
            // NotEnter.
            ReSystemInfo resule = new ReSystemInfo()
            {
                DefinePersonId = (int)model.DefinePersonId,
                DefinePersonName = definePresonInfo==null?"":definePresonInfo.Name,
                FactoryId = model.FactoryId,
                IsEnable = model.IsEnable == 1 ? true : false,
                FactoryName = factory == null ? "" : factory.FactoryName,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                Model = model.Model,
                TypeId = model.TypeId,
                TypeName = type == null ? "" : type.TypeName,
                AplicateDate = model.AplicateDate == null ? DateTime.MinValue : (DateTime)model.AplicateDate,
                ApproveDate = model.ApproveDate == null ? DateTime.MinValue : (DateTime)model.ApproveDate,
                AppriverName = approveInfo==null?"":approveInfo.Name,
                ApproverId = model.ApproverId==null?0:(int)model.ApproverId,
                RebackeReson = model.RebackeReson,
                ReviseRemark = model.ReviseRemark,
                Status = model.Status==null?ProjectStatusEnum.NotEnter:(ProjectStatusEnum)model.Status,
                ProjectId = model.ProjectId==null?0:(int)model.ProjectId,
                ProjectName = project == null ? "" : project.ProjectName,
                ProjectNo = project==null?"":project.ProjectNo,
                DeviceId = device==null?0:device.Id,
                DeviceName = device==null?"":device.Name,
                DeviceNo=device==null?"":device.No
            };
            // With isDetail, sub-types are sorted by Type then Name. Each one is built by
            // ConverToReSystemInerType, which queries its children through a new context.
            if (isDetail)
            {
                inerTypes = inerTypes.OrderBy(t => t.Type).ThenBy(t => t.Name).ToList();
                foreach (SystemInerType inerType in inerTypes)
                {
                    resule.SystemInerTypes.Add(ConverToReSystemInerType(inerType));
                }
            }
            return resule;
        }

        /// <summary>
        /// SystemInfo转换REsystemInfo
        /// </summary>
        private ReSystemInfo ConverToOnlyReSystemInfo(SystemInfo model)
        {
            if (model == null)
            {
                return null;
            }
            StaffInfo definePresonInfo = new StaffInfo();
            StaffInfo approveInfo = new StaffInfo();
            FactoryInfo factory = new FactoryInfo();
            SystemType type = new SystemType();
            List<SystemInerType> inerTypes = new List<SystemInerType>();
            // Each call opens its own context and runs several single-row queries, so list methods
            // pay these queries once per system listed.
            ProjectManagement project = SYLERO.CarManager.ServiceHost.Common.Session.Instance.AllProjectInfos.FirstOrDefault(p => p.Id == model.ProjectId);
            DeviceInfo device = new DeviceInfo();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                definePresonInfo = db.StaffInfoes.FirstOrDefault(s => s.Id == model.DefinePersonId);
                approveInfo = db.StaffInfoes.FirstOrDefault(s => s.Id == model.ApproverId);
                // Factories come from the shared Session cache; staff, type and device are read
                // from the database.
                factory = SYLERO.CarManager.ServiceHost.Common.Session.Instance.AllFactoryInfos.FirstOrDefault(f => f.Id == model.FactoryId);
                type = db.SystemTypes.FirstOrDefault(t => t.Id == model.TypeId);
                inerTypes = db.SystemInerTypes.Where(t => t.SystemId == model.Id).ToList();
                if (model.DeviceId != null)
                {
                    device = db.DeviceInfoes.FirstOrDefault(d => d.Id == model.DeviceId);
                }
            }
            // FactoryId and TypeId are cast from nullable values, so rows missing either throw.
            // IsSoftware is mapped from 1/0 to bool.
            ReSystemInfo resule = new ReSystemInfo()
            {
                DefinePersonId = (int)model.DefinePersonId,
                DefinePersonName = definePresonInfo == null ? "" : definePresonInfo.Name,
                FactoryId = (int)model.FactoryId,
                IsEnable = model.IsEnable == 1 ? true : false,
                FactoryName = factory == null ? "" : factory.FactoryName,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                Model = model.Model,
                TypeId = (int)model.TypeId,
                TypeName = type == null ? "" : type.TypeName,
                AplicateDate = model.AplicateDate == null ? DateTime.MinValue : (DateTime)model.AplicateDate,
                ApproveDate = model.ApproveDate == null ? DateTime.MinValue : (DateTime)model.ApproveDate,
                AppriverName = approveInfo == null ? "" : approveInfo.Name,
                ApproverId = model.ApproverId == null ? 0 : (int)model.ApproverId,
                RebackeReson = model.RebackeReson,
                ReviseRemark = model.ReviseRemark,
                Status = model.Status == null ? ProjectStatusEnum.NotEnter : (ProjectStatusEnum)model.Status,
                ProjectId = model.ProjectId == null ? 0 : (int)model.ProjectId,
                ProjectNo = project == null ? "" : project.ProjectNo,
                ProjectName = project == null ? "" : project.ProjectName,
                DeviceId = device == null ? 0 : device.Id,
                DeviceName = device == null ? "" : device.Name,
                DeviceNo=device==null?"":device.No,
                IsSoftware = model.IsSoftware==1?true:false
            };
            return resule;
        }
        /// <summary>
        /// SystemInerType转换ReSystemInerType
        /// </summary>
        private ReSystemInerType ConverToReSystemInerType(SystemInerType model)
        {
            ReSystemInerType resule = new ReSystemInerType()
            {
                Id = model.Id,
                Name = model.Name
            };
            // A null IsMixed counts as false, as does 0, and a null Type is treated as enum value
            // 0.
            resule.IsMixed = model.IsMixed != null && model.IsMixed != 0;
            resule.Type = (InrgroupType)(model.Type == null ? 0 : model.Type);
            List<SystemDevice> systemDevices = new List<SystemDevice>();
            List<SystemSoftWare> systemSoftWares = new List<SystemSoftWare>();
            List<ProductionDocmentInfo> systemDocments = new List<ProductionDocmentInfo>();
            List<ProductionTask> systemTasks = new List<ProductionTask>();
            // Children are read by InerTypeId through a separate context. Documents are converted
            // inside it, and each document conversion opens another context.
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                systemDevices = db.SystemDevices.Where(s => s.InerTypeId == model.Id).ToList();
                systemSoftWares = db.SystemSoftWares.Where(s => s.InerTypeId == model.Id).ToList();
                foreach (SystemDocment doc in db.SystemDocments.Where(d=>d.InerTypeId==model.Id))
                {
                    systemDocments.Add(ConverToProductionDocmentInfo(doc));
                }
                foreach (SystemTask task in db.SystemTasks.Where(d => d.InerTypeId == model.Id))
                {
                    systemTasks.Add(ConverToProductionTask(task));
                }
            }
            // Top-level devices are those with ParentId null or 0, and each collects the devices
            // whose ParentId equals its Id. Example: rows 1 (no parent), 2 and 3 (parent 1), 4
            // (parent 0) give entries 1 with parts 2, 3 and 4 with none.
            foreach (var d in systemDevices.Where(d => d.ParentId == null || d.ParentId == 0))
            {
                ReSystemDeive reDevice = ConverToReSystemDeive(d);
                foreach (SystemDevice dd in systemDevices.Where(i => i.ParentId == d.Id))
                {
                    // Only one level is built, so a device whose parent is itself a part does not
                    // appear in the result.
                    reDevice.子件集.Add(ConverToReSystemDeive(dd));
                }
                resule.SystemDevices.Add(reDevice);
            }
            foreach (SystemSoftWare systemSoftWare in systemSoftWares)
            {
                resule.ProductionSoftWareInfos.Add(ConverToProductionSoftWare(systemSoftWare));
            }
            // Documents and tasks replace the model's lists wholesale. Devices and software were
            // appended to the existing lists above.
            resule.SystemDocments = systemDocments;
            resule.SystemTasks = systemTasks;
            return resule;
        }
        /// <summary>
        /// SystemDevice转换ReSysremDeive
        /// </summary>
        private ReSystemDeive ConverToReSystemDeive(SystemDevice model)
        {
            // One query per device, through a fresh context each time.
            DeviceInfo device = new DeviceInfo();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                device = db.DeviceInfoes.FirstOrDefault(d => d.Id == model.DeviceId);
            }
            // DeviceId and Num are cast without null checks. A missing catalogue device leaves
            // name, unit, brand and model as "". IsPurchase is false for null or 0.
            ReSystemDeive resule = new ReSystemDeive()
            {
                DeviceId = (int)model.DeviceId,
                Id = model.Id,
                No = model.No,
                Num = (int)model.Num,
                DeviceName = device==null?"":device.Name,
                Unit = device==null?"":device.Unit,
                Brand = device==null?"":device.Brand,
                DeviceModel = device==null?"":device.Model,
                ParentId = model.ParentId==null?0:(int)model.ParentId,
                IsPurchase = model.IsPurchase==null?false:(model.IsPurchase==0?false:true)
            };
            return resule;
        }

        /// <summary>
        /// REsystemInfo转换SysremInfo
        /// </summary>
        private SystemInfo ConverToSystemInfo(ReSystemInfo model)
        {
            // DateTime.MinValue marks an unset date in the model and is stored as 1900-01-01. The
            // reverse converters map a null date back to MinValue, but leave a stored 1900-01-01
            // as it is.
            return new SystemInfo()
            {
                DefinePersonId = model.DefinePersonId,
                FactoryId = model.FactoryId,
                Id = model.Id,
                Name = model.Name,
                Model = model.Model,
                No = model.No,
                TypeId = model.TypeId,
                IsEnable = model.IsEnable ? 1 : 0,
                AplicateDate = model.AplicateDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.AplicateDate,
                ApproveDate = model.ApproveDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApproveDate,
                ApproverId = model.ApproverId,
                Status = (int)model.Status,
                RebackeReson = model.RebackeReson,
                ReviseRemark = model.ReviseRemark,
                ProjectId = model.ProjectId,
                DeviceId = model.DeviceId,
                IsSoftware = model.IsSoftware?1:0
            };
        }

        /// <summary>
        /// REsystemInerType转换SystemInerType
        /// </summary>
        private SystemInerType ConverToSystemInerType(ReSystemInerType model)
        {
            // The enum Type is stored as its int value, and IsMixed as 1/0.
            return new SystemInerType()
            {
                Id = model.Id,
                Name = model.Name,
                SystemId = model.SystemId,
                IsMixed = model.IsMixed ? 1 : 0,
                Type = (int)model.Type,
            };
        }
        /// <summary>
        /// REsystemDevice转换SystemDeive
        /// </summary>
        private SystemDevice ConverToSystemDevice(ReSystemDeive model)
        {
            // Every foreign key is taken from the model, which is why callers set InerTypeId and
            // ParentId on the model before converting.
            return new SystemDevice()
            {
                DeviceId = model.DeviceId,
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                No = model.No,
                Num = model.Num,
                ParentId = model.ParentId,
                IsPurchase = model.IsPurchase?1:0
            };
        }

        /// <summary>
        /// RePurchaseSoftWareInfo转换PurchaseSoftWare
        /// </summary>
        private SystemSoftWare ConverToProductionSoftWare(ProductionSoftWareInfo model)
        {
            // SoftWareId is taken from the nested SoftWareInfo rather than from model.SoftWareId,
            // so SoftWareInfo must not be null.
            return new SystemSoftWare()
            {
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                SoftWareId = model.SoftWareInfo.Id,
                No = model.SoftWareNo
            };
        }
        /// <summary>
        /// PurchaseSoftWare 转换RePurshaseSoftWareInfo
        /// </summary>
        private ProductionSoftWareInfo ConverToProductionSoftWare(SystemSoftWare model)
        {
            SoftWareInfo sInfo = new SoftWareInfo();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                // A missing software record leaves sInfo null, and that null becomes the result's
                // SoftWareInfo.
                sInfo = db.SoftWareInfoes.FirstOrDefault(s => s.Id == model.SoftWareId);
                if (sInfo != null)
                {
                    // Null columns of the loaded record are filled with 0 or MinValue on the
                    // entity itself. The context is disposed without saving, so only the returned
                    // object sees them.
                    sInfo.IsDelete = sInfo.IsDelete == null ? 0 : sInfo.IsDelete;
                    sInfo.StaffId = sInfo.StaffId == null ? 0 : sInfo.StaffId;
                    sInfo.OperaTime = sInfo.OperaTime == null ? DateTime.MinValue : sInfo.OperaTime;
                    sInfo.Extend = sInfo.Extend == null ? 0 : sInfo.Extend;
                    sInfo.FileSize = sInfo.FileSize == null ? 0 : sInfo.FileSize;
                }
            }
            // Id, InerTypeId and SoftWareId are cast without null checks; a null Extend becomes 0.
            return new ProductionSoftWareInfo()
            {
                Id = (int)model.Id,
                InerTypeId = (int)model.InerTypeId,
                SoftWareId = (int)model.SoftWareId,
                SoftWareInfo = sInfo,
                SoftWareNo = model.No,
                Extend = model.Extend == null ? 0 : (int)model.Extend
            };
        }
        /// <summary>
        /// REproductionDocment转换PurchsaeDocment
        /// </summary>
        private SystemDocment ConverToSystemDocment(ProductionDocmentInfo model)
        {
            // A field-for-field copy; InerTypeId must already be set on the model by the caller.
            return new SystemDocment()
            {
                DocmentId = model.DocmentId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                No = model.No
            };
        }
        /// <summary>
        /// PurchsaeDocment转换REpurchseInfoDocment
        /// </summary>
        private ProductionDocmentInfo ConverToProductionDocmentInfo(SystemDocment model)
        {
            DocmentInfo docment = new DocmentInfo();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                docment = db.DocmentInfoes.FirstOrDefault(s => s.Id == model.DocmentId);
                // A missing document record leaves docment null and Extend is not set.
                if (docment != null)
                    docment.Extend = docment.Extend == null ? 0 : docment.Extend;
            }
            // DocmentId, Extend and InerTypeId are cast without null checks, so documents lacking
            // any of them throw here.
            return new ProductionDocmentInfo()
            {
                DocmentId = (int)model.DocmentId,
                Extend = (int)model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                InerTypeId = (int)model.InerTypeId,
                No = model.No,
                DocmentInfo = docment
            };
        }
        /// <summary>
        /// REproductionTask转换PurchsaeTask
        /// </summary>
        private SystemTask ConverToSystemTask(ProductionTask model)
        {
            // A field-for-field copy, including the file path, icon and size; InerTypeId comes
            // from the model.
            return new SystemTask()
            {
                Describle = model.Describle,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                Name = model.Name,
                No = model.No,
                FilePath = model.FilePath,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize
            };
        }
        /// <summary>
        /// PurchsaeTask转换REpurchseInfoTask
        /// </summary>
        private ProductionTask ConverToProductionTask(SystemTask model)
        {
            // Schedule, charger and status fields are not read from the row. They get fixed
            // values: 1900-01-01 for the plan and actual dates, 0 for ids and status, an empty
            // charger name, and MinValue for AssignTime.
            return new ProductionTask()
            {
                Describle = model.Describle,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                Name = model.Name,
                No = model.No,
                PlanEndTime = new DateTime(1900, 1, 1),
                PlanStartTime = new DateTime(1900, 1, 1),
                StartTime = new DateTime(1900, 1, 1),
                EndTime = new DateTime(1900, 1, 1),
                ChargerId = 0,
                ProductStatus = 0,
                chargerName = "",
                ProductionSystemId = 0,
                ChangeStaffId = 0,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize == null ? 0 : model.FileSize,
                FilePath = model.FilePath,
                IsDelete = 0,
                AssignTime = DateTime.MinValue
            };
        }

        /// <summary>
        /// SystemDevice转换HistorySystemDevice
        /// </summary>
        private HistorySystemDevice ConverToHistorySystemDevice(SystemDevice model)
        {
            // SystemDeviceId and SystemInerTypeId keep the live Ids. The caller sets InerTypeId to
            // the snapshot sub-type afterwards.
            return new HistorySystemDevice()
            {
                DeviceId = model.DeviceId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                No = model.No,
                Num = model.Num,
                SystemDeviceId = model.Id,
                SystemInerTypeId = model.InerTypeId
            };
        }
        /// <summary>
        /// HistorySystemDevice 转换 SytemDevice
        /// </summary>
        private ReSystemDeive ConverToReSystemDeive(HistorySystemDevice model)
        {

            // One query per history device, to fill in catalogue name, unit, brand and model.
            DeviceInfo device = null;
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                device = db.DeviceInfoes.FirstOrDefault(s => s.Id == model.DeviceId);
            }
            // Id is the live device's Id, so when a snapshot is restored through ModifySystemInfo
            // the device matches its live row again. ParentId and IsPurchase keep their defaults.
            return new ReSystemDeive()
            {
                DeviceId = (int)model.DeviceId,
                InerTypeId = (int)model.SystemInerTypeId,
                No = model.No,
                Num = (int)model.Num,
                Id = model.SystemDeviceId,
                DeviceName = device==null?"":device.Name,
                Unit = device==null?"":device.Unit,
                Brand = device==null?"":device.Brand,
                DeviceModel = device==null?"":device.Model
            };
        }
        /// <summary>
        /// SystemDocment转换HistorySystemDocment
        /// </summary>
        private HistorySystemDocment ConverToHistorySystemDocment(SystemDocment model)
        {
            // SystemDocmentId keeps the live document Id for later restore. InerTypeId is set by
            // the caller.
            return new HistorySystemDocment()
            {
                DocmentId = model.DocmentId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                SystemInerTypeId = model.InerTypeId,
                No = model.No,
                SystemDocmentId = model.Id
            };
        }
        /// <summary>
        /// ReSystemInerType转换HistorySystemInerType
        /// </summary>
        private HistorySystemInerType ConverToHistorySystemInerType(ReSystemInerType model)
        {
            // SystemId here is the live one from the model. ChangSystemStatus overwrites it with
            // the history system's Id right after conversion.
            return new HistorySystemInerType()
            {
                Name = model.Name,
                SystemId = model.SystemId,
                SystemInerTypeId = model.Id,
                Type = (int)model.Type,
                IsMixed = model.IsMixed ? 1 : 0
            };
        }
        /// <summary>
        /// SystemSoftWare转换HistorySystemSoftWare
        /// </summary>
        private HistorySystemSoftWare ConverToHistorySystemSoftWare(SystemSoftWare model)
        {
            // SystemSoftWareId and SoftWareId keep the live Ids; the snapshot sub-type link is set
            // by the caller.
            return new HistorySystemSoftWare()
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                SystemInerTypeId = model.InerTypeId,
                No = model.No,
                SoftWareId = model.SoftWareId,
                SystemSoftWareId = model.Id
            };
        }
        /// <summary>
        /// SystemTask转换HistorySystemTask
        /// </summary>
        private HistorySystemTask ConverToHistorySystemTask(SystemTask model)
        {
            // A copy of the task's text and file fields, keeping the live Id in SystemTaskId.
            return new HistorySystemTask()
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                SystemInerTypeId = model.InerTypeId,
                No = model.No,
                Describle = model.Describle,
                Name = model.Name,
                SystemTaskId = model.Id,
                FileIcon = model.FileIcon,
                FilePath = model.FilePath,
                FileSize = model.FileSize
            };
        }
        /// <summary>
        /// HistorySystemDocment 转换 SystemDocment
        /// </summary>
        private ProductionDocmentInfo ConverToProductionDocmentInfo(HistorySystemDocment model)
        {
            DocmentInfo docment = new DocmentInfo();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                docment = db.DocmentInfoes.FirstOrDefault(s => s.Id == model.DocmentId);
                // As for live documents, a missing document record leaves Extend not set.
                if (docment != null)
                    docment.Extend = docment.Extend == null ? 0 : docment.Extend;
            }
            // Id is the live document Id kept in the snapshot; ProductionId is fixed at 0.
            return new ProductionDocmentInfo()
            {
                DocmentId = (int)model.DocmentId,
                Extend = (int)model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.SystemDocmentId,
                InerTypeId = (int)model.SystemInerTypeId,
                No = model.No,
                DocmentInfo = docment,
                ProductionId = 0
            };
        }
        /// <summary>
        /// HistorySystemInerType 转换 SysremInerType
        /// </summary>
        private ReSystemInerType ConverToReSystemInerType(HistorySystemInerType model)
        {
            // The returned Id is the live sub-type Id, so a restored snapshot updates the existing
            // sub-type instead of inserting a new one.
            ReSystemInerType resule = new ReSystemInerType()
            {
                Id = model.SystemInerTypeId,
                Name = model.Name
            };
            resule.IsMixed = model.IsMixed != null && model.IsMixed != 0;
            resule.Type = (InrgroupType)(model.Type == null ? 0 : model.Type);
            List<HistorySystemDevice> systemDevices = new List<HistorySystemDevice>();
            List<HistorySystemSoftWare> systemSoftWares = new List<HistorySystemSoftWare>();
            List<ProductionDocmentInfo> systemDocments = new List<ProductionDocmentInfo>();
            List<ProductionTask> systemTasks = new List<ProductionTask>();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                // History children are found by InerTypeId equal to this history sub-type's own
                // Id, the link set in ChangSystemStatus.
                systemDevices = db.HistorySystemDevices.Where(s => s.InerTypeId == model.Id).ToList();
                systemSoftWares = db.HistorySystemSoftWares.Where(s => s.InerTypeId == model.Id).ToList();
                foreach (HistorySystemDocment doc in db.HistorySystemDocments.Where(d => d.InerTypeId == model.Id))
                {
                    systemDocments.Add(ConverToProductionDocmentInfo(doc));
                }
                foreach (HistorySystemTask task in db.HistorySystemTasks.Where(d => d.InerTypeId == model.Id))
                {
                    systemTasks.Add(ConverToProductionTask(task));
                }
            }
            // Devices are listed flat, since history rows hold no ParentId to nest parts under.
            foreach (HistorySystemDevice d in systemDevices)
            {
                resule.SystemDevices.Add(ConverToReSystemDeive(d));
            }
            foreach (HistorySystemSoftWare systemSoftWare in systemSoftWares)
            {
                resule.ProductionSoftWareInfos.Add(ConverToProductionSoftWare(systemSoftWare));
            }
            resule.SystemDocments = systemDocments;
            resule.SystemTasks = systemTasks;
            return resule;
        }
        /// <summary>
        /// HistorySystemSoftWareTask转换SystemSoftWare
        /// </summary>
        private ProductionSoftWareInfo ConverToProductionSoftWare(HistorySystemSoftWare model)
        {
            SoftWareInfo sInfo = new SoftWareInfo();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                // As for live software, null columns are filled only on the returned object, and a
                // missing record gives a null SoftWareInfo.
                sInfo = db.SoftWareInfoes.FirstOrDefault(s => s.Id == model.SoftWareId);
                if (sInfo != null)
                {
                    sInfo.IsDelete = sInfo.IsDelete == null ? 0 : sInfo.IsDelete;
                    sInfo.StaffId = sInfo.StaffId == null ? 0 : sInfo.StaffId;
                    sInfo.OperaTime = sInfo.OperaTime == null ? DateTime.MinValue : sInfo.OperaTime;
                    sInfo.Extend = sInfo.Extend == null ? 0 : sInfo.Extend;
                    sInfo.FileSize = sInfo.FileSize == null ? 0 : sInfo.FileSize;
                }
            }
            // Id and InerTypeId are the live software and sub-type Ids stored in the snapshot.
            return new ProductionSoftWareInfo()
            {
                Id = (int)model.SystemSoftWareId,
                InerTypeId = (int)model.SystemInerTypeId,
                SoftWareId = (int)model.SoftWareId,
                SoftWareInfo = sInfo,
                SoftWareNo = model.No,
                Extend = model.Extend == null ? 0 : (int)model.Extend
            };
        }
        /// <summary>
        /// ReproductionSoftWareTask转换ProductionTask
        /// </summary>
        private ProductionTask ConverToProductionTask(HistorySystemTask model)
        {
            // Id and InerTypeId come from the stored live Ids. The schedule fields get the same
            // fixed values as for live tasks.
            return new ProductionTask()
            {
                Describle = model.Describle,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.SystemTaskId,
                InerTypeId = model.SystemInerTypeId,
                Name = model.Name,
                No = model.No,
                PlanEndTime = new DateTime(1900, 1, 1),
                PlanStartTime = new DateTime(1900, 1, 1),
                StartTime = new DateTime(1900, 1, 1),
                EndTime = new DateTime(1900, 1, 1),
                ChargerId = 0,
                ProductStatus = 0,
                chargerName = "",
                ProductionSystemId = 0,
                ChangeStaffId = 0,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize == null ? 0 : model.FileSize,
                FilePath = model.FilePath,
                AssignTime = DateTime.MinValue
            };
        }


        /// <summary>
        /// SystemInfo转换HistorySystemInfo
        /// </summary>
        private HistoySystemInfo ConverToHistoySystemInfo(SystemInfo model)
        {
            // SystemId links the snapshot to the live row. Every other field is copied as stored,
            // including Status and the approval fields just set by the caller.
            return new HistoySystemInfo()
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                DefinePersonId = model.DefinePersonId,
                FactoryId = model.FactoryId,
                IsDelete = model.IsDelete,
                IsEnable = model.IsEnable,
                Name = model.Name,
                Model = model.Model,
                No = model.No,
                ProductStatus = model.ProductStatus,
                Status = model.Status,
                TypeId = model.TypeId,
                SystemId = model.Id,
                AplicateDate = model.AplicateDate,
                ApproveDate = model.ApproveDate,
                ApproverId = model.ApproverId,
                RebackeReson = model.RebackeReson,
                ReviseRemark = model.ReviseRemark,
                ProjectId=model.ProjectId,
                DeviceId = model.DeviceId
            };
        }
        /// <summary>
        /// HistorySystemInfo 转换 SysremInfo
        /// </summary>
        private ReSystemInfo ConverToSystemInfo(HistoySystemInfo model)
        {
            // Builds a model from a snapshot row with lookups through its own context and the
            // Session caches. Sub-types are added by the callers that need them.
            if (model == null)
            {
                return null;
            }
            StaffInfo definePresonInfo = new StaffInfo();
            StaffInfo approveInfo = new StaffInfo();
            FactoryInfo factory = new FactoryInfo();
            SystemType type = new SystemType();
            List<SystemInerType> inerTypes = new List<SystemInerType>();
            ProjectManagement project = SYLERO.CarManager.ServiceHost.Common.Session.Instance.AllProjectInfos.FirstOrDefault(p => p.Id == model.ProjectId);
            DeviceInfo device = new DeviceInfo();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                definePresonInfo = db.StaffInfoes.FirstOrDefault(s => s.Id == model.DefinePersonId);
                approveInfo = db.StaffInfoes.FirstOrDefault(s => s.Id == model.ApproverId);
                factory = SYLERO.CarManager.ServiceHost.Common.Session.Instance.AllFactoryInfos.FirstOrDefault(f => f.Id == model.FactoryId);
                type = db.SystemTypes.FirstOrDefault(t => t.Id == model.TypeId);
                if (model.DeviceId!=null)
                {
                    device = db.DeviceInfoes.FirstOrDefault(d => d.Id == model.DeviceId);
                }
            }
            // Id is the history row's Id and SystemId the live system's, which ChangSystemStatus
            // swaps before restoring. DefinePersonId, FactoryId, TypeId and SystemId are cast
            // without null checks.
            ReSystemInfo resule = new ReSystemInfo()
            {
                DefinePersonId = (int)model.DefinePersonId,
                DefinePersonName = definePresonInfo == null ? "" : definePresonInfo.Name,
                FactoryId = (int)model.FactoryId,
                IsEnable = model.IsEnable == 1 ? true : false,
                FactoryName = factory == null ? "" : factory.FactoryName,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                Model = model.Model,
                TypeId = (int)model.TypeId,
                TypeName = type == null ? "" : type.TypeName,
                AplicateDate = model.AplicateDate == null ? DateTime.MinValue : (DateTime)model.AplicateDate,
                ApproveDate = model.ApproveDate == null ? DateTime.MinValue : (DateTime)model.ApproveDate,
                AppriverName = approveInfo == null ? "" : approveInfo.Name,
                ApproverId = model.ApproverId == null ? 0 : (int)model.ApproverId,
                RebackeReson = model.RebackeReson,
                ReviseRemark = model.ReviseRemark,
                SystemId=(int)model.SystemId,
                Status = model.Status == null ? ProjectStatusEnum.NotEnter : (ProjectStatusEnum)model.Status,
                ProjectId = model.ProjectId == null ? 0 : (int)model.ProjectId,
                ProjectName = project == null ? "" : project.ProjectName,
                ProjectNo = project == null ? "" : project.ProjectNo,
                DeviceId = device == null ? 0 : device.Id,
                DeviceName = device == null ? "" : device.Name,
                DeviceNo=device==null?"":device.No
            };
            return resule;
        }


        #endregion
        /// <summary>
        /// Gives rank 1 to NotCheck and Back and rank 2 to every other status, the same split the
        /// paging methods use to list pending systems first.
        /// </summary>
        private int OrderByStatus(ProjectStatusEnum status)
        {
            int result = 1;
            if (status == ProjectStatusEnum.NotCheck || status == ProjectStatusEnum.Back)
            {
                result = 1;
            }
            else
            {
                result = 2;
            }
            return result;
        }

        #endregion
    }
}
