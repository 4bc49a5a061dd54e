/*
 * Serves document records and document types through a fresh SYLEROCarManagerEntities context per
 * public call, disposed when the call ends. Adding, deleting or modifying a document writes a
 * HistoryDocments audit row built by ConverToHistoryDocment, and the transaction scope around
 * those methods lets both changes commit or roll back together. Document reads skip rows with
 * IsDelete 1 and replace null Extend, FileSize, IsDelete and IsOverdue with 0. Type updates and
 * deletes walk the ParentId tree through GetChildrens. The combined listing pulls a
 * stored-procedure result into memory, de-duplicates it with ListDistinct, then filters and pages
 * it in memory.
 */
using SYLERO.CarManager.ServiceHost.Common.Extension;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// The class has no fields, so every call depends only on its arguments and the database.
    /// </summary>
    public class DocmentService : IDocmentService
    {
        /// <summary>
        /// Inserts the document, then inserts one audit row for it, and returns true whenever no
        /// exception is raised.
        /// </summary>
        public bool AddDocmentInfo(DocmentInfo model)
        {
            try
            {
                // Both SaveChanges calls enlist in this scope, so if the second save throws, the
                // document insert is rolled back as well.
                using (TransactionScope scope = new TransactionScope())
                {
                    using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                    {
                        // The caller's UpTime is always replaced with the server's current time.
                        model.UpTime = DateTime.Now;
                        db.DocmentInfoes.Add(model);
                        db.SaveChanges();
                        // The first save gives the new document its Id.
                        int id = model.Id;
                        // The conversion runs after the first SaveChanges, so model.Id already
                        // holds the new key and DocmentId in the audit row gets the same value as
                        // ProductionDocId.
                        HistoryDocment hdoc = ConverToHistoryDocment(model);
                        // HistoryDocment.ProductionDocId gets the saved Id, while
                        // ConverToHistoryDocment set DocmentId from model.Id before the save.
                        hdoc.ProductionDocId = id;
                        hdoc.OperaString = "新增文档";
                        db.HistoryDocments.Add(hdoc);
                        int savecount = db.SaveChanges();
                        // Complete must come before the scope is disposed; without it, disposal
                        // rolls back both inserts.
                        scope.Complete();

                        // SaveChanges returns a count of zero or more, so this is true on every
                        // path that gets here without an exception.
                        return savecount >= 0;
                    }

                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, and leaving the using blocks
                // without Complete discards the transaction.
                throw;
            }

        }

        /// <summary>
        /// 删除文档信息
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeleteDocmentInfos(List<DocmentInfo> models)
        {
            try
            {
                using (TransactionScope scope = new TransactionScope())
                {
                    using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                    {
                        List<DocmentInfo> docments = new List<DocmentInfo>();
                        // Each item runs its own lookup queries, and a return inside this lambda
                        // only ends that item. An Id with no stored row is skipped with no audit
                        // row.
                        models.ForEach(f =>
                        {
                            var doc = db.DocmentInfoes.FirstOrDefault(d => d.Id == f.Id);
                            if (doc != null)
                            {
                                //document has referred
                                if (db.SystemDocments.FirstOrDefault(s=>s.DocmentId==doc.Id)!=null||
                                    db.ProductionDocments.FirstOrDefault(p=>p.DocmentId==doc.Id)!=null||
                                    db.HistoryDocments.FirstOrDefault(hd=>hd.DocmentId==doc.Id)!=null||
                                    db.HistoryProductionDocments.FirstOrDefault(hp=>hp.DocmentId==doc.Id)!=null
                                    )
                                {
                                    // A referenced document is soft-deleted: the tracked row is
                                    // marked modified and kept, so the reads below hide it.
                                    // Documents created by AddDocmentInfo already have a
                                    // HistoryDocments row, so they take this branch.
                                    doc.IsDelete = 1;
                                    // The audit row is built from the caller's object f, not from
                                    // the stored row, so its Name, FTPPath and other fields are
                                    // whatever the caller sent.
                                    var delhis = ConverToHistoryDocment(f);
                                    delhis.OperaString = "作废文档";
                                    db.HistoryDocments.Add(delhis);
                                    return;
                                }

                                var hdoc = ConverToHistoryDocment(f);
                                hdoc.OperaString = "删除文档";
                                db.HistoryDocments.Add(hdoc);
                                // Only unreferenced documents are collected for a hard delete,
                                // which happens after the loop in one RemoveRange.
                                docments.Add(doc);
                                return;
                            }
                            
                            
                        });
                        db.DocmentInfoes.RemoveRange(docments);
                        // This is false when nothing changed, for example when every Id was
                        // missing. Soft deletes and audit rows count as changes.
                        bool success = db.SaveChanges() > 0;

                        scope.Complete();
                        return success;

                    }

                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 获取所有文档
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DocmentInfo> GetAllDocmentInfos()
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The query is deferred; it first runs when the foreach below enumerates it.
                    var docs = db.DocmentInfoes.Where(d => d.IsDelete != 1);
                    foreach (var doc in docs)
                    {
                        // The loop only patches the in-memory entities and never calls
                        // SaveChanges, so the database keeps its nulls.
                        doc.Extend = doc.Extend == null ? 0 : doc.Extend;
                        doc.FileSize = doc.FileSize == null ? 0 : doc.FileSize;
                        doc.IsDelete = doc.IsDelete == null ? 0 : doc.IsDelete;
                        doc.IsOverdue = doc.IsOverdue == null ? 0 : doc.IsOverdue;

                    }
                    // ToList runs the query again. The context returns the instances it is already
                    // tracking, so the 0 defaults set in the loop stay on the returned objects.
                    return docs.ToList();


                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 分页获取文档
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<DocmentInfo> GetDocmentInfosByPage(int pageIndex, int pageSize, DocmentInfo model, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Each non-empty string or positive id on model adds an exact-match condition,
                    // and all conditions must hold together.
                    var query = db.DocmentInfoes.Where(d => d.Id > 0 && d.IsDelete != 1);
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        query = query.Where(d => d.Name.Equals(model.Name));
                    }

                    if (!string.IsNullOrEmpty(model.Remark))
                    {
                        query = query.Where(d => d.Remark.Equals(model.Remark));
                    }
                    if (!string.IsNullOrEmpty(model.FTPPath))
                    {
                        query = query.Where(d => d.FTPPath.Equals(model.FTPPath));
                    }
                    if (!string.IsNullOrEmpty(model.StaffName))
                    {
                        query = query.Where(d => d.StaffName.Equals(model.StaffName));
                    }
                    if (!string.IsNullOrEmpty(model.TypeName))
                    {
                        query = query.Where(d => d.TypeName.Equals(model.TypeName));
                    }
                    if (model.StaffId > 0)
                    {
                        query = query.Where(d => d.StaffId == model.StaffId);
                    }
                    if (model.TypeId > 0)
                    {
                        query = query.Where(d => d.TypeId == model.TypeId);
                    }
                    // UpTime must match to the exact stored value, so a date with no time part
                    // only finds rows saved at midnight.
                    if (model.UpTime != null && model.UpTime != DateTime.MinValue)
                    {
                        query = query.Where(d => d.UpTime == model.UpTime);
                    }
                    // The total counts all filtered rows before paging, so callers can compute the
                    // page count.
                    totle = query.Count();
                    // LINQ to Entities needs an ordering before Skip. pageIndex is 1-based:
                    // pageIndex 3 with pageSize 20 skips 60 rows and returns rows 61 to 80.
                    query = query.OrderBy(d=>d.Id).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                    // Enumerating here runs the page query once, and ToList below runs it again.
                    // The patched defaults survive because the context hands back the same tracked
                    // instances.
                    foreach(var doc in query)
                    {
                        doc.Extend = doc.Extend == null ? 0 : doc.Extend;
                        doc.FileSize = doc.FileSize == null ? 0 : doc.FileSize;
                        doc.IsDelete = doc.IsDelete == null ? 0 : doc.IsDelete;
                        doc.IsOverdue = doc.IsOverdue == null ? 0 : doc.IsOverdue;

                    }
                    return query.ToList();

                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 分页获取文档
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="key"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<DocmentInfo> GetDocmentInfosByPage(int pageIndex, int pageSize, string key, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var query = db.DocmentInfoes.Where(d => d.Id > 0 && d.IsDelete != 1);
                    // An empty or null key returns every row that is not voided. Otherwise a row
                    // matches when any one of the four columns contains the key.
                    if (!string.IsNullOrEmpty(key))
                    {
                        query = query.Where(d => d.Name.Contains(key) ||
                        d.Remark.Contains(key) ||
                        d.StaffName.Contains(key) ||
                        d.TypeName.Contains(key));
                    }
                    // The count is taken after the key filter and before paging, in the same way
                    // as the other overload.
                    totle = query.Count();
                    query = query.OrderBy(d=>d.Id).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                    foreach (var doc in query)
                    {
                        doc.Extend = doc.Extend == null ? 0 : doc.Extend;
                        doc.FileSize = doc.FileSize == null ? 0 : doc.FileSize;
                        doc.IsDelete = doc.IsDelete == null ? 0 : doc.IsDelete;
                        doc.IsOverdue = doc.IsOverdue == null ? 0 : doc.IsOverdue;

                    }
                    return query.ToList();

                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 根据Id获取文档信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DocmentInfo GetDocmentInfosById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // null for a missing or voided id
                    var doc= db.DocmentInfoes.FirstOrDefault(d => d.Id == id&&d.IsDelete!=1);
                    if (doc == null) return null;
                    // The defaults are applied only to the returned object; nothing is saved.
                    doc.Extend = doc.Extend == null ? 0 : doc.Extend;
                    doc.FileSize = doc.FileSize == null ? 0 : doc.FileSize;
                    doc.IsDelete = doc.IsDelete == null ? 0 : doc.IsDelete;
                    doc.IsOverdue = doc.IsOverdue == null ? 0 : doc.IsOverdue;
                    return doc;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 更新文档信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModifyDocmentInfo(DocmentInfo model)
        {
            try
            {
                using (TransactionScope scope = new TransactionScope())
                {
                    using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                    {
                        // The flag becomes true when any of Name, Remark, StaffId, StaffName,
                        // TypeId, TypeName or FTPPath differs. Only then are UpTime refreshed and
                        // an audit row written.
                        bool shouldCreateHistory = false;
                        // A missing id fails the update. string.Equals also compares a null
                        // Name, Remark, StaffName, TypeName or FTPPath of the stored row.
                        var info = db.DocmentInfoes.FirstOrDefault(d => d.Id == model.Id);
                        if (info == null) return false;
                        if (!string.Equals(info.Name, model.Name))
                        {
                            shouldCreateHistory = true;
                        }
                        info.Name = model.Name;
                        if (!string.Equals(info.Remark, model.Remark))
                        {
                            shouldCreateHistory = true;
                        }
                        info.Remark = model.Remark;
                        if (!info.StaffId.Equals(model.StaffId))
                        {
                            shouldCreateHistory = true;
                        }
                        info.StaffId = model.StaffId;
                        if (!string.Equals(info.StaffName, model.StaffName))
                        {
                            shouldCreateHistory = true;
                        }
                        info.StaffName = model.StaffName;
                        if (!info.TypeId.Equals(model.TypeId))
                        {
                            shouldCreateHistory = true;
                        }
                        info.TypeId = model.TypeId;
                        if (!string.Equals(info.TypeName, model.TypeName))
                        {
                            shouldCreateHistory = true;
                        }
                        info.TypeName = model.TypeName;
                        if (!string.Equals(info.FTPPath, model.FTPPath))
                        {
                            shouldCreateHistory = true;
                        }
                        info.FTPPath = model.FTPPath;
                        // Value throws InvalidOperationException when the caller's IsOverdue is
                        // null. A change to IsOverdue alone is saved but does not create an audit
                        // row.
                        info.IsOverdue = model.IsOverdue.Value;
                        if (shouldCreateHistory)
                        {
                            info.UpTime = DateTime.Now;
                            // The audit row uses the caller's model, so its FileSize and FileIcon
                            // come from the request even though the stored row's FileSize and
                            // FileIcon are not changed here.
                            var hdoc = ConverToHistoryDocment(model);
                            hdoc.OperaString = "修改文档";
                            db.HistoryDocments.Add(hdoc);
                        }
                        
                        // This is true whenever SaveChanges does not throw, including when no
                        // field changed.
                        bool success = db.SaveChanges() >= 0;
                        scope.Complete();
                        return success;
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 新增文件类型
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int AddDocmentType(DocmentType model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    db.DocmentTypes.Add(model);
                    if (db.SaveChanges() > 0)
                    {
                        // EF fills model.Id after SaveChanges.
                        return model.Id;
                    }
                    else
                    {
                        return -1;
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 更新文档类型
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModifyDocmentType(DocmentType model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // A missing id gives null here, and the next line throws
                    // NullReferenceException. ParentId may not point to the type itself or to
                    // any of its sub-types.
                    var doctype = db.DocmentTypes.FirstOrDefault(d => d.Id == model.Id);
                    // These two assignments are lost if the ParentId check below returns false,
                    // because the context is then disposed without SaveChanges.
                    doctype.Extend = model.Extend;
                    doctype.ExtendEx = model.ExtendEx;
                    // GetChildrens returns every descendant, not just direct children. Example: if
                    // type 3 has child 5 and 5 has child 8, a ParentId of 3, 5 or 8 is refused,
                    // which keeps the tree free of loops.
                    List<DocmentType> childrens = GetChildrens(doctype);
                    if (model.ParentId == doctype.Id || (childrens != null && childrens.Any(c => c.Id == model.ParentId)))
                    {
                        return false;
                    }
                    doctype.ParentId = model.ParentId;
                    doctype.TypeName = model.TypeName;
                    return db.SaveChanges() >= 0;
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// 删除文档类型，
        /// 如果给定类型下有子类型，会删除子类型及下挂的所有类型，
        /// 如果有文档属于该类型则不能删除
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeleteDocmentTypes(List<DocmentType> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<DocmentType> typemodel = new List<DocmentType>();
                    DocmentType dbType = null;
                    // One Id that does not exist aborts the whole call before anything is removed.
                    foreach (var devType in models)
                    {
                        dbType = db.DocmentTypes.FirstOrDefault(dbc => dbc.Id == devType.Id);
                        if (dbType == null)
                        {
                            return false;
                        }
                        else
                        {
                            typemodel.Add(dbType);
                            // Each type is expanded with all its descendants. If both a parent and
                            // its child are passed in, the child appears twice in typemodel.
                            var childs = GetChildrens(dbType);
                            if (childs != null)
                            {
                                typemodel.AddRange(childs);
                            }
                        }
                    }
                    // One non-voided document under any collected type blocks the whole delete.
                    // Voided documents do not block it.
                    foreach(var typ in typemodel)
                    {
                        //类型下有关联文档的，不能删除
                        var doc = db.DocmentInfoes.FirstOrDefault(d=>d.TypeId==typ.Id&&d.IsDelete!=1);

                        if (doc != null)
                            return false;
                    }
                    List<DocmentType> deltets=new List<DocmentType>();
                    typemodel.ForEach(d =>
                    {

                        // The descendants from GetChildrens belong to other contexts, so each one
                        // is looked up again here to get an instance this context tracks and can
                        // remove.
                        deltets.Add(db.DocmentTypes.FirstOrDefault(dd => dd.Id == d.Id));
                    });
                    db.DocmentTypes.RemoveRange(deltets);
                    // All the types are removed in a single SaveChanges, so either every listed
                    // type and descendant goes or, on an exception, none does.
                    return db.SaveChanges() > 0;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 获取所有文档类型
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DocmentType> GetAllDocmentTypes()
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Every type is returned, with no filter, and only Extend gets a 0 default.
                    var types = db.DocmentTypes.ToList();
                    types.ForEach(t => t.Extend = t.Extend == null ? 0 : t.Extend);
                    return types;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 获取所有文档及图片
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<AllDocmentInfo> GetAllDocmentsByPage(int pageIndex, int pageSize, AllDocmentInfo model, DateTime startDate, DateTime endDate, ref int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<AllDocmentInfo> alldocs = new List<AllDocmentInfo>();
                    // The whole stored-procedure result is loaded, and every later filter, count
                    // and page step runs in memory. Distinct keeps the first row of each group
                    // that ListDistinct considers equal.
                    var docs = db.PROCEDURE_SelectAllDocments().Distinct(new ListDistinct()).ToList();
                    if (model.ProjectId > 0)
                    {
                        docs = docs.FindAll(d => d.ProjectId == model.ProjectId);
                    }
                    if (!string.IsNullOrEmpty(model.DocmentName))
                    {
                        // The filter runs in memory, so a row with a null DocmentName is skipped
                        // before Contains.
                        docs = docs.FindAll(d=>d.DocmentName != null && d.DocmentName.Contains(model.DocmentName));
                    }
                    // The date filter applies only when both bounds are given. Both comparisons
                    // are strict, so a row whose time equals a bound is left out.
                    if (startDate != DateTime.MinValue && endDate != DateTime.MinValue)
                    {
                        docs = docs.FindAll(d => d.Datetime > startDate.ToStartDateTime() && d.Datetime < endDate.ToEndDateTime());
                    }
                    if (model.Type > 0)
                    {
                        docs = docs.FindAll(d => d.Type == model.Type);
                    }

                    // totle is a ref parameter, so callers must pass an initialised variable; it
                    // receives the count after filtering and before paging.
                    totle = docs.Count();
                    // In LINQ to Objects, null ProjectIds sort before every value. Paging is
                    // 1-based: pageIndex 2 with pageSize 10 returns rows 11 to 20.
                    docs = docs.OrderBy(d => d.ProjectId).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    var projects = db.ProjectManagements;
                    foreach (var item in docs)
                    {
                        if (item.ProjectId == null)
                        {

                            // A null ProjectId becomes 0 before the lookup, so the row finds no
                            // project unless a project with Id 0 exists.
                            item.ProjectId = 0;
                        }

                        // projects is the DbSet itself, so each item in the page runs its own
                        // database query.
                        var project = projects.FirstOrDefault(p => p.Id == item.ProjectId);

                        AllDocmentInfo doc = new AllDocmentInfo()
                        {
                            DocmentId = item.DocmentId,
                            Datetime = item.Datetime.Value,

                        };
                        // Without a name, the file name after the last slash is used:
                        // "docs/a/report.pdf" gives "report.pdf". A path with no slash gives
                        // LastIndexOf -1, so Substring(0) keeps the whole path.
                        doc.DocmentName = string.IsNullOrEmpty(item.DocmentName) ? item.FilePath.Substring(item.FilePath.LastIndexOf('/') + 1) : item.DocmentName;
                        doc.FileIcon = item.FileIcon;
                        doc.FilePath = item.FilePath;
                        doc.FileSize = item.FileSize == null ? 0 : (int)item.FileSize;
                        doc.ProjectId = item.ProjectId == null ? 0 : item.ProjectId.Value;
                        // Example: ProjectName "Alpha" and ProjectNo "P01" give "Alpha(P01)". A
                        // row with no matching project gets an empty string.
                        doc.ProjectName = project == null ? "" : string.Format("{0}({1})", project.ProjectName, project.ProjectNo);
                        doc.Type = item.Type == null ? 0 : item.Type.Value;
                        // Null SystemName and SystemNo give "()" rather than an empty string.
                        doc.SystemName = string.Format("{0}({1})", item.SystemName, item.SystemNo);
                        // Rows of Type 8 always show empty project and system names, whatever the
                        // lookup found.
                        if (doc.Type == 8)
                        {
                            doc.ProjectName = "";
                            doc.SystemName = "";
                        }
                        alldocs.Add(doc);
                    }
                    return alldocs;

                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 根据文档Id获取修改历史
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="id"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<ResDocmentInfo> GetHistoryDocmentsByDocId(int pageIndex, int pageSize, int id, out int totle)
        {
            try
            {
                List<ResDocmentInfo> docs = new List<ResDocmentInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {

                    // This reads audit rows for one document Id, including rows for soft-deleted
                    // documents, because IsDelete is not checked here.
                    var history = db.HistoryDocments.Where(d => d.DocmentId == id);
                    totle = history.Count();
                    // The newest entries come first, and pageIndex is 1-based as in the other
                    // paged methods.
                    history = history.OrderByDescending(d => d.UpTime).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                    // All types and staff are loaded once, so the conversion resolves names in
                    // memory instead of querying per row.
                    var docTypes = db.DocmentTypes.ToList();
                    var staffinfo = db.StaffInfoes.ToList();
                    // Enumerating the paged query runs it against the database while the context
                    // is still open.
                    foreach (var item in history)
                    {
                        docs.Add(ConverToResDocmentInfo(item, docTypes, staffinfo));
                    }
                    docs.ForEach(d =>
                    {
                        d.FileSize = d.FileSize == null ? 0 : d.FileSize;
                    });
                    return docs;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 递归获取子类型方法
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        List<DocmentType> GetChildrens(DocmentType deviceType)
        {
            // Each recursive call opens another context, so the returned entities are not tracked
            // by the caller's context.
            SYLEROCarManagerEntities db = new SYLEROCarManagerEntities();
            List<DocmentType> models = new List<DocmentType>();
            var types = db.DocmentTypes.Where(d => d.ParentId == deviceType.Id).ToList();
            if (types == null || types.Count <= 0)
                return null;
            models.AddRange(types);
            foreach (var t in types)
            {
                // The recursion ends only at leaf types, and it relies on ParentId links forming
                // no loop.
                var ts = GetChildrens(t);
                if (ts != null)
                {
                    models.AddRange(ts);
                }
            }
            return models;
        }


        /// <summary>
        /// 转换DocmentInfo到HistoryDocment
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        HistoryDocment ConverToHistoryDocment(DocmentInfo model)
        {
            // UpTime is set to the current time rather than the document's own UpTime. OperaString
            // and ProductionDocId are left for the caller to set, and StaffName, TypeName,
            // IsOverdue and Extend are not copied.
            return new HistoryDocment()
            {
                DocmentId = model.Id,
                Name = model.Name,
                Remark = model.Remark,
                StaffId = model.StaffId,
                TypeId = model.TypeId,
                UpTime = DateTime.Now,
                FTPPath = model.FTPPath,
                FileSize = model.FileSize,
                FileIcon = model.FileIcon,

            };
        }

        /// <summary>
        /// 转换HistoryDocment至ResDocmentInfo
        /// </summary>
        /// <param name="model"></param>
        /// <param name="docmentTypes"></param>
        /// <param name="staffinfos"></param>
        /// <returns></returns>
        ResDocmentInfo ConverToResDocmentInfo(HistoryDocment model, List<DocmentType> docmentTypes, List<StaffInfo> staffinfos)
        {
            // A TypeId or StaffId with no match in the preloaded lists gives an empty name rather
            // than an exception.
            var type = docmentTypes.FirstOrDefault(d => d.Id == model.TypeId);
            var staff = staffinfos.FirstOrDefault(s => s.Id == model.StaffId);
            var docInfo = new ResDocmentInfo()
            {
                FTPPath = model.FTPPath,
                Id = model.Id,
                IsHistory = true,
                Name = model.Name,
                StaffId = model.StaffId,
            };
            docInfo.OperaString = model.OperaString;
            docInfo.Remark = model.Remark;
            docInfo.StaffName = staff == null ? "" : staff.Name;
            docInfo.TypeId = model.TypeId;
            docInfo.TypeName = type == null ? "" : type.TypeName;
            docInfo.UpTime = model.UpTime;
            docInfo.FileSize = model.FileSize == null ? 0 : model.FileSize;
            docInfo.FileIcon = model.FileIcon;
            // Audit rows carry no Extend or IsDelete values, so both are fixed at 0.
            docInfo.Extend = 0;
            docInfo.IsDelete = 0;

            return docInfo;
        }

        /// <summary>
        /// Equality for Distinct over the procedure rows: two rows match when FilePath, ProjectId,
        /// SystemName and SystemNo are all equal.
        /// </summary>
        public class ListDistinct : IEqualityComparer<PROCEDURE_SelectAllDocments_Result>
        {
            public bool Equals(PROCEDURE_SelectAllDocments_Result x, PROCEDURE_SelectAllDocments_Result y)
            {
                // The string == compares values, and the nullable ProjectId comparison treats two
                // nulls as equal.
                if (x.FilePath == y.FilePath && x.ProjectId == y.ProjectId && x.SystemName == y.SystemName && x.SystemNo == y.SystemNo)
                {
                    return true;
                }
                return false;

            }

            public int GetHashCode(PROCEDURE_SelectAllDocments_Result obj)
            {
                // Distinct compares rows with Equals only when their hash codes match, so this
                // hash must be equal for any two rows that Equals accepts.
                return obj == null ? 0 : obj.ToString().GetHashCode();

            }
        }
    }
}
