/*
 * Saves and reads production-system data: the devices, software, documents and tasks tied to a
 * system, plus team, lock, log, file-operation and document-tree queries. Each save method opens
 * its own entity context inside a TransactionScope. It adds new rows with an immediate SaveChanges
 * so their generated keys can be read back, edits matching existing rows, and calls Complete only
 * at the end, so an exception before that rolls back every save made in the scope. Existing rows
 * are found through the allproduction… properties, which filter class-level lists by the field
 * system. Those lookups and the Add* helpers therefore depend on system being set first. Most read
 * and query methods use the class-level db context or ProductionAccess instead of a local context.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.IService;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        #region 生产视图操作
        /// <summary>
        /// Writes a system view's devices, software, documents and assembling tasks in one
        /// transaction. Each item gets an inner type: the one found for ModifiedType if it exists,
        /// otherwise the one found for ProductStatus. So when no modified type matches, a status
        /// type must exist. Items whose Id is not among the current system's rows are inserted, and
        /// the others have selected fields copied over. The method returns true once the scope
        /// completes, and failures surface as exceptions to the caller.
        /// </summary>
        public bool SaveSystemInertype(ProductionSystemInfo infoView)
        {
            using (var db = new Entity.SYLEROCarManagerEntities())
            {
                using (var tran = new TransactionScope())
                {
                    // The lookup matches StatusId to the view's TableId and Type to its Type,
                    // skipping soft-deleted rows. FirstOrDefault yields null when nothing matches.
                    var modifyInerType = (from d in db.ProductSystemInerTypes
                                          where d.StatusId == infoView.ModifiedType.TableId && d.Type == infoView.ModifiedType.Type && d.IsDelete == false
                                          select d).FirstOrDefault();
                    var inertype = (from d in db.ProductSystemInerTypes
                                    where d.StatusId == infoView.ProductStatus.TableId && d.Type == infoView.ProductStatus.Type && d.IsDelete == false
                                    select d).FirstOrDefault();
                    // Devices are matched by Id only against the current system's devices, so an
                    // Id that belongs to another system's device counts as new.
                    foreach (var d in infoView.DeviceInfos)
                    {
                        var product = Conver.ConverToProductionDevice(d);
                        // The inner type is set on d after product was converted, so only the
                        // second conversion, the one added to the context, carries it.
                        d.InnerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                        var dev = allproductionDevices.FirstOrDefault(a => a.Id == d.Id);
                        if (dev == null)
                        {
                            // A fresh conversion of d is what gets inserted; product itself is
                            // never added to the context and only receives the generated key.
                            var addedDevice = db.ProductionDevices.Add(Conver.ConverToProductionDevice(d));
                            db.SaveChanges();
                            // The new key is read back from the added row right after the save.
                            product.Id = addedDevice.Id;
                        }
                        else
                        {
                            // Only DeviceId, No, Num and Name are refreshed on an existing device;
                            // its inner type and other fields keep their stored values.
                            dev.DeviceId = d.DeviceId;
                            dev.No = d.No;
                            dev.Num = d.Num;
                            dev.Name = d.Name;
                        }
                        allproductionDevices.Add(product);
                    }
                    foreach (var d in infoView.SoftWareInfos)
                    {
                        // Software is matched by Id within the current system. A miss means an
                        // insert, and a hit updates only No and Name.
                        var sf = allproductionSoftWares.FirstOrDefault(a => a.Id == d.Id);
                        if (sf == null)
                        {
                            var ps = Conver.ConverToProductionSoftWare(d);
                            // Only newly inserted software receives an inner type; existing rows
                            // keep theirs.
                            ps.InerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                            db.ProductionSoftWares.Add(ps);
                            db.SaveChanges();
                        }
                        else
                        {
                            sf.No = d.No;
                            sf.Name = d.Name;
                        }
                    }
                    foreach (var d in infoView.Docments)
                    {
                        var product = Conver.ConverToProductionDocment(d);
                        // The same pattern as for devices applies: the inner type lands on d after
                        // product was converted, and the inserted row is a second conversion that
                        // carries it.
                        d.InerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                        var dc = alldbproductiondocs.FirstOrDefault(a => a.Id == d.Id);
                        if (dc == null)
                        {
                            var addedDocment = db.ProductionDocments.Add(Conver.ConverToProductionDocment(d));
                            db.SaveChanges();
                            product.Id = addedDocment.Id;
                        }
                        else
                        {
                            // Existing documents change only DocmentId and No.
                            dc.DocmentId = d.DocmentId;
                            dc.No = d.No;
                        }
                        allproductiondocs.Add(product);
                    }
                    // Tasks are entity objects used directly. New ones are inserted as passed in,
                    // and for existing ones the fields are copied onto the tracked row st.
                    foreach (var s in infoView.AssemblingGuideLines)
                    {
                        s.InerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                        // Every task is bound to the current system's Id, so system must be set
                        // before this method is called.
                        s.ProductionSystemId = modifyInerType == null ? system.Id : system.Id;
                        var st = alldbproductiontasks.FirstOrDefault(a => a.Id == s.Id);
                        if (st == null)
                        {
                            // Unset dates (DateTime.MinValue, 1 January of year 1) are stored as 1
                            // January 1900, while a real date such as 5 March 2020 passes through
                            // unchanged.
                            s.StartTime = s.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.StartTime;
                            s.EndTime = s.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.EndTime;
                            s.PlanStartTime = s.PlanStartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanStartTime;
                            s.PlanEndTime = s.PlanEndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanEndTime;
                            s.AssignTime = s.AssignTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.AssignTime;
                            db.ProductionTasks.Add(s);
                            db.SaveChanges();
                        }
                        else
                        {
                            // A renamed task is flagged with IsChangeTask = 1, and the flag is not
                            // cleared here. The stored Name must be non-null for Equals to be
                            // called on it.
                            if(!st.Name.Equals(s.Name))
                            {
                                st.IsChangeTask = 1;
                            }
                            st.ChangeStaffId = s.ChangeStaffId;
                            st.ChangeStaffName = s.ChangeStaffName;
                            st.ChargerId = s.ChargerId;
                            st.chargerName = s.chargerName;
                            st.Describle = s.Describle;
                            // The same 1900 substitution as for new tasks is applied to each date
                            // field copied onto the stored row.
                            st.EndTime = s.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.EndTime;
                            st.FileSize = s.FileSize;
                            st.FileIcon = s.FileIcon;
                            st.FilePath = s.FilePath;
                            st.Name = s.Name;
                            st.No = s.No;
                            st.pdfPath = s.pdfPath;
                            st.PlanEndTime = s.PlanEndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanEndTime;
                            st.PlanStartTime = s.PlanStartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanStartTime;
                            st.AssignTime = s.AssignTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.AssignTime;
                            st.ProductStatus = s.ProductStatus;
                            st.StartTime = s.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.StartTime;
                        }
                        allproductiontasks.Add(s);
                    }
                    // This saves the class-level context, not the local one opened above; the
                    // inserts were already written by the local context inside the loops.
                    this.db.SaveChanges();
                    // Without Complete the scope rolls back when disposed, undoing every
                    // SaveChanges made above.
                    tran.Complete();
                    return true;
                }
            }
        }
        /// <summary>
        /// Adds child devices under existing parents. Each group in devs names a parent by
        /// ParentId, and groups whose parent row is missing are skipped without notice. All
        /// children are written by a single SaveChanges, so an empty list, or one where every group
        /// is skipped, writes nothing and still returns true.
        /// </summary>
        public bool saveinerDevice(List<ProductionDeviceInfo> devs)
        {
            using (var db = new Entity.SYLEROCarManagerEntities())
            {
                using (var tran = new TransactionScope())
                {
                    foreach(var d in devs)
                    {
                        var product=db.ProductionDevices.FirstOrDefault(device=>device.Id==d.ParentId);
                        if(product==null)
                        {
                            continue;
                        }
                        foreach (var cd in d.Devices)
                        {
                            // The child info objects are changed in place before conversion, so
                            // the caller's lists also show the new ParentId, InnerTypeId and
                            // PartNum copied from the group.
                            cd.ParentId = product.Id;
                            cd.InnerTypeId = d.InnerTypeId;
                            cd.PartNum = d.PartNum;
                            db.ProductionDevices.Add(Conver.ConverToProductionDevice(cd));
                        }
                    }
                    db.SaveChanges();
                    tran.Complete();
                    return true;
                }
            }
        }
        /// <summary>
        /// Adds sub-documents under an existing parent document. It returns false and writes
        /// nothing when no document has an Id equal to infoview.ParentId. Otherwise all
        /// sub-documents are saved together and the scope is completed.
        /// </summary>
        public bool saveinerDocment(ProductionDocmentInfo infoview,ProductSystemInerType modifyInerType)
        {
            using (var db = new Entity.SYLEROCarManagerEntities())
            {
                using (var tran = new TransactionScope())
                {
                       
                        var product = db.ProductionDocments.FirstOrDefault(device => device.Id == infoview.ParentId);
                        if (product == null)
                        {
                            return false;
                        }
                        // Inner type on infoview: a given modifyInerType supplies its Id.
                        // Otherwise the parent's InerTypeId is copied, but only when that type row
                        // still exists. If neither applies, infoview keeps its own value.
                        if(modifyInerType!=null)
                        {
                            infoview.InerTypeId = modifyInerType == null ? (int?)null : modifyInerType.Id;
                         }
                        else if(modifyInerType==null&&product.InerTypeId!=null)
                        {
                           var inertype= db.ProductSystemInerTypes.FirstOrDefault(p=>p.Id==product.InerTypeId);
                           if (inertype != null)
                           {
                               infoview.InerTypeId = product.InerTypeId;
                           }
                        }
                        foreach (var d in infoview.SubDocmentInfos)
                        {
                            // Each sub-document is converted from its own info object, so its
                            // inner type comes from d and not from infoview.
                            var sub = Conver.ConverToProductionDocment(d);
                            sub.ParentId = product.Id;
                            db.ProductionDocments.Add(sub);
                        }
                    
                    db.SaveChanges();
                    tran.Complete();
                    return true;
                }
            }
        }
        #endregion
        /// <summary>
        /// The production system this instance works on. When it is null, the allproduction…
        /// properties return empty lists, and AddProductionDevice, AddSoftWare, AddDocment and
        /// AddTask return their model without storing it.
        /// </summary>
        ProductionSystem system;
        /// <summary>
        /// Saves with save set to true and drops the error text. A false result means an exception
        /// was caught and the transaction rolled back.
        /// </summary>
        public bool SaveProductionSystem(ProductionSystemInfo systemView)
        {
            string msg = "";
            return SaveProductionSystem(systemView, true, out msg);
        }
        /// <summary>
        /// Software of the current system, converted to info objects on every read; the list is
        /// empty when system is null. The private setter discards any value given.
        /// </summary>
        public List<ProductionSoftWareInfo> AllDevSoftWare
        {
            get
            {
                return (from d in allproductionSoftWares
                        select ConverToProductionSoftWareInfo(d)).ToList();
            }
            private set { }
        }
        /// <summary>
        /// 获取生产系统文档
        /// </summary>
        /// <returns></returns>
        public List<ProductionDocmentInfo> GetAllProductDocments()
        {
            // For each document of the current system, builds an info object and fills two
            // comma-separated lists of distinct staff names. Members whose Stage equals the first
            // label go to CheckCompileMenber, and the second label goes to ProcessMenber. Both are
            // matched on the document's DocmentId. Each join reads dbStaffs, which queries every
            // staff row on each access.
            return allproductiondocs.Select(dc =>
                    {
                        var docview = ConverToProductionDocmentInfo(dc);
                        var ss=(from sp in allproductionTeamMenber
                                join staff in dbStaffs on sp.StaffId equals staff.Id
                                where sp.Stage == "校对审查" && sp.DocmentId == docview.DocmentId
                                select staff.Name);
                        var js = (from sp in allproductionTeamMenber
                             join staff in dbStaffs on sp.StaffId equals staff.Id
                             where sp.Stage == "工艺即日" && sp.DocmentId == docview.DocmentId
                             select staff.Name);
                        // Distinct removes repeated names, so memberships named X, X, Y give
                        // "X,Y". No matching member gives an empty string.
                        docview.CheckCompileMenber = string.Join(",",from sf in ss.Distinct() select sf );
                        docview.ProcessMenber = string.Join(",", from sf in js.Distinct() select sf);
                        return docview;
                    }).ToList();
        }
        /// <summary>
        /// 获取生产文档
        /// </summary>
        /// <param name="catecode"></param>
        private  IQueryable<Entity.DocmentInfo> AllProductionCategoryDocments(string catecode)
        {
                // Returns the documents the current user may see through DocmentRoleAccess,
                // limited to rows that are neither history nor new and whose Code starts with
                // catecode. The result stays an IQueryable until the caller enumerates it.
                return DocmentRoleAccess.GetDocments(CurrentUserModel).Where(doc => !doc.IsHistory && (doc.Code.StartsWith(catecode)) &&( !doc.IsNew) );
        }
        /// <summary>
        /// 获取生产系统文档范围
        /// </summary>
        /// <returns></returns>
        public  List<TreeItem> GetProductSystemNpodeTreeLeafFromDB()
        {
                List<TreeItem> cates = new List<TreeItem>();
                // The root category code depends on the thread culture: "zh-cn" in any letter case
                // picks "A2", and any other culture picks "B2".
                var rootnode = System.Threading.Thread.CurrentThread.CurrentCulture.Name.Equals("zh-cn", StringComparison.OrdinalIgnoreCase) ? "A2" : "B2";
                // Only categories flagged IsProject whose Code begins with the root code become
                // tree roots. Each root gets its subtree from DocmentChildrenCateGorysFromDB,
                // keyed by its own Code.
                var nodes = db.SystemDocmentCateGorys.Where(s => s.IsProject == true && s.Code.StartsWith(rootnode));
                foreach (var nd in nodes)
                {
                    var item = TreeLeafItem(nd);
                    item.Children = DocmentChildrenCateGorysFromDB(item.Children, nd.Code);
                    cates.Add(item);
                }
                return cates;
         }
        /// <summary>
        /// 从数据库获取制造物料清单
        /// </summary>
        private List<ProductionDevice> allproductionDevices
        {
            // Filters the class-level device list to the current system on every read and returns
            // a new list each time; the setter ignores its value.
            get
            {
                var devs = new List<ProductionDevice>();
                if (system != null)
                {
                        devs = (from d in alldbproductionDevices
                                where d.ProductionSystemId.HasValue && d.ProductionSystemId == system.Id
                                select d).ToList();
                  
                }
                return devs;
            }
            set { }
        }
        /// <summary>
        /// 从数据库获取软件清单
        /// </summary>
        private List<ProductionSoftWare> allproductionSoftWares
        {
            // The same filtering as for devices, applied to software rows with a
            // ProductionSystemId equal to the current system's Id.
            get
            {
                var sware = new List<Entity.ProductionSoftWare>();
                if (system != null)
                {
                        sware = (from d in alldbproductionSoftWares
                                 where d.ProductionSystemId.HasValue && d.ProductionSystemId == system.Id
                                 select d).ToList();
                    
                }
                return sware;
            }
            set { }
        }
        private List<ProductionDocment> allproductiondocs
        {
            // Documents of the current system, rebuilt on each read; the list is empty when system
            // is null.
            get
            {
                var docs = new List<ProductionDocment>();
                if (system != null)
                {
                        docs = (from d in alldbproductiondocs
                                where d.ProductionSystemId.HasValue && d.ProductionSystemId == system.Id
                                select d).ToList();
                    
                }
                return docs;
            }
            set { }
        }
        private List<Entity.ProductionTask> allproductiontasks
        {
            // Tasks of the current system, rebuilt on each read; rows with no ProductionSystemId
            // are never included.
            get
            {
                var docs = new List<Entity.ProductionTask>();
                if (system != null)
                {
                        docs = (from d in alldbproductiontasks
                                where d.ProductionSystemId.HasValue && d.ProductionSystemId == system.Id
                                select d).ToList();
                    
                }
                return docs;
            }
            set { }
        }
        /// <summary>
        /// Saves a whole system view in one transaction and reports failure through msg instead of
        /// throwing. The order matters: top-level devices go in first so folder devices can find
        /// their parent by No, then folder and public devices, software, documents and tasks
        /// follow. Any exception is caught before Complete, so the scope rolls back every save and
        /// the method returns false with the exception's message.
        /// </summary>
        public bool SaveProductionSystem(ProductionSystemInfo systemView, bool save, out string msg)
        {
            using (var db = new Entity.SYLEROCarManagerEntities())
            {
                using (var tran = new TransactionScope())
                {
                    try
                    {
                        // The inner type is chosen as elsewhere: a match for ModifiedType wins,
                        // otherwise ProductStatus's match is used. With neither found, reading
                        // inertype.Id throws and the save fails with msg set.
                        var modifyInerType = (from d in db.ProductSystemInerTypes
                                              where d.StatusId == systemView.ModifiedType.TableId && d.Type == systemView.ModifiedType.Type && d.IsDelete == false
                                              select d).FirstOrDefault();
                        var inertype = (from d in db.ProductSystemInerTypes
                                        where d.StatusId == systemView.ProductStatus.TableId && d.Type == systemView.ProductStatus.Type && d.IsDelete == false
                                        select d).FirstOrDefault();
                        // parentDevice starts as the current system's devices and also collects
                        // each new top-level device, forming the pool searched by No below.
                        var parentDevice = allproductionDevices;
                        // Every entry of DeviceInfos is inserted as a new row, with no lookup of
                        // an existing Id. Each one gets the assemble charger as staff and the
                        // view's Id as its system.
                        foreach (var d in systemView.DeviceInfos)
                        {
                            var product = Conver.ConverToProductionDevice(d);
                            d.InnerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                            d.StaffId = systemView.AssembleChargerId;
                            d.ProductSystemId = systemView.Id;
                            // The device is converted again because its inner type, staff and
                            // system were set on d after the first conversion.
                            product = Conver.ConverToProductionDevice(d);
                            db.ProductionDevices.Add(product);
                            db.SaveChanges();
                            // The save sets the new key, and the device is then made its own
                            // parent (ParentId = Id). This marks it as top-level.
                            product.ParentId = product.Id;
                            // The second save writes the self-reference that was just set on the
                            // stored row.
                            db.SaveChanges();
                            allproductionDevices.Add(product);
                            parentDevice.Add(product);
                        }
                        // Folder devices below find their parent in parentDevice by device No, so
                        // top-level devices must have a No equal to the folder's No.
                        foreach (var d in systemView.FloderGuides)
                        {

                            foreach (var cd in d.Devices)
                            {
                                var dev = alldbproductionDevices.FirstOrDefault(a => a.Id == cd.Id);
                                if (dev == null)
                                {
                                    // If no device in the pool has the folder's No, FirstOrDefault
                                    // returns null, reading Id throws, and the whole save fails.
                                    // Example: a folder with No "F1" and a top-level device with
                                    // No "F1" and Id 42 gives ParentId 42.
                                    cd.ParentId = parentDevice.FirstOrDefault(dv => dv.No != null && dv.No.Equals(d.No)).Id;
                                    cd.InnerTypeId = d.InnerTypeId;
                                    cd.StaffId = d.StaffId;
                                    cd.ProductSystemId = d.ProductSystemId;
                                    var device=Conver.ConverToProductionDevice(cd);
                                    // Id is zeroed so the database assigns a new key instead of
                                    // keeping the one carried over from the view.
                                    device.Id = 0;
                                    db.ProductionDevices.Add(device);
                                    db.SaveChanges();
                                    allproductionDevices.Add(device);
                                }
                                else{
                                    dev.DeviceId = cd.DeviceId;
                                    dev.EndTime = cd.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : cd.EndTime;
                                    dev.Id = cd.Id;
                                    dev.No = cd.No;
                                    dev.Num = cd.Num;
                                    dev.StaffId = cd.StaffId;
                                    dev.StartTime = cd.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : cd.StartTime;
                                    // Existing folder devices are re-parented to the folder's own
                                    // Id. New folder devices instead take the Id of the matching
                                    // top-level device.
                                    dev.ParentId = d.Id;
                                    allproductionDevices.Add(dev);
                                }
                            }
                           
                        }
                        foreach (var cd in systemView.MorePublicDevices)
                        {
                            // Public devices are matched against the whole class-level device
                            // list, not only the current system's devices.
                            var dev = alldbproductionDevices.FirstOrDefault(a => a.Id == cd.Id);
                            if (dev == null)
                            {
                                // New public devices get no parent and no inner type (both 0) and
                                // take the assemble charger as their staff.
                                cd.ParentId = 0;
                                cd.InnerTypeId = 0;
                                cd.StaffId =systemView.AssembleChargerId;
                                cd.ProductSystemId = systemView.Id;
                               var cdd= Conver.ConverToProductionDevice(cd);
                               cdd.Id = 0;
                                db.ProductionDevices.Add(cdd);
                                db.SaveChanges();
                                allproductionDevices.Add(cdd);
                            }
                            else
                            {
                                dev.DeviceId = cd.DeviceId;
                                dev.EndTime = cd.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : cd.EndTime;
                                dev.Id = cd.Id;
                                dev.No = cd.No;
                                dev.Num = cd.Num;
                                dev.StaffId = cd.StaffId;
                                // Existing public devices also refresh PartNum, which the
                                // folder-device update leaves alone.
                                dev.PartNum = cd.PartNum;
                                dev.StartTime = cd.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : cd.StartTime;
                                allproductionDevices.Add(dev);
                            }
                        }
                        foreach (var d in systemView.SoftWareInfos)
                        {
                            // Software is matched within the current system. New rows get the
                            // chosen inner type, and existing rows update No, Name and their
                            // system.
                            var sf = allproductionSoftWares.FirstOrDefault(a => a.Id == d.Id);
                            if (sf == null)
                            {
                                var ps = Conver.ConverToProductionSoftWare(d);
                                ps.InerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                                // The row is bound to the current system's Id when system is set,
                                // or to the view's Id otherwise, so this path also works before
                                // system is known.
                                ps.ProductionSystemId = system == null ? systemView.Id : system.Id;
                                db.ProductionSoftWares.Add(ps);
                                db.SaveChanges();
                                allproductionSoftWares.Add(ps);
                            }
                            else
                            {
                                sf.No = d.No;
                                sf.Name = d.Name;
                                sf.ProductionSystemId = system == null ? systemView.Id : system.Id;
                                allproductionSoftWares.Add(sf);
                            }
                        }

                        foreach (var d in systemView.ProductionDocments)
                        {
                            var product = Conver.ConverToProductionDocment(d);
                            d.InerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                            // Documents are matched among all class-level documents by Id. A miss
                            // inserts a fresh conversion that carries the inner type, and a hit
                            // updates DocmentId and No.
                            var dc = alldbproductiondocs.FirstOrDefault(a => a.Id == d.Id);
                            if (dc == null)
                            {
                                var addedDocment = db.ProductionDocments.Add(Conver.ConverToProductionDocment(d));
                                db.SaveChanges();
                                product.Id = addedDocment.Id;
                            }
                            else
                            {
                                dc.DocmentId = d.DocmentId;
                                dc.No = d.No;
                            }
                            allproductiondocs.Add(product);
                        }
                        foreach (var s in systemView.AssemblingGuideLines)
                        {
                            s.InerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                            // As with software, tasks fall back to the view's Id when no current
                            // system is set.
                            s.ProductionSystemId = system == null ? systemView.Id : system.Id;
                            var st = alldbproductiontasks.FirstOrDefault(a => a.Id == s.Id);
                            if (st == null)
                            {
                                s.StartTime = s.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.StartTime;
                                s.EndTime = s.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.EndTime;
                                s.PlanStartTime = s.PlanStartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanStartTime;
                                s.PlanEndTime = s.PlanEndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanEndTime;
                                s.AssignTime = s.AssignTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.AssignTime;
                                db.ProductionTasks.Add(s);
                                db.SaveChanges();
                            }
                            else
                            {
                                if (!st.Name.Equals(s.Name))
                                {
                                    st.IsChangeTask = 1;
                                }
                                st.ChangeStaffId = s.ChangeStaffId;
                                st.ChangeStaffName = s.ChangeStaffName;
                                st.ChargerId = s.ChargerId;
                                st.chargerName = s.chargerName;
                                st.Describle = s.Describle;
                                st.EndTime = s.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.EndTime;
                                st.FileSize = s.FileSize;
                                st.FileIcon = s.FileIcon;
                                st.FilePath = s.FilePath;
                                st.Name = s.Name;
                                st.No = s.No;
                                st.pdfPath = s.pdfPath;
                                st.PlanEndTime = s.PlanEndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanEndTime;
                                st.PlanStartTime = s.PlanStartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanStartTime;
                                st.AssignTime = s.AssignTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.AssignTime;
                                st.ProductStatus = s.ProductStatus;
                                st.StartTime = s.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.StartTime;
                            }
                            allproductiontasks.Add(s);
                        }
                        // This saves the class-level context, which holds no inserts from the
                        // loops; those were already saved through the local context.
                        this.db.SaveChanges();
                        tran.Complete();
                        // msg is null on success and holds the exception message on failure.
                        msg = null;
                        return true;
                    }
                    catch (Exception e)
                    {
                        // Returning inside the using blocks disposes the uncompleted scope, which
                        // rolls back every insert made above.
                        msg = e.Message;
                        return false;
                    }
                }
            }
        }
        #region base
        /// <summary>
        /// Stores the device through ProductionAccess under the current system and copies back the
        /// new Id. With system null, the model is returned untouched and nothing is stored.
        /// </summary>
        public ProductionDevice AddProductionDevice(ProductionDevice model)
        {
            if (system != null) model.Id = ProductionAccess.AddProductionDevice(model, CurrentUserModel, system.Id).Id;
            return model;
        }

        public bool UpdateProductionDevice(ProductionDevice model)
        {
            return ProductionAccess.UpdateProductionDevice(model);
        }

        public bool StateDeviceIsAble(int id, bool state)
        {
            return ProductionAccess.StateDeviceIsAble(id, state);
        }
        public bool DeleteProductionDevice(int id)
        {
            return ProductionAccess.DeleteProductionDevice(id);
        }

        public ProductionSoftWare AddSoftWare(ProductionSoftWare model)
        {
            // Here the access call returns the new key itself rather than an entity, so it is
            // assigned directly.
            if (system != null) model.Id = ProductionAccess.AddProductionSoftWare(model, system.Id);
            return model;
        }

        public bool UpdateSoftWare(ProductionSoftWare model)
        {
            return ProductionAccess.UpdateProductionSoftWare(model);
        }

        public bool DeleteSoftWare(int id)
        {
            return ProductionAccess.DeleteProductionSoftWare(id);
        }

        public ProductionDocment AddDocment(ProductionDocment model)
        {
            // Stored only when a current system exists; the returned entity supplies the Id.
            if (system != null) model.Id = ProductionAccess.AddProductionDocment(model, system.Id).Id;
            return model;
        }

        public bool UpdateDocment(ProductionDocment model)
        {
            return ProductionAccess.UpdateDocment(model);
        }

        public bool DeleteDocment(int id)
        {
            return ProductionAccess.DeleteDocment(id);
        }

        public List<ProductionDocment> GetDocments()
        {
            return ProductionAccess.GetDocments();
        }

        public List<ProductionDevice> GetDevices()
        {
            return ProductionAccess.GetDevices();
        }

        public List<ProductionSoftWare> GetSoftWares()
        {
            return ProductionAccess.GetSoftWares();
        }

        public ProductionSoftWare GetSoftWareByID(int id)
        {
            return ProductionAccess.GetSoftWareByID(id);
        }

        public ProductionDevice GetDeviceById(int id)
        {
            return ProductionAccess.GetDeviceById(id);
        }

        public ProductionDocment GetDocmentById(int id)
        {
            return ProductionAccess.GetDocmentById(id);
        }

        public ProductionTask AddTask(ProductionTask model)
        {
            // Tasks follow the same rule: nothing is stored and the Id is unchanged while system
            // is null.
            if (system != null) model.Id = ProductionAccess.AddProductionTask(model, system.Id).Id;
            return model;
        }

        public bool UpdateTask(ProductionTask model)
        {
            return ProductionAccess.UpdateTask(model);
        }

        public bool DeleteTask(int id)
        {
            return ProductionAccess.DeleteTask(id);
        }

        public List<ProductionTask> GetTasks()
        {
            return ProductionAccess.GetTasks();
        }

        public ProductionTask GetTaskById(int id)
        {
            return ProductionAccess.GetTaskById(id);
        }

        public List<ProductSystemInerType> GetProductSystemInerTypesByParentId(int id)
        {
            return ProductionAccess.GetProductSystemInerTypesByParentId(id);
        }

        public ProductionSystemRecode ProductionSystemRecodeById(int id)
        {
            return ProductionAccess.ProductionSystemRecodeById(id);
        }
        public List<ProductionSystemRecode> ProductionSystemRecodeBySystemId(int id)
        {
            return ProductionAccess.ProductionSystemRecodeBySystemId(id);
        }
        public bool SaveProductionSystemRecord(ProductionSystemRecode record)
        {
            return ProductionAccess.SaveProductionSystemRecord(record);
        }
        #endregion

        public List<ProductionSystemInfo> GetAllSystems()
        {
            // Converts every row of dbSystems. Charger and parent names are not filled here,
            // unlike in GetProjectProductSystem.
            var systems = (from d in dbSystems
                           select ConverToProductionSystemInfo(d)).ToList();
            return systems;

        }
        /// <summary>
        /// Loads all staff rows from the class-level context on each access, with no caching
        /// between reads.
        /// </summary>
        public List<StaffInfo> dbStaffs
        {
            get
            {
                return (from s in db.StaffInfos select s).ToList();
            }
        }
        public ProductSystemInerType EditInerType(ProductSystemInerType inertype)
        {
            return ProductionAccess.EditInerType(inertype);
        }

        public void DeleteInerType(int typeId)
        {
            ProductionAccess.DeleteInerType(typeId);
        }
       /// <summary>
       /// Finds a production system by product, or by systemId when one is given, and returns null
       /// when none is found. The designer, charger, checker and taker roles are each filled only
       /// when that role's staff id is also among the system's team members, and are null
       /// otherwise. The charger ids, system Id and product Id are copied straight.
       /// </summary>
       public  bt<int?, int?, int?, int?, int?> ProjectTeamByProductId(int productId, int?systemId)
        {
            // The product lookup always runs; when systemId has a value, its result is replaced by
            // the lookup by Id.
            var team = (from s in db.ProductionSystems
                        where s.ProductionId == productId
                        select s).FirstOrDefault();
            if(systemId!=null)
            {
                team = (from s in db.ProductionSystems
                        where s.Id == systemId
                        select s).FirstOrDefault();
            }

            if (team == null)
            {
                return null;
            }
            var menbers = (from p in db.TeamMenbers
                           where p.TeamId == team.Id
                           select p).ToList();

            // Ids are compared as strings. DesignerId 7 matches a member with StaffId 7 because
            // "7" equals "7". A null DesignerId gives "" and matches no member whose StaffId is a
            // number.
            bt<int?, int?, int?, int?,int?> ateam=new bt<int?,int?,int?,int?,int?>(){
                 Designer=menbers.Where(s=>s.StaffId.ToString()== team.DesignerId.ToString()).FirstOrDefault()==null?null:menbers.Where(s=>s.StaffId.ToString()== team.DesignerId.ToString()).FirstOrDefault().StaffId,
                 Charger=menbers.Count(s=>s.StaffId.ToString()== team.ChargerId.ToString())==0?null:menbers.Where(s=>s.StaffId.ToString()== team.ChargerId.ToString()).FirstOrDefault().StaffId,
                 Checker=menbers.Count(s=>s.StaffId.ToString()== team.CheckerId.ToString())==0?null:menbers.Where(s=>s.StaffId.ToString()== team.CheckerId.ToString()).FirstOrDefault().StaffId,
                 Taker=menbers.Count(s=>s.StaffId.ToString()== team.TakerId.ToString())==0?null:menbers.Where(s=>s.StaffId.ToString()== team.TakerId.ToString()).FirstOrDefault().StaffId,
                 AssembleChargerId= team.AssembleChargerId,
                 ProductChargerId= team.ProductChargerId,
                 SystemId = team.Id,
                 ProductId = team.ProductionId 
                
            
            };
            return ateam;
        }
       public  Production ProductionByID(int id)
       {
           // Returns null when no production has this Id.
           var production = (from p in db.ProductionInfos
                             where p.Id==id
                             select ConverToProduction(p)).FirstOrDefault();
           return production;
       }
        public  List<Production> ProducationForChooseProject()
        {
           // Keeps productions whose ProjectId is not the Id of any project. A null ProjectId
           // counts as 0, so such rows are kept unless a project with Id 0 exists.
           var prs= db.Projects.Select(p => p.Id);
            var p1= (from p in db.ProductionInfos
                    where !prs.Contains(p.ProjectId.GetValueOrDefault())
                    select ConverToProduction(p)).ToList();
            return p1;
        }
        /// <summary>
        /// 设置生产系统负责人与本上级生产系统信息
        /// </summary>
        /// <param name="info"></param>
        public void SetProductionSystemChargerInfo(ProductionSystemInfo info)
        {
            // A null charger id clears the matching name to an empty string. A set id whose staff
            // row is missing leaves the existing name as it was.
            if (info.ProductChargerId != null)
            {
                var product = db.StaffInfos.FirstOrDefault(s => s.Id == info.ProductChargerId);
                if (product != null)
                {
                    info.ProductChargerName = product.Name;
                }
            }
            else
            {
                info.ProductChargerName = "";
             }
            if (info.AssembleChargerId != null)
            {
                var product = db.StaffInfos.FirstOrDefault(s => s.Id == info.AssembleChargerId);
                if (product != null)
                {
                    info.AssembleChargerName = product.Name;
                    // ChargerName mirrors the assemble charger's name in both branches.
                    info.ChargerName = product.Name;
                }
            }
            else
            {
                info.AssembleChargerName = "";
                info.ChargerName = "";
            }
            // ParentName is set only when a system whose Id equals ParentId exists; otherwise it
            // keeps its value.
            var parentsystem = db.ProductionSystems.FirstOrDefault(s => s.Id == info.ParentId);
            if (parentsystem != null)
            {
                info.ParentName = parentsystem.SystemName;
            }
        }
        /// <summary>
        /// 根据产品id获取每个产品的族系
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="allsystems"></param>
        /// <returns></returns>
            public List<list<ProductionSystemInfo>> ProductionSystemsByProductID(int productId, List<list<ProductionSystemInfo>> allsystems)
            {
                // Collects the system tree level by level in depth-first order. Each call adds one
                // list of systems with ProductionId equal to productId, Status 2 and Type 2, names
                // filled in, then recurses with each found system's Id as the next productId.
                // Example: product 5 with systems 10 and 11 adds [10, 11], then 10's children and
                // their descendants, then 11's. A call that finds nothing still adds an empty
                // list, so each leaf contributes one empty list.
                allsystems = allsystems ?? new List<list<ProductionSystemInfo>>();
                // The do/while(false) runs its body exactly once.
                do
                {
                    var systems = db.ProductionSystems.Where(sys => sys.ProductionId == productId && sys.Status == 2 && sys.Type == 2).ToList();
                    var systemInfos = systems.Select(s =>
                    {
                        var infoview = Conver.ConverToProductionSystemInfo(s);
                        SetProductionSystemChargerInfo(infoview);
                        return infoview;
                    }).ToList();
                    var list=new list<ProductionSystemInfo>();
                    list.AddRange(systemInfos);
                    allsystems.Add(list);
                    if (systems.Count == 0) return allsystems;
                    foreach (var s in systems)
                    {
                        allsystems = ProductionSystemsByProductID(s.Id, allsystems);
                    }
                } while (false);
                return allsystems;
            }
        /// <summary>
        /// 获取项目发送失败记录
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public NoticeProject GetNoticeFaildByprojectid(NoticeProject model)
        {
            // A null ProjectId becomes 0. The newest notice by NoticeTime is returned, or the
            // passed model itself when the project has no notices.
            var id=model.ProjectId.GetValueOrDefault();
            var latest=(from nprog in db.NoticeProjects where nprog.ProjectId == id orderby nprog.NoticeTime descending select nprog).FirstOrDefault();
            if (latest == null)
            {
                return model;
            }
            return latest;
        }
           public List<ProductionInfo> Productions(MyFilter filter)
        {
        // Requires ProjectId to equal the filter's and be non-null, State to be 2, and the
        // production No to occur inside filter.PrName as a substring.
        var productions = (from p in db.ProductionInfos
                           where  (p.ProjectId == filter.ProjectId )&&filter.PrName.Contains(p.No)&& p.State == 2&&p.ProjectId!=null
                           select p).ToList();
           return productions;
        }
    public List<ProductionSystem> SysItemsInPrj(MyFilter filter)
       {
           // Without a ProductId, filters by status and by SystemName occurring inside
           // filter.SysName. With one, filters by product and status. A Status of 0, or a
           // ProductId of 0, means any value is accepted.
           var productions = new List<ProductionSystem>();
           if (filter.ProductId == null)
           {
               productions = (from p in db.ProductionSystems
                                  where (filter.Status == 0 || p.Status == filter.Status) && filter.SysName.Contains(p.SystemName)
                                  select p).ToList();
           }
           else
           {
               productions = (from p in db.ProductionSystems
                                  where (filter.ProductId == 0 || p.ProductionId == filter.ProductId) && (filter.Status == 0 || p.Status == filter.Status)
                                  select p).ToList();
           }
           return productions;
       }
    public List<ProductionInfo> ProductionwithFilter(MyFilter filter)
       {
           var productions = new List<ProductionInfo>();
           // Type 0 and Status 0 mean any. The No must occur inside filter.PrName, so PrName
           // "P1,P2" matches No "P2" and also No "P".
           productions = (from p in db.ProductionInfos
                         where (filter.Type == 0 || p.Type == filter.Type) && filter.PrName.Contains(p.No) && (filter.Status == 0 || p.State == filter.Status)
                         select p).ToList();
           return productions;
       }
       public List<DatabaseManage.Model.FileOperation> FileOperations(MyFilter filter)
       {
           // The date bounds are exclusive and applied in the database; a null bound is skipped.
           var fillogs = (from fl in db.FileOperations
                          where (filter.StartDate == null || fl.OperationTime > filter.StartDate) && (filter.EndDate == null || fl.OperationTime < filter.EndDate)
                          select fl).ToList();

           // The remaining filters run in memory. A null filter value lets every row through.
           // Otherwise the row's field must occur inside the filter string, so a UserName filter
           // "ab,cd" matches "cd". DocumentId 0 means any, and a given OperationTime must match
           // exactly.
           fillogs = (from f in fillogs

                      where (filter.SysName == null ? true : filter.SysName.Contains(f.OperationType)) && (filter.DocumentId == 0 || f.DocmentId == filter.DocumentId)
                          && (filter.FileName == null ? true : filter.FileName.Contains(f.FileName)) && (filter.ClientIP == null ? true : filter.ClientIP.Contains(f.ClientIP)) && (filter.HostIP == null ? true : filter.HostIP.Contains(f.HostIP)) && (filter.OperationType == null ? true : filter.OperationType.Contains(f.OperationType)) && (filter.OperationTime == null ? true : filter.OperationTime == f.OperationTime) && (filter.PrName == null ? true : filter.PrName.Contains(f.OperationType)) && (filter.DocNo == null ? true : filter.DocNo.Contains(f.DocmentNo)) && (filter.UserName == null ? true : filter.UserName.Contains(f.UserName)) && (filter.ModuleName == null ? true : filter.ModuleName.Contains(f.OperationModul)) 
                      select f).ToList();

           return fillogs;
       }
        public bool IsSystemUsed(int systemId)
       {
           // A system counts as used when it has a log row not marked IsDelete = 1, or any init
           // parameter row.
           var b = (from i in db.SystemLogs where i.ProductionSystemId == systemId&&i.IsDelete != 1 select i).Count() > 0;
           var c = (from i in db.SystemInitParameterInfos where i.ProductionSystem_Id == systemId select i).Count() > 0;
           return b || c;
       }

       public bool SetSysStatus(int systemId, int sysStatus)
       {
           // Stores sysStatus in LanchStatus and saves at once. Returns false when no system has
           // this Id.
           var lo = (from i in db.ProductionSystems where i.Id == systemId select i).FirstOrDefault();
           if (lo != null)
           {
               lo.LanchStatus = sysStatus;
               db.SaveChanges();
               return true;
           }
           else
               return false;
       }
        public List<SYLERO_Log> GetSYLEROLogs(int? systemId)
       {
           List<SYLERO_Log> log=new List<SYLERO_Log>();
               log= db.SYLERO_Log.Where(i => i.ProductionSystemId == systemId).ToList();
           return log;
       }

       public List<fileInfoStatus> GetSyleroDocments(int? docmentId)
       {
           // One entry per content row of the document; a null AutoReaddemption is reported as
           // false.
           return db.DocmentContentInfos.Where(i => i.DocmentInfo_Id == docmentId).Select(dc => new fileInfoStatus
           {
               OriginalFileType = dc.OriginalFileType,
               LocalPath = dc.LocalPath,
               IsView = dc.IsView,
               FileType = dc.FileType,
               AutoReaddemption=dc.AutoReaddemption.HasValue? dc.AutoReaddemption.Value:false
           }).ToList();
       }

       public bool Check_Read_Lock_Info(int? docId, int? systemId, string ver)
       {
           // True when any lock row exists for this document, system, revision and the current
           // user, whether enabled or not.
           var info = db.SyleroLockInfoes.FirstOrDefault(i => i.DocmentInfo_Id == docId && i.ProductionSystemId == systemId && i.UserId == CurrentUserModel.ID && i.Revision == ver);
           if (info == null) { return false; }
           else
               return true;
       }

       public bool CheckWrightedPermession(int? docId, int systemId, string ver)
       {
           // Writing is allowed when the current user holds an enabled lock on this document,
           // system and revision, or when no other user holds one. It is refused only when another
           // user has an enabled lock and the current user has none.
           var count = db.SyleroLockInfoes.Where(i => i.DocmentInfo_Id == docId && i.ProductionSystemId == systemId && i.Enable == true && i.UserId == CurrentUserModel.ID && i.Revision == ver).Count();
           if (count <= 0)
           {
               count = db.SyleroLockInfoes.Where(i => i.DocmentInfo_Id == docId && i.ProductionSystemId == systemId && i.Enable == true && i.UserId != CurrentUserModel.ID && i.Revision == ver).Count();
               if (count <= 0)
               {
                   return true;
               }
               else
               {
                   return false;
               }
           }
           else
           {
               return true;
           }
       }
        public bool CreateSyleroLog(int UserId, string Name, string OperateInfo, int? systemId, int Type)
       {
           SYLERO_Log log = new SYLERO_Log();
           log.OperateTime = DateTime.Now;
           // Type 0 records the first operation label, and any other value records the second. The
           // row is saved at once, so the method returns true unless the save throws.
           log.OperateType = ((Type == 0) ? "INTR本次系统启动" : "INTR系统持续执行");
           log.ProductionSystemId = systemId;
           log.UserId = UserId;
           log.Name = Name;
           log.OperateInfo = OperateInfo;
           db.Set<SYLERO_Log>().Add(log);
           db.SaveChanges();
           return true;
       }

       public string GetRemotePath(string filename, int? fileId)
       {
           return "";
       }

        public List<easyUITree> GetChildrenProuctDocment(string strsearch, string stype, int? id, string roleIds, out int typeID)
        {
            // typeID stays -1 unless a category is found by id.
            typeID = -1;
            List<easyUITree> etree = new List<easyUITree>();
            // There are three cases: a null id gives the product-system roots (A2 or B2 by
            // culture), a negative id gives the roots from GetNpodeTreeLeafFromDB, and any other
            // id gives that category's contents.
            if (id != null)
            {
                if (id < 0)
                {
                    var tempnodes = GetNpodeTreeLeafFromDB();
                    foreach (var d in tempnodes)
                    {
                        easyUITree etree2 = new easyUITree();
                        etree2.state = "open";
                        etree2.text = d.Name;
                        etree2.id = d.Id ;
                        etree2.typeid = -1;
                        // Child nodes are attached only when a root has children, and
                        // UpLevelCategory turns them into tree items.
                        if (d.Children!=null&&d.Children.Count >0)
                            etree2.children = UpLevelCategory(d.Children);
                        etree.Add(etree2);
                    }

                }
                else
                {
                    List<easyUITree> edocTree = new List<easyUITree>();
                    List<easyUITree> ecategoryTree = new List<easyUITree>();
                    int categoryId = Convert.ToInt32(id);                    
                    var category = db.SystemDocmentCateGorys.Where(u => u.Id == categoryId).FirstOrDefault();
                    // An unknown category id yields an empty list.
                    if (category == null)
                        return etree;
                    typeID = category.Id;

                    // Subcategories are listed closed, with their own Id as typeid, so the client
                    // can expand them through further calls.
                    if (category.CateGorys.Count > 0)
                    {
                        var cateitem = category.CateGorys;
                        foreach (var s in cateitem)
                        {
                            ecategoryTree.Add(new easyUITree
                            {

                                text = s.Name,
                                id = s.Id,
                                state = "closed",
                                typeid = s.Id,
                            });
                        }
                    }
                    // Documents are listed only when stype is "em". A null, empty or
                    // whitespace-only search keeps all of them; otherwise Name, No or Describle
                    // must contain the search text.
                    if (stype == "em") //获取分类下
                    {
                        var alldocuments = new List<Entity.DocmentInfo>();
                        alldocuments = AllProductionCategoryDocments(category.Code).ToList();
                        if (!(string.IsNullOrEmpty(strsearch) || strsearch.Trim().Length == 0))
                        {
                            alldocuments = alldocuments.Where(u => u.Name.Contains(strsearch) || u.No.Contains(strsearch) || u.Describle.Contains(strsearch)).ToList();
                        }
                        foreach (var s in alldocuments)
                        {
                            edocTree.Add(new easyUITree
                            {
                                text = s.No,
                                id = s.Id,
                                state = "open",
                                typeid = s.DocmentCategoryId,
                            });
                        }
                    }
                    // Documents come before subcategories in the result.
                    etree.AddRange(edocTree);
                    etree.AddRange(ecategoryTree);
                }
            }
            else
            {
                var tempnodes=GetProductSystemNpodeTreeLeafFromDB();
                foreach (var d in tempnodes)
                {
                    easyUITree etree2 = new easyUITree();
                    etree2.state = "open";
                    etree2.text = d.Name;
                    etree2.id = d.Id;
                    etree2.typeid = -1;
                    if (d.Children!=null&&d.Children.Count > 0)
                        etree2.children = UpLevelCategory(d.Children);
                    etree.Add(etree2);
                }
            }
            return etree;
        }
       
        #region system model convert
        public ProductionSystemInfo ConverToProductionSystemInfo(ProductionSystem s, List<ProductionDeviceInfo> deviceInfos=null, List<ProductSystemInerType>innertypeInfos=null,
            List<SoftWareInfo> softwareInfos=null,List<ProductionTask> productionTaskInfos=null,List<ProductionDocment> productionDocmentInfos=null)
        {
            // Delegates the conversion of s to Conver.
            var system = Conver.ConverToProductionSystemInfo(s);

            return system;
        }
        #endregion
        #region 历史数据查询Service
        public List<ProductionInfo> GetHistoryInfo(Model.HistorySearchModel model)
        {
            // Runs the general production filter, then keeps only rows in state 1 or 2.
            var production = ProductionwithFilter(model);
            production = (from p in production
                         where (p.State == 1||p.State==2)
                         select p).ToList();
            return production;
        }

        public List<object> GetChildSys(int id, List<string> list,List<int> systemId,string rootcode )
        {
            var models = new List<object>();
            // With a positive id, makes one node per string in list, each carrying that id.
            // Otherwise nodes are made only if some system's Name contains rootcode: first the
            // list nodes, then one node per matching system with empty text and that system's Id.
            // If no system matches, the list is empty.
            if (id > 0)
            {
                models = (from l in list
                          select new { id = id, text = l.ToString(), children = new List<int>() }).ToList<object>();
            }
            else
            {
                var systems = (from s in dbSystems where s.Name.Contains(rootcode) select s).ToList();
                if (systems.Count() > 0)
                {
                     models = (from l in list
                                  select new { id = id, text = l.ToString(), children = new List<int>() }).ToList<object>();
                    foreach (var sys in (from l in systems select new { text = "", id = l.Id, children = new List<int>() }).ToList<object>())
                    {
                        models.Add(sys);
                    }
                }

            }
            return models;
        }

        public string GetSystemName(int id)
        {
            // Null when no system has this Id.
            return (from p in db.ProductionSystems where p.Id==id select p.SystemName).FirstOrDefault();
        }

        public string GetPathRules(DatabaseManage.Model.FileRule id)
        {
            string path = "";
            // Three open-file rules map to a path prefix. For SYLEROPath the local store path is
            // URL-encoded and given a trailing slash, so "a b" becomes "a+b/". Any other rule
            // returns an empty string.
            if (id.OpenFileRule == (int)OpenFileRule.SYLEROClient)
                path = "\\0x366~ss2VdN0-m2_WO<2;M.nqcMM18-P5N";
            else if (id.OpenFileRule == (int)OpenFileRule.SystemClient)
                path = "\\S0fRN2vwvZyM0-m2_WO<2;MxN1VW,a20";
            else if (id.OpenFileRule == (int)OpenFileRule.SYLEROPath)
                path = WebUtility.UrlEncode(id.LocalStorePath) + "/";
            return path;           
        }
        #endregion

        #region  获取产品族系树菜单
        public List<ProductionSystem> GetProductSys(List<ProductionSystem> pros)
        {
            // Flattens the systems and all their descendants in pre-order, each system followed at
            // once by its whole subtree. Example: A with children B and C, where B has child D,
            // gives A, B, D, C.
            List<ProductionSystem> proses = new List<ProductionSystem>();
            foreach (var pro in pros)
            {
                proses.Add(pro);
                if (pro.ChildrenProduct.Count()!=0)
                {
                    var childpros = GetProductSys(pro.ChildrenProduct.ToList<ProductionSystem>());
                    foreach (var p in childpros)
                    {
                        proses.Add(p);
                    }
                }
            }
            return proses;
        }

        public List<ProductionSystemInfo> GetProductSystemById(int id)
        {
            List<ProductionSystemInfo> proSystemInfo = new List<ProductionSystemInfo>();
            ProductionSystemInfo pro = new ProductionSystemInfo();
            // First throws when no system has this Id. The result holds this system with an empty
            // child list, then, for each direct child, the first entry that GetProductSystemById1
            // returns for it.
            var chilSystems = db.ProductionSystems.First(p => p.Id == id).ChildrenProduct.ToList();
            pro.Id = id;
            pro.SystemName = db.ProductionSystems.First(p => p.Id == id).SystemName;
            pro.ChildrenProductionSystemInfo = new List<ProductionSystemInfo>();
            proSystemInfo.Add(pro);
            if (chilSystems.Count != 0)
            {
                foreach (var p in chilSystems)
                {
                    
                    proSystemInfo.Add(GetProductSystemById1(p.Id)[0]);

               }
            }
            return proSystemInfo;
        }
        #endregion

        public List<ProductionSystem> projectProduction(int proJectId)
        {
            // Returns the systems whose production belongs to the given project.
            var systems = dbSystems.Where(i => i.ProductionInfo.ProjectId == proJectId).ToList();
            return systems;
        }
        public List<ProductionSystemInfo> GetProjectProductSystem(int proJectId, int systemId)
        {
            // Joins project, production and system, so only systems of productions in that project
            // are returned. Each one then has its charger and parent names filled.
            var productsystems = (from p in db.Projects join
                                 proitem in db.ProductionInfos on p.Id equals proitem.ProjectId join
                                 system in db.ProductionSystems on proitem.Id equals system.ProductionId
                                 where p.Id==proJectId 
                                 select system).ToList();
            var systemInfos = productsystems.Select(sys =>
            {
                var syview = ConverToProductionSystemInfo(sys);
                SetProductionSystemChargerInfo(syview);
                return syview;
            }).ToList();
            return systemInfos;
        }

        #region 单据安全导出设置相关操作
        public DocmentOutPutSettingInfo GetdocOutPut(int docId, int systemid)
        {
            return ProductionAccess.GetdocOutPut(docId, systemid);
        }

        public bool UpdateDocOutPutSetting(DocmentOutPutSettingInfo data)
        {
            return ProductionAccess.UpdateDocOutPutSetting(data);
        }
        #endregion
        #region 软件库文件操作记录查询
        public PageListClientFileOperationHistory ClientFileOperationHistoryPagingList(ClientFileOperationHistoryFilter filter)
        {
            return ProductionAccess.ClientFileOperationHistoryPagingList(filter);
        }
        #endregion
        #region 访问制造模型
        public PageListProductionSystemSimpleInfo ProductSystemUpdatePagingList(TreeItemFilter filter, string key, Model.ProductionSystems sy, string stage, int? deviceId)
        {
            return ProductionAccess.ProductSystemUpdatePagingList(filter, key, sy, stage, deviceId);
        }
        #endregion
    }
}
