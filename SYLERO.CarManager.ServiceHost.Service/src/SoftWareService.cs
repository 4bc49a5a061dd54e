/*
 * Manages software records and their change history through an Entity Framework context, and each
 * public method opens and disposes its own context for one unit of work. Adding, changing and
 * deleting a record also writes a row to HistorySoftWares with an operation label, so the history
 * table keeps a trail per software Id. Reads map entity rows into ResSoftWareInfo through private
 * converters, which resolve staff and type names either from lookup lists loaded once per call or,
 * for history rows, from per-row queries. Deletion picks between setting a soft-delete flag and
 * removing the row, depending on whether other tables reference the software. The combined
 * software listing comes from a stored procedure, and its rows are deduplicated, filtered and
 * paged in memory.
 */
using SYLERO.CarManager.ServiceHost.Common.Extension;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 软件管理服务（含历史软件管理）
    /// </summary>
    public class SoftWareService : ISoftWareService
    {
        #region ISoftWareService 成员
        /// <summary>
        /// 添加软件信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool AddSoftWareInfo(ResSoftWareInfo model)
        {

            try
            {
                // The context is created and disposed inside this call, so tracked entities never
                // outlive one method invocation.
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // The timestamp is set on the model before conversion so that the new
                    // SoftWareInfo row carries it; the history row gets its own DateTime.Now from
                    // ConverToHistorySoftWare.
                    model.OperaTime = DateTime.Now;
                    // Add returns the tracked entity, which is kept in info so that its
                    // database-assigned key can be read after the save.
                    var info = context.SoftWareInfoes.Add(ConverToSoftWareInfo(model));
                    // This first save must happen before the history row is built, because only
                    // then does info hold a usable Id.
                    context.SaveChanges();

                    // The converter copies SoftWareId from model.Id, and that value is replaced on
                    // the next line.
                    HistorySoftWare historyModel = ConverToHistorySoftWare(model);

                    // This runs after the first SaveChanges, so the inserted row already has its Id.
                    historyModel.SoftWareId = info.Id;
                    historyModel.OperaString = "新增软件信息";
                    context.HistorySoftWares.Add(historyModel);

                    // SaveChanges reports a count of zero or more, so this returns true whenever
                    // saving does not throw; failures surface as exceptions.
                    return context.SaveChanges() >= 0;
                }

            }
            catch (Exception)
            {

                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers see context and SaveChanges errors unchanged.
                throw;
            }


        }



        /// <summary>
        /// 根据ID集合删除软件
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeleteSoftWareInfo(List<ResSoftWareInfo> models)
        {

            try
            {

                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Physical deletions are collected here and removed together after the loop,
                    // while soft deletes only flip a flag on tracked entities; one SaveChanges at
                    // the end commits both kinds together with every history row.
                    var removeList = new List<SoftWareInfo>();
                    foreach (var item in models)
                    {

                        // An item whose Id matches no row is skipped without a history entry.
                        var store = context.SoftWareInfoes.FirstOrDefault(s => s.Id == item.Id);
                        if (store != null)
                        {
                            //如果软件信息被系统信息使用则逻辑删除
                            if (context.SystemSoftWares.FirstOrDefault(s => s.SoftWareId == store.Id) != null
                                || context.ProductionSoftWares.FirstOrDefault(p => p.SoftWareId == store.Id) != null
                                || context.HistoryProductionSoftWares.FirstOrDefault(hp => hp.SoftWareId == store.Id) != null
                                )
                            {
                                //修改项目逻辑删除
                                store.IsDelete = 1;
                                // The history entry is built from the caller's item, not from the
                                // stored row, so it records the field values that the client sent.
                                var historyItem = ConverToHistorySoftWare(item);
                                historyItem.OperaString = "作废软件信息";
                                context.HistorySoftWares.Add(historyItem);
                            }
                            else //寻找要物理删除的对象
                            {
                                removeList.Add(store);
                                var historyItem = ConverToHistorySoftWare(item);
                                historyItem.OperaString = "删除软件信息";
                                context.HistorySoftWares.Add(historyItem);
                            }
                        }

                    }

                    // An empty list here removes nothing and is harmless.
                    context.SoftWareInfoes.RemoveRange(removeList);


                    // Returns true only if at least one row was written; an empty input, or input
                    // containing only unknown Ids, yields false. A soft-deleted item still counts,
                    // because its flag update and history insert are both writes.
                    return context.SaveChanges() > 0;

                }

            }
            catch (Exception)
            {

                throw;
            }



        }


        /// <summary>
        /// 根据Id查询软件
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ResSoftWareInfo GetSoftWareInfoById(int id)
        {

            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Rows with IsDelete == 1 are treated as missing, and the caller gets null.
                    var softWareInfo = context.SoftWareInfoes.FirstOrDefault(s => s.Id == id && s.IsDelete != 1);
                    if (softWareInfo == null) return null;
                    // The full staff and type tables are loaded to resolve names for this one
                    // record; a name with no match comes back as an empty string.
                    return ConverToResSoftWareInfo(softWareInfo, context.StaffInfoes.ToList(), context.SoftWareTypes.ToList());

                }


            }
            catch (Exception)
            {

                throw;
            }


        }


        /// <summary>
        /// 分页查询软件列表TABLE
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public IEnumerable<ResSoftWareInfo> GetSoftWareInfosByPage(int pageIndex, int pageSize, string key, int typeId, out int totle)
        {

            try
            {
                List<ResSoftWareInfo> models = new List<ResSoftWareInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Id > 0 acts as the unfiltered base query, matching every row with a positive
                    // key, including soft-deleted ones.
                    var list = context.SoftWareInfoes.Where(p => p.Id > 0);

                    // typeId takes precedence: when it is nonzero, key is ignored and soft-deleted
                    // rows are excluded; only when typeId is 0 does the key text search apply, and
                    // that search has no IsDelete condition.
                    if (typeId != 0)
                    {
                        list = context.SoftWareInfoes.Where(d => d.TypeId == typeId && d.IsDelete != 1);
                    }
                    else if (!string.IsNullOrEmpty(key))
                    {
                        //根据: 名称   维护者   联系电话   手机   描述   版本

                        list = context.SoftWareInfoes.Where(p => p.Name.Contains(key)
                                  || p.Maintenancer.Contains(key)
                                  || p.Phone.Contains(key)
                                  || p.MobilePhone.Contains(key)
                                  || p.Describe.Contains(key)
                                  || p.Version.Contains(key)
                                  );
                    }
                    // The count runs before paging, so totle is the full number of matches, not
                    // the size of the page.
                    totle = list.Count();

                    // pageIndex is 1-based. For example, pageIndex 3 with pageSize 10 skips 20
                    // rows and returns rows 21 to 30, newest Id first. Ordering before Skip gives
                    // the pages a stable sequence.
                    list = list.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);


                    // The staff and type lists are loaded once and reused for every row on the
                    // page, instead of running two queries per row.
                    var staffList = context.StaffInfoes.ToList();

                    var softwareTypeList = context.SoftWareTypes.ToList();

                    // Enumerating list here is what actually executes the paged database query.
                    foreach (var item in list)
                    {
                        models.Add(ConverToResSoftWareInfo(item, staffList, softwareTypeList));
                    }

                    return models;

                }



            }
            catch (Exception)
            {

                throw;
            }

        }


        /// <summary>
        /// 是否存在相同名称，版本的软件
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool IsHaveSoftWareInfo(string name, string version)
        {
            // Stays false when no active row matches.
            bool bl = false;
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Name and version must both match exactly. Soft-deleted records do not count,
                    // so a deleted name and version pair can be registered again.
                    var store = context.SoftWareInfoes.FirstOrDefault(s => s.Name == name && s.Version == version && s.IsDelete != 1);
                    if (store != null) bl = true;

                }

            }
            catch (Exception)
            {
                throw;
            }
            return bl;
        }

        /// <summary>
        /// 修改软件信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModifySoftWareInfo(ResSoftWareInfo model)
        {

            try
            {

                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    bool isModify = false;
                    // The lookup ignores IsDelete, so a soft-deleted record can still be modified.
                    var store = context.SoftWareInfoes.FirstOrDefault(p => p.Id == model.Id);
                    if (store == null) return false;
                    // Each field follows the same pattern: compare the stored value with the new
                    // one to set isModify, then assign it unconditionally. The entity therefore
                    // always ends up matching the model, and isModify only decides whether
                    // OperaTime is refreshed and a history row is written.
                    if (!store.Describe.Equals(model.Describe)) isModify = true;
                    store.Describe = model.Describe;

                    if (!store.Extend.Equals(model.Extend)) isModify = true;
                    store.Extend = model.Extend;

                    //旧数据为空无法比较
                    if (model.ExtendEx != null)
                    {
                        // ExtendEx is compared and overwritten only when the model supplies a
                        // value; a null ExtendEx leaves the stored value untouched.
                        if (!store.ExtendEx.Equals(model.ExtendEx)) isModify = true; ;
                        store.ExtendEx = model.ExtendEx;
                    }

                    if (!store.Name.Equals(model.Name)) isModify = true; ;
                    store.Name = model.Name;

                    if (!store.Version.Equals(model.Version)) isModify = true; ;
                    store.Version = model.Version;

                    if (!store.Maintenancer.Equals(model.Maintenancer)) isModify = true;
                    store.Maintenancer = model.Maintenancer;

                    if (!store.Phone.Equals(model.Phone)) isModify = true; ;
                    store.Phone = model.Phone;

                    if (!store.MobilePhone.Equals(model.MobilePhone)) isModify = true; ;
                    store.MobilePhone = model.MobilePhone;

                    if (!store.TypeId.Equals(model.TypeId)) isModify = true; ;
                    store.TypeId = model.TypeId;

                    // A stored null FTPPath counts as a change even when the model's path is also
                    // null. For example, null stored and null sent still sets isModify to true.
                    if (store.FTPPath == null)
                    {
                        isModify = true;
                    }
                    else
                      if (!store.FTPPath.Equals(model.FTPPath)) isModify = true;

                    store.FTPPath = model.FTPPath;

                    // FileSize follows the same rule: no stored value counts as a change.
                    // Otherwise the nullable Equals compares values, so stored 100 and sent 100 is
                    // not a change.
                    if (!store.FileSize.HasValue)
                    {
                        isModify = true;
                    }
                    else
                      if (!store.FileSize.Equals(model.FileSize)) isModify = true;
                    store.FileSize = model.FileSize;

                    // FileIcon uses the same rule, where a null stored icon always marks the
                    // record as modified.
                    if (store.FileIcon == null)
                    {
                        isModify = true;
                    }
                    else
                    if (!store.FileIcon.Equals(model.FileIcon)) isModify = true;
                    store.FileIcon = model.FileIcon;

                    // IsOverdue is copied without taking part in the comparison, so changing only
                    // this field writes no history row and keeps the old OperaTime.
                    store.IsOverdue = model.IsOverdue.Value;//(没有判断null值)

                    if (isModify)
                    {
                        store.OperaTime = DateTime.Now;
                        //非项目直接修改，修改后添加一条信息到历史表
                        var historyModel = ConverToHistorySoftWare(model);


                        // The history row carries SoftWareId from model.Id, which links it to this
                        // record in the history listing.
                        historyModel.OperaString = "修改软件信息";
                        context.HistorySoftWares.Add(historyModel);


                    }

                    // Returns true whenever saving does not throw, including the case where
                    // nothing changed and zero rows were written.
                    return context.SaveChanges() >= 0;

                }

            }
            catch (Exception)
            {

                throw;
            }



        }


        /// <summary>
        /// 根据软件Id分页查询历史软件列表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IEnumerable<ResSoftWareInfo> GetHistorySoftWareInfosBysoftId(int pageIndex, int pageSize, int id, out int totle)
        {

            try
            {
                List<ResSoftWareInfo> models = new List<ResSoftWareInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // The history for one software Id holds every labelled operation written by
                    // add, modify, void and delete.
                    var list = context.HistorySoftWares.Where(s => s.SoftWareId == id);

                    totle = list.Count();

                    // Newest history entries come first, and paging follows the same 1-based
                    // arithmetic as the software list.
                    list = list.OrderByDescending(s => s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    foreach (var item in list)
                    {
                        // This converter opens a new context and runs two lookups for each row, so
                        // a page of 10 entries costs 20 extra queries.
                        models.Add(ConverToResSoftWareInfo(item));
                    }


                    return models;

                }

            }
            catch (Exception)
            {

                throw;
            }


        }



        /// <summary>
        /// 查询所有软件信息列表（含条件查询和分页）
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<AllSoftwareInfo> GetAllSoftwareInfosByPage(int pageIndex, int pageSize, AllSoftwareInfo model, DateTime startDate, DateTime endDate, ref int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    List<AllSoftwareInfo> models = new List<AllSoftwareInfo>();

                    // The whole procedure result is materialised and deduplicated with
                    // ListDistinct; from here on, all filtering, counting and paging run on the
                    // in-memory list.
                    var list = context.PROCEDURE_SelectAllSoftwares().Distinct(new ListDistinct()).ToList();


                    // Each filter applies only when its criterion is set: a project Id greater
                    // than 0, a non-empty name, both dates different from MinValue, and a type
                    // greater than 0.
                    if (model.ProjectId > 0)
                    {
                        list = list.FindAll(d => d.ProjectId == model.ProjectId);
                    }

                    if (!string.IsNullOrEmpty(model.SoftwareName))
                    {
                        list = list.FindAll(d => d.SoftwareName != null && d.SoftwareName.Contains(model.SoftwareName));
                    }

                    if (startDate != DateTime.MinValue && endDate != DateTime.MinValue)
                    {
                        // Both bounds are exclusive, and they are compared against the
                        // extension-converted start and end values; supplying only one of the two
                        // dates applies no date filter.
                        list = list.FindAll(d => d.Datetime > startDate.ToStartDateTime() && d.Datetime < endDate.ToEndDateTime());
                    }


                    if (model.Type > 0)
                    {
                        list = list.FindAll(d => d.Type == model.Type);
                    }


                    // The total is taken after filtering but before paging.
                    totle = list.Count(); //查询总数


                    //分页
                    list = list.OrderBy(d => d.ProjectId).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();


                    // pm is the DbSet itself, so each FirstOrDefault below sends its own database
                    // query for every row on the page.
                    var pm = context.ProjectManagements;

                    foreach (var item in list)
                    {
                        // A null ProjectId is normalised to 0 so that the project lookup and the
                        // mapped ProjectId stay numeric.
                        if (!item.ProjectId.HasValue)
                        {
                            item.ProjectId = 0;
                        }
                        var projectItem = pm.FirstOrDefault(p => p.Id == item.ProjectId);


                        // When SoftwareName is empty, the name falls back to the text after the
                        // last '/', so "/a/b/tool.exe" becomes "tool.exe". A path with no '/'
                        // gives an index of -1, and Substring(0) then returns the whole path.
                        // ProjectName is formatted as "Name(No)", or left empty when no project
                        // matches.
                        AllSoftwareInfo temp = new AllSoftwareInfo
                        {
                            SoftwareId = item.SoftwareId,
                            SoftwareName = string.IsNullOrEmpty(item.SoftwareName) ? item.FilePath.Substring(item.FilePath.LastIndexOf('/') + 1) : item.SoftwareName,
                            FileIcon = item.FileIcon,
                            FileSize = item.FileSize.HasValue ? (int)item.FileSize : 0,
                            FilePath = item.FilePath,
                            ProjectId = item.ProjectId.HasValue ? (int)item.ProjectId : 0,
                            ProjectName = projectItem == null ? "" : String.Format("{0}({1})", projectItem.ProjectName, projectItem.ProjectNo),
                            Datetime = item.Datetime.Value,
                            Type = item.Type.HasValue ? item.Type.Value : 0,
                            SystemName = string.Format("{0}({1})", item.SystemName, item.SystemNo)
                        };

                        // Rows of Type 3 have their project and system names blanked after
                        // mapping.
                        if (temp.Type == 3)//常规软件
                        {
                            temp.ProjectName = "";
                            temp.SystemName = "";
                        }

                        // Rows that the model does not filter out are all added here, in ProjectId
                        // order.
                        models.Add(temp);
                    }




                    return models;
                }

            }
            catch (Exception)
            {

                throw;
            }


        }


        /// <summary>
        /// 相同历史软件去重
        /// </summary>
        private class ListDistinct : IEqualityComparer<PROCEDURE_SelectAllSoftwares_Result>
        {

            #region IEqualityComparer<PROCEDURE_SelectAllSoftwares_Result> 成员

            /// <summary>
            /// Two rows count as duplicates when file path, project Id, system name and system
            /// number all match; other columns, such as Datetime, are ignored, and Distinct keeps
            /// the first occurrence.
            /// </summary>
            public bool Equals(PROCEDURE_SelectAllSoftwares_Result x, PROCEDURE_SelectAllSoftwares_Result y)
            {
                if (x.FilePath == y.FilePath
                 && x.ProjectId == y.ProjectId
                 && x.SystemName == y.SystemName
                 && x.SystemNo == y.SystemNo)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Distinct compares hash codes first and calls Equals only for rows whose hashes
            /// match, so this value must be the same for any two rows that Equals treats as equal.
            /// </summary>
            public int GetHashCode(PROCEDURE_SelectAllSoftwares_Result obj)
            {
                if (obj != null)
                {
                    return obj.ToString().GetHashCode();
                }
                else
                {
                    return 0;
                }
            }

            #endregion
        }





        #endregion

        #region private method

        /// <summary>
        /// The history row copies the descriptive fields and stamps the current time, but it does
        /// not copy Extend, ExtendEx or IsOverdue. Callers set OperaString, and sometimes
        /// SoftWareId, after conversion.
        /// </summary>
        private HistorySoftWare ConverToHistorySoftWare(ResSoftWareInfo model)
        {
            HistorySoftWare historyModel = new HistorySoftWare
            {
                Describe = model.Describe,
                Maintenancer = model.Maintenancer,
                MobilePhone = model.MobilePhone,
                Name = model.Name,
                Phone = model.Phone,
                SoftWareId = model.Id,
                TypeId = model.TypeId,
                Version = model.Version,
                StaffId = model.StaffId,
                OperaTime = DateTime.Now,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize,
                FTPPath = model.FTPPath
            };
            return historyModel;
        }


        /// <summary>
        /// Used only for history rows: Extend is fixed at 0, IsHistory is true and IsDelete is 0,
        /// whatever the state of the live record. Staff and type names come from a dedicated
        /// context and default to empty strings when not found.
        /// </summary>
        private ResSoftWareInfo ConverToResSoftWareInfo(HistorySoftWare model)
        {
            StaffInfo staffInfo = null;
            SoftWareType softWareType = null;

            using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
            {
                staffInfo = context.StaffInfoes.FirstOrDefault(s => s.Id == model.StaffId);
                softWareType = context.SoftWareTypes.FirstOrDefault(s => s.Id == model.TypeId);

            }


            return new ResSoftWareInfo
            {
                Describe = model.Describe,
                Extend = 0,
                Id = model.Id,
                IsHistory = true,
                Maintenancer = model.Maintenancer,
                MobilePhone = model.MobilePhone,
                Name = model.Name,
                OperaString = model.OperaString,
                OperaTime = model.OperaTime,
                Phone = model.Phone,
                Version = model.Version,
                TypeId = model.TypeId,
                StaffId = model.StaffId,
                StaffName = staffInfo == null ? "" : staffInfo.Name,
                TypeName = softWareType == null ? "" : softWareType.TypeName,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize == null ? 0 : model.FileSize,
                FTPPath = model.FTPPath,
                IsDelete = 0

            };
        }

        /// <summary>
        /// Names are resolved against the preloaded lists in memory, so no query runs per row.
        /// OperaString is empty and OperaTime is MinValue because a live record carries no
        /// operation. A null StaffId, FileSize or IsOverdue is mapped to 0.
        /// </summary>
        private ResSoftWareInfo ConverToResSoftWareInfo(SoftWareInfo model, List<StaffInfo> staffInfos, List<SoftWareType> softWareTypes)
        {
            StaffInfo staffInfo = null;
            SoftWareType softWareType = null;


            staffInfo = staffInfos.FirstOrDefault(s => s.Id == model.StaffId);
            softWareType = softWareTypes.FirstOrDefault(s => s.Id == model.TypeId);



            return new ResSoftWareInfo
            {
                Describe = model.Describe,
                Extend = 0,
                Id = model.Id,
                IsHistory = false,
                Maintenancer = model.Maintenancer,
                MobilePhone = model.MobilePhone,
                Name = model.Name,
                Phone = model.Phone,
                Version = model.Version,
                TypeId = model.TypeId,
                StaffId = model.StaffId == null ? 0 : model.StaffId,
                StaffName = staffInfo == null ? "" : staffInfo.Name,
                OperaString = "",
                OperaTime = DateTime.MinValue,
                TypeName = softWareType == null ? "" : softWareType.TypeName,
                ExtendEx = model.ExtendEx,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize == null ? 0 : model.FileSize,
                FTPPath = model.FTPPath,
                IsOverdue = model.IsOverdue == null ? 0 : model.IsOverdue.Value,
                IsDelete = model.IsDelete


            };
        }

        /// <summary>
        /// This is the inverse mapping used for inserts. It copies every field as given, including
        /// IsDelete and IsOverdue, and it takes OperaTime from the model, which the caller sets
        /// beforehand.
        /// </summary>
        private SoftWareInfo ConverToSoftWareInfo(ResSoftWareInfo model)
        {
            return new SoftWareInfo
            {
                Describe = model.Describe,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                IsDelete = model.IsDelete,
                Maintenancer = model.Maintenancer,
                MobilePhone = model.MobilePhone,
                Name = model.Name,
                OperaTime = model.OperaTime,
                Phone = model.Phone,
                StaffId = model.StaffId,
                TypeId = model.TypeId,
                Version = model.Version,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize,
                FTPPath = model.FTPPath,
                IsOverdue = model.IsOverdue
            };
        }


        #endregion
    }
}
