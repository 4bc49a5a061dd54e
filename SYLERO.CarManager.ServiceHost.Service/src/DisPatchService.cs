/*
 * Stores, updates, deletes and pages dispatch records together with their attached images, and
 * dispatch opinion records together with their attached files, through an Entity Framework
 * context. Each public method opens its own context, so calls share no state. The add methods
 * convert the incoming model to an entity and save once, so they can read its Id. They then add or
 * overwrite child rows that point at that Id and save again. The paging methods start from
 * DispatchInfoes filtered by Type, narrow the query by the user's RepairRight text and by the
 * caller's filters, count, then take one page. They load whole lookup tables once so
 * ConverToResDispatchInfo can resolve names in memory. An unset date (DateTime.MinValue) is stored
 * as 1900-01-01, and for opinions that value is turned back into MinValue on read.
 */
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Linq;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 调度信息--业务层
    /// </summary>
    public class DisPatchService : IDisPatchService
    {
        #region 新增调度信息

        /// <summary>
        /// 新增调度信息
        /// </summary>
        /// <returns>成功返回调度单Id，失败返回-1 </returns>
        public int AddDispatchOfRepair(ResDispatchInfo model)
        {
            try
            {
                // The context is disposed when the block ends, and both SaveChanges calls below
                // write through this same context.
                using (var db = new SYLEROCarManagerEntities())
                {
                    // A new dispatch always starts as 未提交 with the current time as its submit
                    // date, whatever status and date the caller sent.
                    model.Status = DispatchStatus.未提交;
                    model.SubmintDate = DateTime.Now;
                    // An unset SolveDate (DateTime.MinValue, the DateTime default) is stored as
                    // 1900-01-01; any other value is kept. ConverToDispatchInfo copies dates as
                    // they are, so this has to happen before the conversion on the next line.
                    model.SolveDate = model.SolveDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SolveDate;
                    // The entity takes every field from the model, including model.Id, Status,
                    // SubmintDate and the SolveDate normalized above.
                    var dispatchInfo = ConverToDispatchInfo(model);
                    db.DispatchInfoes.Add(dispatchInfo);
                    // The dispatch row is saved before the images are handled, so the Id read on
                    // the next line is the stored row's key, which every image row below uses.
                    db.SaveChanges();

                    //获取调度单的ID号
                    var dispathId = dispatchInfo.Id;

                    //保存图像URL
                    model.DispatchImageInfos.ForEach(m =>
                    {
                        // The stored image is looked up by the dispatch model's Id, not by the
                        // image's own Id. With no match a new row is added. With a match that row
                        // is overwritten by the current image's fields, so with several images the
                        // last one processed wins.
                        var dispatchImage = db.DispatchImages.FirstOrDefault(dm => dm.Id == model.Id);
                        if (dispatchImage == null)
                        {
                            // Writes the new dispatch Id back into the caller's image info as well
                            // as into the new row.
                            m.DispatchId = dispathId;
                            db.DispatchImages.Add(new DispatchImage
                            {
                                DispatchId = dispathId,
                                Extend = m.Extend,
                                ExtendEx = m.ExtendEx,
                                FileIcon = m.FileIcon,
                                FileSize = m.FileSize,
                                ImagePath = m.ImagePath,
                                Type = m.Type,
                                UpPersonId = m.UpPersonId,

                            });
                        }
                        else
                        {
                            // The overwritten row takes its DispatchId from the incoming image
                            // info, not from dispathId. It keeps the new dispatch only if the
                            // caller's value already points there.
                            dispatchImage.DispatchId = m.DispatchId;
                            dispatchImage.ImagePath = m.ImagePath;
                            dispatchImage.Type = m.Type;
                            dispatchImage.FileSize = m.FileSize;
                            dispatchImage.FileIcon = m.FileIcon;
                            dispatchImage.UpPersonId = m.UpPersonId;
                            dispatchImage.ExtendEx = m.ExtendEx;
                            dispatchImage.Extend = m.Extend;
                        }
                    });


                    // The second save writes the image rows. SaveChanges returns the number of
                    // rows written and reports failures by throwing, so a completed call returns
                    // the new dispatch Id.
                    return db.SaveChanges() >= 0 ? dispathId : -1;
                }
            }
            catch
            {
                // The bare throw rethrows the original exception with its stack trace, so the
                // caller sees the failure from the database layer as it was.
                throw;
            }
        }
        #endregion
        #region 新增调度意见单
        /// <summary>
        /// 新增调度意见单
        /// </summary>
        /// <returns>成功返回意见单Id，失败返回-1 </returns>
        public int AddDispatchOpinionInfo(DispatchOpinionInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // ConverToDispatchOpinion does not copy an Id. The opinion is saved first so
                    // its stored Id can be read and used by the file rows below.
                    var dispatchOpinion = ConverToDispatchOpinion(model);
                    db.DispatchOpinions.Add(dispatchOpinion);
                    db.SaveChanges();
                    int dispathOpinionId = dispatchOpinion.Id;

                    // Each delivered file becomes a DispatchOpinionFile row linked to the opinion
                    // saved above.
                    model.DeliverFileInfos.ForEach(m =>
                    {
                        // The lookup matches stored file rows against the opinion model's Id, not
                        // the file's. With no match a new row is added; otherwise that existing
                        // row is moved under the new opinion.
                        var dispatchOpinionFile =
                            db.DispatchOpinionFiles.FirstOrDefault(dm => dm.Id == model.Id);
                        if (dispatchOpinionFile == null)
                        {
                            db.DispatchOpinionFiles.Add(new DispatchOpinionFile
                            {
                                DispatchOpinionId = dispathOpinionId,
                                FileIcon = m.FileIcon,
                                FileName = m.Name,
                                FilePath = m.FilePath,
                                FileSize = m.FileSize

                            });
                        }
                        else
                        {
                            // An existing row is re-pointed to the new opinion and its icon, name,
                            // path and size are replaced with the incoming file's values.
                            dispatchOpinionFile.DispatchOpinionId = dispathOpinionId;
                            dispatchOpinionFile.FileIcon = m.FileIcon;
                            dispatchOpinionFile.FileName = m.Name;
                            dispatchOpinionFile.FileSize = m.FileSize;
                            dispatchOpinionFile.FileIcon = m.FileIcon;
                            dispatchOpinionFile.FilePath = m.FilePath;
                            dispatchOpinionFile.FileSize = m.FileSize;

                        }
                    });


                    // Writes the file rows. A completed save returns the new opinion's Id, and
                    // database errors arrive as exceptions.
                    return db.SaveChanges() >= 0 ? dispathOpinionId : -1;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region 修改调度信息
        /// <summary>
        /// 修改调度信息
        /// </summary>
        /// <returns></returns>
        public bool ChangeDispatchOfRepairStatus(ResDispatchInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The loaded entity is tracked by the context, so the assignments below are
                    // written by the SaveChanges at the end.
                    var dispatch = db.DispatchInfoes.FirstOrDefault(d => d.Id == model.Id);

                    // Demand and plan dispatches use DispatchStatus: 需求调度 and every type whose
                    // enum value is at or above 需求开发. The >= comparison relies on the numeric
                    // order of DispatchType.
                    if (model.Type == DispatchType.需求调度 || model.Type >= DispatchType.需求开发)
                    {
                        // Solve date, solver and solve opinion are stamped only when the status
                        // reaches 已解决 or 已评价. Other statuses leave any earlier solve data
                        // untouched.
                        if (model.Status == DispatchStatus.已解决 || model.Status == DispatchStatus.已评价)
                        {
                            dispatch.SolveDate = DateTime.Now;
                            dispatch.SolverId = model.SolverId;
                            dispatch.SolveOpinion = model.SolveOpinion;
                        }
                        // The status is stored as the integer value of the enum, for every status
                        // and not only the solved ones.
                        dispatch.Status = (int)model.Status;
                    }

                    // Problem dispatches keep their RepairProblemStatus in the same Status column.
                    // ConverToResDispatchInfo uses the record's Type to decide which enum the
                    // column is read back into.
                    if (model.Type == DispatchType.问题调度)
                    {
                        // The column is written for every problem status. Solve data below is
                        // stamped only for the two final states, as in the branch above.
                        dispatch.Status = (int)model.RepairProblemStatus;
                        if (model.RepairProblemStatus == RepairProblemStatus.已解决
                            || model.RepairProblemStatus == RepairProblemStatus.已评价)
                        {
                            dispatch.SolveDate = DateTime.Now;
                            dispatch.SolverId = model.SolverId;
                            dispatch.SolveOpinion = model.SolveOpinion;
                        }
                    }
                    // Returns true once the save completes; a failed save throws instead of
                    // returning false.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region 删除调度信息
        /// <summary>
        /// 删除调度信息
        /// </summary>
        /// <returns></returns>
        public bool DeleteDispatchOfRepair(ResDispatchInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Finds the dispatch by the Id carried in the model.
                    var dispatch = db.DispatchInfoes.FirstOrDefault(d => d.Id == model.Id);

                    // Only records with raw Type 1 are removed, the same value the repair paging
                    // queries select. For any other type nothing is deleted, yet the method still
                    // returns true.
                    if (dispatch.Type == 1)
                    {
                        db.DispatchInfoes.Remove(dispatch);
                    }
                    // SaveChanges writes the removal, or nothing when the type did not match.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region 删除调度意见单
        /// <summary>
        /// 删除调度意见单
        /// </summary>
        /// <returns></returns>
        public bool DeleteDispatchOpinionInfo(DispatchOpinionInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Looks up the opinion by the model's Id.
                    var dispatch = db.DispatchOpinions.FirstOrDefault(d => d.Id == model.Id);

                    // The opinion is removed only if it exists.
                    if (dispatch != null) db.DispatchOpinions.Remove(dispatch);
                    // Files with DispatchOpinionId equal to the model's Id are removed whether or
                    // not the opinion was found, so leftover files are deleted too.
                    var list = db.DispatchOpinionFiles.Where(df => df.DispatchOpinionId == model.Id);
                    db.DispatchOpinionFiles.RemoveRange(list);
                    // The opinion and its files are deleted in a single SaveChanges.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion
        #region 召回调度意见单内容
        /// <summary>
        /// 召回调度意见单内容
        /// </summary>
        /// <param name="dispatchInfoId">此id标识为调度信息的Id</param>
        /// <returns></returns>
        public IEnumerable<DispatchOpinionInfo> GetDispatchOpinionInfos(int dispatchInfoId)
        {
            try
            {
                // The list is filled while the context is open, so callers get data that no longer
                // depends on the context.
                List<DispatchOpinionInfo> list = new List<DispatchOpinionInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Not run yet; the query executes when the foreach below enumerates it.
                    var dispatchOpinions = db.DispatchOpinions.Where(d => d.DispatchInfoId == dispatchInfoId);
                    // The whole staff table is loaded once so initiator and reply names can be
                    // resolved in memory for every opinion.
                    var staffInfos = db.StaffInfoes.ToList();

                    // For each opinion of the given dispatch, its files are fetched with a
                    // separate query.
                    foreach (var dispatch in dispatchOpinions)
                    {
                        // Builds the opinion view model with staff names resolved from the
                        // preloaded list.
                        var vm = ConverToDispatchOpinionInfo(dispatch, staffInfos);
                        var dispatchOpinionsFiles =
                            db.DispatchOpinionFiles.Where(df => df.DispatchOpinionId == dispatch.Id);
                        foreach (var m in dispatchOpinionsFiles)
                        {
                            // A null icon becomes an empty byte array and a null size becomes 0.
                            // DeliverId is the owning opinion's Id.
                            vm.DeliverFileInfos.Add(new DeliverFileInfo
                            {
                                DeliverId = dispatch.Id,
                                FileIcon = m.FileIcon == null ? new byte[0] : m.FileIcon,
                                FilePath = m.FilePath,
                                FileSize = (float)(m.FileSize ?? 0),
                                Name = m.FileName
                            });
                        }
                        // The opinion is added to the result after all its files have been
                        // attached.
                        list.Add(vm);
                    }
                    // Opinions are returned in the order the database delivers them; no ordering
                    // is applied.
                    return list;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region 调度管理界面分页获取数据（老程序）
        /// <summary>
        /// 调度管理界面分页获取数据
        /// </summary>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="keWord">搜索关键字</param>
        /// <param name="totle">获取数据总数</param>
        public IEnumerable<ResDispatchInfo> GetDispatchsOfRepairBypage(int pageIndex, int pageSize, string keWord, int staffId, out int totle)
        {
            try
            {
                List<ResDispatchInfo> list = new List<ResDispatchInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // This older listing covers only records with raw Type 1.
                    var query = db.DispatchInfoes.Where(d => d.Type == 1);

                    // Joins users to staff on StaffNo = No and takes the RepairRight text of the
                    // staff member with Id staffId. FirstOrDefault runs as part of the database
                    // query.
                    var repairRight = (from u in db.UserInfoes
                                       join s in db.StaffInfoes on u.StaffNo equals s.No
                                       select new { u.RepairRight, s.Id }).FirstOrDefault(s => s.Id == staffId);
                    // With staffId 0 or less no visibility filter is applied, so every Type 1
                    // record matches, and repairRight is not read.
                    if (staffId > 0)
                    {
                        // RepairRight is text searched for the names of four DisPathType values.
                        // If none of the four names appears, the user is limited to 共享问题 records.
                        if (!repairRight.RepairRight.Contains(DisPathType.共享问题.ToString())
                            && !repairRight.RepairRight.Contains(DisPathType.个人问题.ToString())
                            && !repairRight.RepairRight.Contains(DisPathType.部门问题.ToString())
                            && !repairRight.RepairRight.Contains(DisPathType.公司问题.ToString()))
                        {
                            // Shows the user's own records at any status, plus other records with
                            // Status above 0, both only with RightType 共享问题. For example, staff 5
                            // sees their own record with Status 0 but not another staff member's
                            // record with Status 0.
                            query = query.Where(p => (p.StaffId == staffId  || p.Status > 0) && p.RightType == (int)DisPathType.共享问题);
                        }
                        else
                        {
                            // A user holding any of the four rights gets the same
                            // own-or-Status-above-0 rule without a RightType limit.
                            query = query.Where(p => (p.StaffId == staffId || p.Status > 0));
                        }
                    }
                    #region 筛选条件的处理
                    // An empty or null keyword leaves the query unfiltered. Otherwise Title must
                    // contain it, which Entity Framework turns into a SQL LIKE.
                    if (!string.IsNullOrEmpty(keWord))
                    {
                        query = query.Where(p => p.Title.Contains(keWord));
                    }
                    #endregion

                    // Counted before Skip/Take, so totle is the number of matches over all pages,
                    // not the size of this page.
                    totle = query.Count();
                    // pageIndex is 1-based: pageIndex 3 with pageSize 10 skips 20 rows and returns
                    // rows 21 to 30 in Status order. OrderBy is required because LINQ to Entities
                    // only allows Skip on an ordered query.
                    query = query.OrderBy(d => d.Status).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                    // Whole lookup tables are read once per call and handed to the converter, so
                    // each record is converted without further queries.
                    var productions = db.ProductionInfoes.ToList();
                    var projectManagements = db.ProjectManagements.ToList();
                    var productionTasks = db.ProductionTasks.ToList();
                    var dispatchImages = db.DispatchImages.ToList();
                    var productionSystems = db.ProductionSystems.ToList();
                    var staffinfos = db.StaffInfoes.ToList();

                    // Running the paged query here fetches only this page's records.
                    foreach (var model in query)
                    {
                        list.Add(ConverToResDispatchInfo(model, productions,
                                   projectManagements, productionTasks, dispatchImages, productionSystems, staffinfos));
                    }
                    return list;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region 调度管理界面需求分页获取数据（新程序）
        /// <summary>
        /// 调度管理界面需求分页获取数据
        /// </summary>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="totle">获取数据总数</param>
        public IEnumerable<ResDispatchInfo> GetDispatchsOfRepairBypage(int pageIndex, int pageSize, ResDispatchInfo model, out int totle)
        {
            List<ResDispatchInfo> list = new List<ResDispatchInfo>();
            try
            {

                using (var db = new SYLEROCarManagerEntities())
                {
                    // The newer repair listing also starts from raw Type 1 records.
                    var query = db.DispatchInfoes.Where(d => d.Type == 1);

                    // Reads RepairRight for the logged-in staff member (LoginStaffId), not for the
                    // StaffId filter.
                    var repairRight = (from u in db.UserInfoes
                                       join s in db.StaffInfoes on u.StaffNo equals s.No
                                       select new { u.RepairRight, s.Id }).FirstOrDefault(s => s.Id == model.LoginStaffId);
                    // The four nested checks together mean none of the four right names appears in
                    // RepairRight. Only in that case is the user limited to 共享问题 records.
                    if (!repairRight.RepairRight.Contains(DisPathType.共享问题.ToString()))
                    {
                        if (!repairRight.RepairRight.Contains(DisPathType.个人问题.ToString()))
                        {
                            if (!repairRight.RepairRight.Contains(DisPathType.部门问题.ToString()))
                            {
                                if (!repairRight.RepairRight.Contains(DisPathType.公司问题.ToString()))
                                {
                                    query = query.Where(d => d.RightType == (int)DisPathType.共享问题);

                                }
                            }
                        }
                    }


                    // A positive StaffId limits results to that staff member's records.
                    if (model.StaffId > 0)
                    {

                        query = query.Where(d => d.StaffId == model.StaffId);
                    }

                    // -1 in Status means no status filter. Any other value must match the Status
                    // column exactly.
                    if ((int)model.Status > -1)
                    {
                        query = query.Where(d => d.Status == (int)model.Status);
                    }

                    // RepairProblemStatus is compared with the same Status column. If both filters
                    // are set to different values, no record can match.
                    if ((int)model.RepairProblemStatus > -1)
                    {
                        query = query.Where(d => d.Status == (int)model.RepairProblemStatus);
                    }

                    // A positive RightType limits results to that right type.
                    if (model.RightType > 0)
                    {
                        query = query.Where(d => d.RightType == model.RightType);
                    }
                    // An empty or null Title leaves the query unfiltered; otherwise Title must
                    // contain the text.
                    if (!string.IsNullOrEmpty(model.Title))
                    {
                        query = query.Where(d => d.Title.Contains(model.Title));
                    }

                    // When the listed staff differs from the logged-in one, including StaffId 0
                    // meaning everyone, only records with Status above 0 are shown. For example,
                    // LoginStaffId 5 with StaffId 0 sees nobody's Status 0 records, not even their
                    // own.
                    if (model.StaffId != model.LoginStaffId)
                    {
                        query = query.Where(d => d.Status > 0);
                    }

                    //检索项目
                    if (model.PlatformconfigId > 0)
                    {
                        // A positive PlatformconfigId keeps only records of that platform
                        // configuration.
                        query = query.Where(d => d.PlatformConfigId == model.PlatformconfigId);
                    }
                    // Counted after all filters and before paging, so totle covers every page.
                    totle = query.Count();
                    // Same 1-based paging in Status order as the older method.
                    query = query.OrderBy(d => d.Status).Skip((pageIndex - 1) * pageSize).Take(pageSize);


                    // Lookup tables are loaded once and used by the converter for every record on
                    // the page.
                    var productions = db.ProductionInfoes.ToList();
                    var projectManagements = db.ProjectManagements.ToList();
                    var productionTasks = db.ProductionTasks.ToList();
                    var dispatchImages = db.DispatchImages.ToList();
                    var productionSystems = db.ProductionSystems.ToList();
                    var staffinfos = db.StaffInfoes.ToList();

                    // Enumerating the paged query runs it in the database.
                    foreach (var dispach in query)
                    {
                        list.Add(ConverToResDispatchInfo(dispach, productions,
                                   projectManagements, productionTasks, dispatchImages, productionSystems, staffinfos));
                    }

                    return list;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region 调度管理界面计划分页获取数据（新程序）
        /// <summary>
        /// 调度管理界面计划分页获取数据
        /// </summary>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="totle">获取数据总数</param>
        public IEnumerable<ResDispatchInfo> GetDispatchsOfPlanBypage(int pageIndex, int pageSize, ResDispatchInfo model, out int totle)
        {
            List<ResDispatchInfo> list = new List<ResDispatchInfo>();
            try
            {

                using (var db = new SYLEROCarManagerEntities())
                {
                    // The plan listing covers every record whose raw Type is 2 or more, the
                    // opposite of the repair listings' Type 1.
                    var query = db.DispatchInfoes.Where(d => d.Type >= 2);

                    // Reads RepairRight for the logged-in staff member.
                    var repairRight = (from u in db.UserInfoes
                                       join s in db.StaffInfoes on u.StaffNo equals s.No
                                       select new { u.RepairRight, s.Id }).FirstOrDefault(s => s.Id == model.LoginStaffId);
                    // As in the repair listing, the 共享问题 limit applies only when none of the four
                    // right names appears.
                    if (!repairRight.RepairRight.Contains(DisPathType.共享问题.ToString()))
                    {
                        if (!repairRight.RepairRight.Contains(DisPathType.个人问题.ToString()))
                        {
                            if (!repairRight.RepairRight.Contains(DisPathType.部门问题.ToString()))
                            {
                                if (!repairRight.RepairRight.Contains(DisPathType.公司问题.ToString()))
                                {
                                    query = query.Where(d => d.RightType == (int)DisPathType.共享问题);

                                }
                            }
                        }
                    }


                    // Unlike the repair listing, StaffId filters only when RepairRight contains
                    // 共享问题. Otherwise the requested staff is ignored here, though it still affects
                    // the Status check below.
                    if (model.StaffId > 0)
                    {
                        if (repairRight.RepairRight.Contains(DisPathType.共享问题.ToString()))
                        {
                            // Keeps only records of the requested staff member.
                            query = query.Where(d => d.StaffId == model.StaffId);
                        }

                    }

                    // -1 means no status filter.
                    if ((int)model.Status > -1)
                    {
                        query = query.Where(d => d.Status == (int)model.Status);
                    }

                    // Compared with the same Status column as the DispatchStatus filter above.
                    if ((int)model.RepairProblemStatus > -1)
                    {
                        query = query.Where(d => d.Status == (int)model.RepairProblemStatus);
                    }

                    // A positive RightType limits results to that right type.
                    if (model.RightType > 0)
                    {
                        query = query.Where(d => d.RightType == model.RightType);
                    }
                    // An empty or null Title applies no filter.
                    if (!string.IsNullOrEmpty(model.Title))
                    {
                        query = query.Where(d => d.Title.Contains(model.Title));
                    }

                    // Records of other staff members are shown only with Status above 0.
                    if (model.StaffId != model.LoginStaffId)
                    {
                        query = query.Where(d => d.Status > 0);
                    }
                    //检索项目
                    if (model.PlatformconfigId > 0)
                    {
                        // A positive PlatformconfigId keeps only records of that configuration.
                        query = query.Where(d => d.PlatformConfigId == model.PlatformconfigId);

                    }
                    // Count over all filtered records, taken before paging.
                    totle = query.Count();
                    // pageIndex is 1-based; the query is ordered by Status so Skip is allowed.
                    query = query.OrderBy(d => d.Status).Skip((pageIndex - 1) * pageSize).Take(pageSize);


                    // Lookup tables are read once and shared by the converter for every record on
                    // the page.
                    var productions = db.ProductionInfoes.ToList();
                    var projectManagements = db.ProjectManagements.ToList();
                    var productionTasks = db.ProductionTasks.ToList();
                    var dispatchImages = db.DispatchImages.ToList();
                    var productionSystems = db.ProductionSystems.ToList();
                    var staffinfos = db.StaffInfoes.ToList();

                    // The page is fetched here and converted record by record.
                    foreach (var dispach in query)
                    {
                        list.Add(ConverToResDispatchInfo(dispach, productions,
                                   projectManagements, productionTasks, dispatchImages, productionSystems, staffinfos));
                    }

                    return list;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region 修改调度信息
        /// <summary>
        /// 修改调度信息
        /// </summary>
        public bool ModifyDispatchOfRepair(ResDispatchInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Loads the stored dispatch the model refers to.
                    var dispatchInfa = db.DispatchInfoes.FirstOrDefault(d => d.Id == model.Id);
                    // Returns false when no dispatch has that Id, before anything is changed.
                    if (dispatchInfa == null) return false;
                    dispatchInfa.Difficult = model.Difficult;
                    // Enum values are stored as integers, as in ConverToDispatchInfo.
                    dispatchInfa.Grade = (int)model.Grade;
                    dispatchInfa.ProductionId = model.ProductionId;
                    dispatchInfa.productionTaskId = model.productionTaskId;
                    dispatchInfa.RightType = model.RightType;
                    dispatchInfa.StaffId = model.StaffId;
                    // An unset submit date is stored as 1900-01-01, the same convention the add
                    // method uses.
                    dispatchInfa.SubmintDate = model.SubmintDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SubmintDate;
                    dispatchInfa.Title = model.Title;
                    dispatchInfa.PlatformConfigId = model.PlatformconfigId;
                    // Type can change here, but Status is not touched; status changes go through
                    // ChangeDispatchOfRepairStatus.
                    dispatchInfa.Type = (int)model.Type;
                    dispatchInfa.SolveOpinion = model.SolveOpinion;
                    // An unset SolveDate is also stored as 1900-01-01.
                    dispatchInfa.SolveDate = model.SolveDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SolveDate;
                    dispatchInfa.SolverId = model.SolverId;

                    // Stored images of this dispatch whose Id is missing from the incoming list
                    // are marked for deletion, so the incoming list is the full set to keep.
                    var oldDispatchImages = db.DispatchImages.Where(df => df.DispatchId == model.Id);
                    foreach (var dispatchImage in oldDispatchImages)
                    {
                        if (model.DispatchImageInfos.FirstOrDefault(df => df.Id == dispatchImage.Id) == null)
                        {
                            db.DispatchImages.Remove(dispatchImage);
                        }
                    }
                    // Incoming images with no stored row of the same Id are added. Images that
                    // already exist keep their stored fields unchanged.
                    model.DispatchImageInfos.ForEach(df =>
                    {
                        if (db.DispatchImages.FirstOrDefault(f => f.Id == df.Id) == null)
                        {
                            // New rows take DispatchId from the incoming image info, so the caller
                            // has to fill it for the image to be linked to this dispatch.
                            db.DispatchImages.Add(new DispatchImage
                            {
                                DispatchId = df.DispatchId,
                                Extend = df.Extend,
                                ExtendEx = df.ExtendEx,
                                FileIcon = df.FileIcon,
                                FileSize = df.FileSize,
                                ImagePath = df.ImagePath,
                                Type = df.Type,
                                UpPersonId = df.UpPersonId
                            });
                        }


                    });

                    // Field changes, deletions and new images are written in one SaveChanges.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region 屏蔽调度信息

        public bool ShieldDispatchInfo(ResDispatchInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Finds the dispatch by the model's Id; only its RightType is changed.
                    DispatchInfo models = db.DispatchInfoes.FirstOrDefault(d => d.Id == model.Id);

                    models.RightType = model.RightType;
                    // Unlike the other methods this tests > 0, so it returns false when nothing
                    // was written, for example when the stored RightType already equals the new
                    // value.
                    return db.SaveChanges() > 0;

                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region 数据转化
        /// <summary>
        /// Copies the view model into a new entity, enums as integers and Id included. Dates are
        /// copied as given, so callers normalize DateTime.MinValue first.
        /// </summary>
        private DispatchInfo ConverToDispatchInfo(ResDispatchInfo model)
        {
            return new DispatchInfo
            {
                Difficult = model.Difficult,
                Grade = (int)model.Grade,
                Id = model.Id,
                ProductionId = model.ProductionId,
                PlatformConfigId = model.PlatformconfigId,
                productionTaskId = model.productionTaskId,
                SolveDate = model.SolveDate,
                SolveOpinion = model.SolveOpinion,
                SolverId = model.SolverId,
                StaffId = model.StaffId,
                Status = (int)model.Status,
                SubmintDate = model.SubmintDate,
                Title = model.Title,
                Type = (int)model.Type,
                RightType = model.RightType,
                ProductionSystemId = model.ProductionSystemId,
            };
        }
        /// <summary>
        /// Turns an entity into its view model. Product, project, task and staff names are resolved
        /// from the preloaded lists, and an empty string or 0 stands in where a lookup finds
        /// nothing.
        /// </summary>
        private ResDispatchInfo ConverToResDispatchInfo(DispatchInfo model,
            List<ProductionInfo> productions, List<ProjectManagement> projects,
            List<ProductionTask> proTasks, List<DispatchImage> dispatchImages,
            List<ProductionSystem> proSystems, List<StaffInfo> staffinfos)
        {
            var productionTaskName = "";
            var productionName = "";
            var projectName = "";
            var projectId = 0;

            using (var db = new SYLEROCarManagerEntities())
            {
                // The project is reached only through the production's ProjectId. Without a
                // matching production, ProjectName stays empty and ProjectId stays 0.
                var production = productions.FirstOrDefault(p => p.Id == model.ProductionId);
                if (production != null)
                {
                    productionName = production.Name;
                    var project = projects.FirstOrDefault(p => p.Id == production.ProjectId);
                    if (project != null)
                    {
                        projectName = project.ProjectName;
                        projectId = project.Id;
                    }

                }
                // The task name stays empty when productionTaskId has no match.
                var proTask = proTasks.FirstOrDefault(t => t.Id == model.productionTaskId);
                if (proTask != null)
                {
                    productionTaskName = proTask.Name;
                }

                // Keeps only the preloaded images that belong to this dispatch.
                var dispathImageInfos = dispatchImages.Where(d => d.DispatchId == model.Id).ToList();
                var productionSystem = proSystems.FirstOrDefault(s => s.Id == model.ProductionSystemId);
                if (productionSystem != null)
                {
                    var productionSystemName = productionSystem.SystemName;
                }
                // Solver and submitter names are both looked up in the same preloaded staff list.
                var solverInfo = staffinfos.FirstOrDefault(s => s.Id == model.SolverId);
                var staffInfo = staffinfos.FirstOrDefault(s => s.Id == model.StaffId);
                // Null columns become 0 or default values. The Status column is split by type: for
                // 问题调度 it fills RepairProblemStatus and Status becomes 未提交; for every other type
                // it fills Status and RepairProblemStatus becomes 后台. For example, a 问题调度 record
                // with Status 2 yields RepairProblemStatus 2. ProductionSystemName is always
                // empty.
                var result = new ResDispatchInfo
                {
                    Difficult = model.Difficult,
                    Grade = (ProblemGrade)(model.Grade ?? 0),
                    Id = model.Id,
                    ProductionName = productionName,
                    ProductionId = model.ProductionId ?? default(int),
                    PlatformconfigId = model.PlatformConfigId ?? 0,
                    productionTaskId = model.productionTaskId ?? default(int),
                    Type = (DispatchType)(model.Type ?? 0),
                    productionTaskName = productionTaskName,
                    ProjectName = projectName,
                    SolveDate = (DateTime)(model.SolveDate),
                    SolveOpinion = model.SolveOpinion,
                    SolverId = model.SolverId ?? 0,
                    SolvingName = solverInfo == null ? "" : solverInfo.Name,
                    StaffId = model.StaffId ?? 0,
                    staffName = staffInfo == null ? "" : staffInfo.Name,
                    RepairProblemStatus = DispatchType.问题调度 == (DispatchType)(model.Type ?? 0) ? (RepairProblemStatus)(model.Status ?? 0) : RepairProblemStatus.后台,
                    SubmintDate = (DateTime)(model.SubmintDate),
                    Title = model.Title,
                    ProductionSystemName = "",
                    RightType = model.RightType ?? 0,
                    Status = DispatchType.问题调度 != (DispatchType)(model.Type ?? 0) ? (DispatchStatus)(model.Status ?? 0) : DispatchStatus.未提交,
                    ProjectId = projectId,
                    ProductionSystemId = model.ProductionSystemId ?? 0,

                };
                // Each image becomes a DispatchImageInfo with its uploader's name taken from the
                // staff list.
                dispathImageInfos.ForEach(m =>
                {
                    StaffInfo upSolverInfo = null;
                    StaffInfo upStaffInfo = null;

                    using (var dbs = new SYLEROCarManagerEntities())
                    {
                        // Both lookups use UpPersonId, so UpPersonName and UpPersonName1 end up
                        // with the same name, or both stay empty.
                        upSolverInfo = staffinfos.FirstOrDefault(s => s.Id == m.UpPersonId);
                        upStaffInfo = staffinfos.FirstOrDefault(s => s.Id == m.UpPersonId);

                    }
                    var dispatchImageInfo = new DispatchImageInfo
                    {
                        DispatchId = m.DispatchId,
                        Extend = m.Extend,
                        ExtendEx = m.ExtendEx,
                        FileIcon = m.FileIcon,
                        FileSize = m.FileSize,
                        Id = m.Id,
                        ImagePath = m.ImagePath,
                        Type = m.Type,
                        UpPersonId = m.UpPersonId,
                        UpPersonName = upSolverInfo == null ? "" : upSolverInfo.Name,
                        UpPersonName1 = upStaffInfo == null ? "" : upStaffInfo.Name,

                    };
                    // Images are appended in the order they appear in the preloaded list.
                    result.DispatchImageInfos.Add(dispatchImageInfo);
                });
                return result;
            }

        }
        /// <summary>
        /// Resolves initiator and reply names from the preloaded staff list, using an empty string
        /// when no staff member matches. A null SubmitTime or 1900-01-01 becomes DateTime.MinValue,
        /// the reverse of ConverToDispatchOpinion.
        /// </summary>
        private DispatchOpinionInfo ConverToDispatchOpinionInfo(DispatchOpinion model, List<StaffInfo> staffinfos)
        {
            StaffInfo initObj = null;
            StaffInfo replyObj = null;
            initObj = staffinfos.FirstOrDefault(s => s.Id == model.InitiatorId);
            replyObj = staffinfos.FirstOrDefault(s => s.Id == model.ReplyId);
            return new DispatchOpinionInfo
            {
                Id = model.Id,
                DispatchInfoId = model.DispatchInfoId ?? 0,
                InitiatorId = model.InitiatorId ?? 0,
                InitiatorName = initObj == null ? "" : initObj.Name,
                OpinionContent = model.OpinionContent,
                ParentId = model.ParentId ?? 0,
                ReplyId = model.ReplyId ?? 0,
                ReplyName = replyObj == null ? "" : replyObj.Name,
                SubmitTime = model.SubmitTime == null ? DateTime.MinValue : (model.SubmitTime == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.SubmitTime)
            };
        }

        /// <summary>
        /// Builds a new opinion entity without an Id and stores an unset SubmitTime
        /// (DateTime.MinValue) as 1900-01-01.
        /// </summary>
        private DispatchOpinion ConverToDispatchOpinion(DispatchOpinionInfo model)
        {
            return new DispatchOpinion
            {
                DispatchInfoId = model.DispatchInfoId,
                InitiatorId = model.InitiatorId,
                OpinionContent = model.OpinionContent,
                ParentId = model.ParentId,
                ReplyId = model.ReplyId,
                SubmitTime = model.SubmitTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SubmitTime
            };

        }
        #endregion
    }
}
