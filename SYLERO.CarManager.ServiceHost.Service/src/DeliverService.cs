/*
 * Keeps delivery records, their attached files and delivery tasks in the database through Entity
 * Framework, with each public method opening and disposing its own context. Delivery records
 * (DeliverInfo) belong to a production system and own file rows, and ModifyDeliverFiles makes a
 * record's stored files match the list sent with it. Delivery tasks (DeliverManager) group
 * production system records and out-storage orders. The orders are created, edited and deleted
 * through the stock service, then loaded back in this context so they can be linked to the task by
 * id. Status changes on a task carry over to its orders, and confirming a system's delivery can
 * mark the whole production as delivered. A DateTime.MinValue date is written as a year-1900
 * placeholder, and several readers map that placeholder back to MinValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Common.Extension;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Common;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// Most methods rethrow whatever the database raises. GetCertificateInfoById is the one that
    /// turns an error into a null result.
    /// </summary>
    public class DeliverService:IService.IDeliverService
    {
        /// <summary>
        /// Creates, reads, edits and deletes out-storage orders and supplies the last order number
        /// that CreateNo builds on. The status, contract and task-link fields of those orders are
        /// changed directly in this class's context instead.
        /// </summary>
        private StockService _stockService = new StockService();
        private ProductionService _productionService = new ProductionService();
        /// <summary>
        /// 添加发货记录
        /// </summary>
        /// <param name="model">要添加的发货记录对象</param>
        /// <returns>添加成功返回添加的发货记录id>0,添加失败返回值<=0</returns>
        public int AddDeliverInfo(ResDeliverInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // A MinValue date, the default of an unset DateTime, is stored as the
                    // year-1900 placeholder; any other date is kept as sent.
                    model.DeliverDate = model.DeliverDate ==DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DeliverDate;
                    // Add returns the tracked entity, and the save below fills in its Id. The
                    // caller's model is not tracked, which is why its Id is copied over
                    // afterwards.
                    var info = db.DeliverInfoes.Add(ConverToDeliverInfo(model));
                    int result = db.SaveChanges();
                    // A save that wrote no rows ends the call with -1 before any file is touched.
                    if (result <= 0) return -1;
                    // The new id is the one the save filled in on the added record.
                    model.Id = info.Id;

                    // Files are attached only after the record has an id, because
                    // ModifyDeliverFiles sets each file's DeliverId from model.Id. If this step
                    // fails, the delivery record itself is already saved and stays.
                    if (!ModifyDeliverFiles(model, db))
                    {
                        return -1;
                    }
                    // A successful call returns the database id of the new record.
                    if (result > 0) return model.Id;
                    return -1;

                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Links each production system record to the delivery record DeliverId and copies the
        /// record's delivery date onto the stored production system record. Everything is written
        /// in one SaveChanges at the end.
        /// </summary>
        public bool AddDeviceAndDeliverInfo(List<ResProductionSystemRecode> recods, int DeliverId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    foreach (var record in recods)
                    {
                        // The lookup is by production system record only. A record already linked
                        // to an earlier delivery is therefore repointed to this one instead of
                        // getting a second link row.
                        var recodeOld = db.SystemRecodeDeliverOrCheckInfoes.FirstOrDefault(s => s.ProductionSystemRecordId == record.Id);
                        if (recodeOld == null)
                        {
                            db.SystemRecodeDeliverOrCheckInfoes.Add(new SystemRecodeDeliverOrCheckInfo()
                            {
                                DeliverId = DeliverId,
                                ProductionSystemRecordId = record.Id
                            });
                        }
                        else
                        {
                            recodeOld.DeliverId = DeliverId;
                            recodeOld.ProductionSystemRecordId = record.Id;
                        }
                        // A record with no stored row is still linked above; only its date update
                        // is skipped.
                        var rod = db.ProductionSystemRecodes.FirstOrDefault(r => r.Id == record.Id);
                        if (rod != null)
                        {
                            // The same MinValue-to-placeholder rule used for delivery records.
                            rod.DeliverDate = record.DeliverDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : record.DeliverDate;
                        }
                    }

                    // SaveChanges returns the count of written rows and is never negative. This is
                    // therefore true whenever the save does not throw, even when nothing changed.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取系统产出的发货记录
        /// </summary>
        /// <param name="reordId"> 记录id</param>
        /// <returns></returns>
        public IEnumerable<ResDeliverInfo> GetResDeliverInfos(int reordId)
        {
            // Collects the delivery records of one production system record from two sources:
            // records linked to it through the link table, then every record of the production
            // system it belongs to. A record reached both ways appears twice in the result.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<ResDeliverInfo> result = new List<ResDeliverInfo>();

                    // All file rows and all staff are loaded once and handed to each conversion,
                    // which filters them in memory instead of querying once per record.
                    var fileinfos = db.DeliverFileInfoes.ToList(); var specificDeliverInfos = db.StaffInfoes.ToList();

                    foreach (var recordcheck in db.SystemRecodeDeliverOrCheckInfoes.Where(s => s.ProductionSystemRecordId == reordId))
                    {
                        var certificateInfo = db.DeliverInfoes.FirstOrDefault(c => c.Id == recordcheck.DeliverId);
                        result.Add(ConverToResDeliverInfo(certificateInfo, fileinfos, specificDeliverInfos));
                    }

                    // reordId must name an existing production system record, since its
                    // ProductionSystemId is read without a null check.
                    var systemRecord = db.ProductionSystemRecodes.FirstOrDefault(r => r.Id == reordId);
                    // The inner loop adds every delivery record whose ProductionSystemId is that
                    // of the record's production system.
                    foreach (var productionSystem in db.ProductionSystems.Where(s => s.Id == systemRecord.ProductionSystemId))
                    {
                        foreach (var df in db.DeliverInfoes.Where(d=>d.ProductionSystemId==productionSystem.Id))
                        {
                                result.Add(ConverToResDeliverInfo(df, fileinfos, specificDeliverInfos));
                        }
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
        /// 修改发货记录
        /// </summary>
        /// <param name="model">要修改的发货记录对象</param>
        /// <returns>修改成功返回true  ,修改失败返回false </returns>
        public bool ModifyDeliverInfo(ResDeliverInfo model)
        {
            // Copies the editable fields onto the stored record, saves, then syncs its files.
            // DeliverManagerId is not among the copied fields, so an edit never moves a record to
            // another task.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var deliverInfo = db.DeliverInfoes.FirstOrDefault(c => c.Id == model.Id);
                    // An unknown id returns false with nothing written.
                    if (deliverInfo == null) return false;
                    deliverInfo.DeliverDate = model.DeliverDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DeliverDate;
                    deliverInfo.DeliverWay = model.DeliverWay;
                    deliverInfo.DeliveryAddress = model.DeliveryAddress;
                    deliverInfo.DeliveryName = model.DeliveryName;
                    deliverInfo.DeliveryPhone = model.DeliveryPhone;
                    deliverInfo.OrderNo = model.OrderNo;
                    deliverInfo.ProductionSystemId = model.ProductionSystemId;
                    deliverInfo.StaffIds = model.StaffIds;

                    // If no column changed, SaveChanges returns 0, and the files are updated all the same.
                    db.SaveChanges();

                    // The files follow the list on model, so an empty file list removes every file
                    // stored for this record.
                    if (!ModifyDeliverFiles(model, db))
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 批量删除发货记录
        /// </summary>
        /// <param name="models">要删除的发货记录集合</param>
        /// <returns>删除成功返回true  ,删除失败返回false </returns>
        public bool DeleteDeliverInfos(List<ResDeliverInfo> models)
        {
            // Ids with no stored record are skipped without error. For the rest, their file rows
            // and then the records themselves are removed, and all of it is written in one save.
            try
            {
                List<DeliverInfo> certificateInfos = new List<DeliverInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    models.ForEach(c =>
                    {
                        DeliverInfo dbc = db.DeliverInfoes.FirstOrDefault(d => d.Id == c.Id);
                        if (dbc != null)
                            certificateInfos.Add(dbc);
                    });
                    // File rows are marked for removal together with their records, so no file is
                    // left pointing at a deleted DeliverId.
                    foreach (var item in certificateInfos)
                    {
                        var files = db.DeliverFileInfoes.Where(df => df.DeliverId == item.Id);
                        db.DeliverFileInfoes.RemoveRange(files);
                    }
                    db.DeliverInfoes.RemoveRange(certificateInfos);
                    // This is true whenever the save does not throw, even when no id matched.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页查询发货记录
        /// </summary>
        /// <param name="pageIndex">当前页索引</param>
        /// <param name="pageSize">当前页大小</param>
        /// <param name="systemId">系统id</param>
        /// <param name="totle">总条数</param>
        /// <returns>返回查询的发货纪录集合</returns>
        public IEnumerable<ResDeliverInfo> GetDeliverInfosByPage(int pageIndex, int pageSize, int systemId, out int totle)
        {
            // pageIndex counts from 1: pageIndex 3 with pageSize 10 skips 20 rows and takes rows
            // 21 to 30, newest Id first. totle counts every record of the system, not only those
            // on this page.
            try
            {
                List<ResDeliverInfo> inbackInfos = new List<ResDeliverInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    totle = db.DeliverInfoes.Count(c => c.ProductionSystemId == systemId);
                    List<DeliverInfo> deliverInfos = db.DeliverInfoes.Where(c=>c.ProductionSystemId==systemId).OrderByDescending(c=>c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize)
                     .ToList();

                    // The whole file and staff tables are loaded for the converter, as in the
                    // other readers.
                    var fileinfos = db.DeliverFileInfoes.ToList();
                    var specificDeliverInfos = db.StaffInfoes.ToList();
                    foreach (var li in deliverInfos)
                    {
                        inbackInfos.Add(ConverToResDeliverInfo(li, fileinfos, specificDeliverInfos));
                    }
                }
                return inbackInfos;
            }
            catch
            {
                throw;
            }

        }
        /// <summary>
        /// 通过Id查找发货记录
        /// </summary>
        /// <param name="id">要查找的发货记录id</param>
        /// <returns>查找成功返回对应id的发货记录对象,不存在对应id的发货记录或查找失败返回null</returns>
        public ResDeliverInfo GetCertificateInfoById(int id)
        {
            // Unlike the other methods here, any exception is written to the console and becomes a
            // null result, the same result an unknown id gives.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var deliverInfo = db.DeliverInfoes.FirstOrDefault(c => c.Id == id);
                    if (deliverInfo == null) return null;

                    var fileinfos = db.DeliverFileInfoes.ToList();
                    var specificDeliverInfos =  db.StaffInfoes.ToList();
                        
                    return  ConverToResDeliverInfo(deliverInfo,fileinfos,specificDeliverInfos);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// 确认发货
        /// </summary>
        /// <param name="productionsystemId"></param>
        /// <returns></returns>
        public bool SureDeliverInfo(int productionsystemId)
        {

            // Marks one production system as delivered (ProductStatus 6) and sets its delivery
            // task, if it has one, to status 5. When every non-deleted system of the same
            // production has status 6, it also sets the production's Status and CurentStatus to 8.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {

                    // Deleted systems (IsDelete 1) are not matched. The id must name a non-deleted
                    // system, because system is used below without a null check.
                    var system = db.ProductionSystems.FirstOrDefault(s => s.Id == productionsystemId && s.IsDelete!=1);
                    if (system != null)
                    {
                        system.ProductStatus = 6;

                    }
                    // This save must come before the counts below. They run against the database,
                    // so without it the system just marked would still show its old status, and
                    // the last system of a production would never complete it.
                    db.SaveChanges();
                    // The query is deferred, so it runs at each Count below, after the save above.
                    var systems = db.ProductionSystems.Where(s => s.ProductionId == system.ProductionId&&s.IsDelete!=1);

                    // Only the first delivery record of the system is used to find its task.
                    var deivler = db.DeliverInfoes.FirstOrDefault(c => c.ProductionSystemId == system.Id);

                    // A null or non-positive DeliverManagerId leaves every task status unchanged.
                    if (deivler != null && deivler.DeliverManagerId > 0)
                    {

                        var dm = db.DeliverManagers.FirstOrDefault(m => m.Id == deivler.DeliverManagerId);
                        dm.Statue = 5;
                    }
                    // Example: a production has three non-deleted systems and two are already at
                    // 6. Confirming the third makes both counts 3, so the production moves to
                    // status 8.
                    if (systems.Where(s => s.ProductStatus == 6).Count() == systems.Count())
                    {
                        var product = db.ProductionInfoes.FirstOrDefault(p => p.Id == system.ProductionId&&p.IsDelete!=1);
                        product.Status = 8;//分量方式发布是已发货已发布
                        product.CurentStatus = 8;//分量方式发布是已发货已发布
                    }
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        public bool AddResaveDeliverFiles(List<DeliverFileInfo> models)
        {
            // Stores each file as Type 1, the type GetRecveDeliverFileInfoBy filters on. The
            // caller must set DeliverId, because the join there reaches files only through their
            // delivery record.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    foreach (var model in models)
                    {
                        model.Type = 1;
                        db.DeliverFileInfoes.Add(model);
                    }
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 获取发货凭证照片
        /// </summary>
        /// <param name="productionId"></param>
        /// <returns></returns>
        public IEnumerable<DeliverFileInfo> GetRecveDeliverFileInfoBy(int productionId)
        {
            // Walks from production system to delivery record to file with two joins, keeping the
            // production id, then keeps only files of one production with Type 1. A file whose
            // delivery record has no matching production system is never returned.
            try
            {
                List<DeliverFileInfo> result = new List<DeliverFileInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var xx = db.ProductionSystems
                        .Join(db.DeliverInfoes, s => s.Id, p => p.ProductionSystemId,
                                (s, d) => new { ProductionId = s.ProductionId, d })
                        .Join(db.DeliverFileInfoes, d => d.d.Id, df => df.DeliverId,
                                    (d, df) => new { ProductionId = d.ProductionId, df });

                    // The filter is composed onto the joined query, so the database applies it
                    // before any row is read.
                    foreach (var f in xx.Where(d => d.ProductionId == productionId && d.df.Type==1))
                    {
                        result.Add(f.df);
                    }

                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取编号
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private string CreateNo(int type)
        {
            // Builds a daily number from a two-letter prefix, the four-digit year, the two-digit
            // month and day, and a serial one above the serial in the string the stock service
            // returns.
            int no = 1;
            string noofdates = _stockService.GetOutStragesOfTadys();

            int month = DateTime.Now.Month;
            // Months below 10 get a leading zero, so month 3 becomes 03; the day is padded the
            // same way below.
            string Months = month < 10 ? string.Format("0{0}", month) : month.ToString();
            int day = DateTime.Now.Day;
            string Days = day < 10 ? string.Format("0{0}", day) : day.ToString();
            no = 1;
            string nos = "";
            // A null or empty result from the stock service leaves the serial at 1.
            if (!string.IsNullOrEmpty(noofdates))
            {
                // The serial starts at index 10, after the two letters and the eight date digits
                // this method writes. int.Parse throws if the rest of the string is not a number.
                no = int.Parse(noofdates.Substring(10)) + 1;
            }
            // Serials are padded to three digits: 7 becomes 007 and 42 becomes 042. Serials of 100
            // and above are written in full, so 1000 gives four digits.
            nos = no < 10 ? string.Format("00{0}", no) : no < 100 ? string.Format("0{0}", no) : no.ToString();
            // Type 1 gives the JL prefix; every other type, zero included, gives CK.
            if (type == 1)
            {
                return string.Format("JL{0}{1}{2}{3}", DateTime.Now.Year, Months, Days, nos);
            }
            return string.Format("CK{0}{1}{2}{3}", DateTime.Now.Year, Months, Days, nos);
        }

        /// <summary>
        /// 添加发货管理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int AddDeliverManagerInfo(DeliverManagerInfo model)
        {
            // Saves the task first to get its id. It then creates each out-storage order through
            // the stock service and links it, links the production system records, and writes
            // those links in a second save.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // CreatDate is set here, and GetDeliverManagerInfoOfTadys picks today's tasks
                    // by this field.
                    model.CreatDate = DateTime.Now;
                    var manager = db.DeliverManagers.Add(ConverToDeliverManager(model));

                    // If the first save writes no rows, the call returns -1 and no order is
                    // created.
                    if (db.SaveChanges() > 0)
                    {
                        int id = manager.Id;

                        foreach (var item in model.OutStorageInfos)
                        {
                            item.CreatDate = DateTime.Now;
                            // Each unset date on the order becomes the year-1900 placeholder
                            // before the stock service stores it.
                            item.ApplicatDate = item.ApplicatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : item.ApplicatDate;
                            item.ApprovalDate = item.ApprovalDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : item.ApprovalDate;
                            item.DateTime = item.DateTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : item.DateTime;
                            // A number is generated for each order from its Type before the order
                            // is stored.
                            item.No = CreateNo(item.Type);
                            int outId = _stockService.AddOutStorageInfo(item);
                            // An order that fails to store ends the call with -1. The task and any
                            // orders stored before it remain.
                            if (outId <= 0) return -1;
                            // The order saved by the stock service is loaded in this context, so
                            // its task link and remark are written by the save at the end.
                            var outStorage = db.DeviceOutStorages.FirstOrDefault(o => o.Id == outId);
                            outStorage.DeliverManagerId = id;
                            // The system remark is the task number followed by fixed text marking
                            // the order as that task's out-storage order.
                            outStorage.SystemRemark = string.Format("{0}发货任务出库单", model.No);
                        }

                        foreach (ResProductionSystemRecode record in model.ProductionSystemRecodes)
                        {
                            // Records with no stored row are skipped.
                            var rod = db.ProductionSystemRecodes.FirstOrDefault(p => p.Id == record.Id);
                            if (rod != null)
                            {
                                rod.DeliverManagerId = id;
                            }
                        }
                        // Writes the order links and the record links together; the result of this
                        // save is not checked.
                        db.SaveChanges();
                        return id;
                    }
                    return -1;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改发货管理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModifyDeliverManagerInfo(DeliverManagerInfo model)
        {
            // Syncs a task with the edited model in three steps: its out-storage orders, then its
            // own fields, then its production system record links. Everything except the order
            // changes made by the stock service is written in one save at the end.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // model.Id must name a stored task, because dm is written below without a null
                    // check.
                    var dm = db.DeliverManagers.FirstOrDefault(d => d.Id == model.Id);
                    var oldOutStroage = db.DeviceOutStorages.Where(o => o.DeliverManagerId == model.Id);
                    List<OutStorageInfo> deleteOutSta = new List<OutStorageInfo>();
                    foreach (var outStorage in oldOutStroage)
                    {

                        // An order stored for the task but absent from model is deleted only while
                        // its status is 0 or 5. In any other status it stays linked to the task.
                        if (model.OutStorageInfos.FirstOrDefault(o => o.Id == outStorage.Id) == null)
                        {
                            //删除不存在的发货记录
                            if (outStorage.Statue == 0 || outStorage.Statue == 5)
                            {
                                deleteOutSta.Add(_stockService.GetOutStorageById(outStorage.Id)); 
                            }
                        }

                    }
                    // Deletion runs once for all the collected orders, a list that may be empty.
                    _stockService.DeleteOutStorage(deleteOutSta);
                    foreach (OutStorageInfo so in model.OutStorageInfos)
                    {
                        // An order with an Id is an existing one and is edited through the stock
                        // service. An order without one is new: it gets a number and is linked to
                        // this task.
                        if (so.Id > 0)
                        {
                            _stockService.ModyfyOutStorage(so);

                        }
                        else
                        {
                            so.No = CreateNo(so.Type);
                            int outId = _stockService.AddOutStorageInfo(so);
                            // The new order is loaded in this context so that the final save
                            // writes its task link.
                            var outStorage = db.DeviceOutStorages.FirstOrDefault(o => o.Id == outId);
                            outStorage.DeliverManagerId = model.Id;
                        }
                    }


                    dm.No = model.No;
                    dm.PurchaseNo = model.PurchaseNo;
                    // Enum values are stored as their int values.
                    dm.DeliverType = (int)model.DeliverType;
                    dm.Name = model.Name;
                    dm.ApplicatUserId = model.ApplicatUserId;
                    dm.ContractInfoId = model.ContractInfoId;
                    dm.ProjectId = model.ProjectId;
                    dm.ApplicatDate = model.ApplicatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApplicatDate;
                    dm.ApprovalDate = model.ApprovalDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApprovalDate;
                    dm.CustomerId = model.CustomerId;
                    dm.DeliverPersonId = model.DeliverPersonId;
                    dm.DeliverAddress = model.DeliverAddress;
                    dm.DeliverFactoryId = model.DeliverFactoryId;
                    dm.DeliverPhone = model.DeliverPhone;
                    dm.ReceivingAddress = model.ReceivingAddress;
                    dm.ReceivingPersonName = model.ReceivingPersonName;
                    dm.ReceivingPhone = model.ReceivingPhone;
                    dm.Remark = model.Remark;
                    dm.Statue = (int)model.Statue;
                    dm.ConclusionReback = model.ConclusionReback;
                    dm.TempOrderNo = model.TempOrderNo;


                    // Every record linked to this task is unlinked (set to 0) first, then the
                    // records in model are linked again. A record in both sets is the same tracked
                    // entity, so only its final value, this task, is saved.
                    foreach (var record in db.ProductionSystemRecodes.Where(r => r.DeliverManagerId == model.Id))
                    {
                        record.DeliverManagerId = 0;
                    }

                    foreach (ResProductionSystemRecode record in model.ProductionSystemRecodes)
                    {
                        // Each record in model must exist, because rod is written without a null
                        // check.
                        var rod = db.ProductionSystemRecodes.FirstOrDefault(p => p.Id == record.Id);
                        rod.DeliverManagerId = model.Id;
                    }

                    return db.SaveChanges() >= 0 ? true : false;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 删除发货管理
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeleteDeliverManagerInfo(List<DeliverManagerInfo> models)
        {
            // Deletes the tasks one by one. Each order of a task is checked and deleted through
            // the stock service, then the task's records are unlinked and the task is removed. The
            // unlinks and task removals are written in one save at the end.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    foreach (DeliverManagerInfo model in models)
                    {
                        var dm = db.DeliverManagers.FirstOrDefault(d => d.Id == model.Id);
                        // Read in full first: an open SQLite reader blocks the stock service's delete on its own connection.
                        var oldOutStroage = db.DeviceOutStorages.Where(o => o.DeliverManagerId == model.Id).ToList();
                        foreach (var outstorage in oldOutStroage)
                        {
                            var o = _stockService.GetOutStorageById(outstorage.Id);
                            // Orders in status 0, 5 or 8 may be deleted. Any other status of 1 or
                            // above, such as 2, stops the whole call with false before the save,
                            // so no task in this call is removed.
                            if (o.Statue >= 1 && o.Statue != 5 && o.Statue != 8) return false;
                            _stockService.DeleteOutStorage(new List<OutStorageInfo>() { o });
                        }
                        // The records themselves remain; they only lose their link (set to 0).
                        foreach (var record in db.ProductionSystemRecodes.Where(r => r.DeliverManagerId == model.Id))
                        {
                            record.DeliverManagerId = 0;
                        }

                        db.DeliverManagers.Remove(dm);
                    }
                    return db.SaveChanges() < 0 ? false : true;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 更改状态
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ChangeStatueDeliverManagerInfo(DeliverManagerInfo model)
        {
            // Sets the task's status from model and, depending on that status, carries the change
            // to the task's fields and out-storage orders. A status not listed below changes only
            // the task's status.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // model.Id must name a stored task, because dc is written without a null
                    // check.
                    var dc = db.DeliverManagers.FirstOrDefault(d => d.Id == model.Id);

                    dc.Statue = (int)model.Statue;
                    switch (model.Statue)
                    {
                        case DeliverStatus.Saving:

                            // Saving puts every order of the task back to the Saving value.
                            foreach (var o in db.DeviceOutStorages.Where(o => o.DeliverManagerId == model.Id))
                            {
                                o.Statue = (int)DeliverStatus.Saving;
                            }

                            break;
                        // Submitting for review stamps the applicant and the current time on the
                        // task and its orders, and sets each order to status 1.
                        case DeliverStatus.Aduit:
                            dc.ApplicatDate = DateTime.Now;
                            dc.ApplicatUserId = model.ApplicatUserId;
                            foreach (var o in db.DeviceOutStorages.Where(o => o.DeliverManagerId == model.Id))
                            {
                                o.ApplicatDate = DateTime.Now;
                                o.Statue = 1;
                                o.ApplicatUserId = model.ApplicatUserId;
                            }
                            break; ;
                        case DeliverStatus.UnPass:

                            dc.ApprovalPersonId = model.ApprovalPersonId;
                            // On rejection the task keeps the approval date sent by the caller,
                            // while its orders get the current time and status 5 (returned).
                            dc.ApprovalDate = model.ApprovalDate;
                            dc.Reback = model.Reback;
                            foreach (var o in db.DeviceOutStorages.Where(o => o.DeliverManagerId == model.Id))
                            {
                                o.ApprovalDate = DateTime.Now;
                                o.Statue = 5;
                                o.ApprovalPersonId = model.ApprovalPersonId;
                            }
                            break;
                        // Approval sets orders to status 2, except orders already at status 4,
                        // which keep their status and approval fields.
                        case DeliverStatus.Pass:
                            dc.ApprovalPersonId = model.ApprovalPersonId;
                            dc.ApprovalDate = DateTime.Now;
                            dc.Reback = model.Reback;
                            foreach (var o in db.DeviceOutStorages.Where(o => o.DeliverManagerId == model.Id))
                            {
                                if (o.Statue != 4)
                                {
                                    o.ApprovalDate = DateTime.Now;
                                    o.ApprovalPersonId = model.ApprovalPersonId;
                                    o.Statue = 2;
                                }
                            }
                            break;
                        // These two statuses only record the conclusion fields; orders are left as
                        // they are.
                        case DeliverStatus.Convelesce:
                        case DeliverStatus.Exception:
                            dc.ConclusionMark = model.ConclusionMark;
                            dc.ConclusionReback = model.ConclusionReback;
                            break;
                        case DeliverStatus.ChangeContract:
                            //发货状态改为替换合同,发货记录增加替换合同记录,及时生成新的出库单
                            var outStroages = db.DeviceOutStorages.Where(o => o.DeliverManagerId == model.Id);
                            // The contract is switched to model.ChangeContractId as sent by the
                            // caller, not to the ChangeContractId stored on the task.
                            dc.ContractInfoId = model.ChangeContractId;

                            var conInfo = db.ContractInfoes.FirstOrDefault(c => c.Id == model.ChangeContractId);
                            foreach (var outStroageDetail in outStroages)
                            {
                                // An unknown contract id sets each order's contract number to an
                                // empty string.
                                outStroageDetail.ContractNo = conInfo == null ? "" : conInfo.No;
                            }
                            // The task ends at status 8 instead of the ChangeContract value set at
                            // the top.
                            dc.Statue = 8;
                            break;
                    }


                    return db.SaveChanges() < 0 ? false : true;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 标记状态
        /// </summary>
        /// <param name="model">发货管理信息</param>
        /// <returns></returns>
        public bool ProgressStatue(DeliverManagerInfo model)
        {
            // Stores only the IsBreak flag, as 1 for true and 0 for false. An unknown id returns
            // false.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var dc = db.DeliverManagers.FirstOrDefault(d => d.Id == model.Id);
                    if (dc == null) return false;
                    dc.IsBreak = model.IsBreak ? 1 : 0;
                    return db.SaveChanges() < 0 ? false : true;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 编辑条件分页查询发货管理Id desc
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="loginStaffId"></param>
        /// <param name="keyword"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<DeliverManagerInfo> GetDeliverManagerInfosByPage(int pageIndex,
                int pageSize, int loginStaffId, string keyword,
                DateTime start, DateTime end, out int totle)
        {
            // Builds one page of tasks in which the priority tasks (Saving, Aduit, status 6 and
            // ChangeContract) come first, ordered by No descending, and the rest fill the page
            // after them. Paging treats both groups as one list: all priority rows, then the
            // others.
            try
            {
                List<DeliverManagerInfo> list = new List<DeliverManagerInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    totle = 0;
                    // A non-zero staff id with no user account returns null with totle 0; staff id
                    // 0 passes this check.
                    if (db.UserInfoes.FirstOrDefault(u => u.StaffId == loginStaffId) == null && loginStaffId != 0)
                    {
                        return null;
                    }
                    var query = db.DeliverManagers.Where(d => d.Id > 0);
                    // Tasks in Saving or Pass status are shown only to their applicant; tasks in
                    // any other status pass this filter for every caller.
                    query = query.Where(d => !((d.Statue == (int)DeliverStatus.Saving || d.Statue == (int)DeliverStatus.Pass) && d.ApplicatUserId != loginStaffId));
                    if (!string.IsNullOrEmpty(keyword)) query = query.Where(d => d.Name.Contains(keyword) || d.No.Contains(keyword));
                    // The date window applies only when both bounds are set, and it excludes both
                    // bounds.
                    if (start != DateTime.MinValue && end != DateTime.MinValue) query = query.Where(d => d.ApplicatDate > start && d.ApplicatDate < end);
                    // totle counts both groups, because the priority filter and its complement
                    // split query between them.
                    totle = query.Count();
                    var priorityQuery = query.Where(s => s.Statue == (int)DeliverStatus.Saving || s.Statue == (int)DeliverStatus.Aduit || s.Statue == 6
                        || s.Statue == (int)DeliverStatus.ChangeContract);
                    // pageIndex counts from 1. A page that lies wholly past the priority rows gets
                    // none of them here.
                    var all = priorityQuery.OrderByDescending(s => s.No).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    var staffInfos = db.StaffInfoes.ToList();
                    var projects = db.ProjectManagements.ToList();
                    var customerInfos = db.CustomerInfoes.ToList();
                    var contractInfos = db.ContractInfoes.ToList();
                    var factorys = db.FactoryInfoes.ToList();

                    var deliverInfos = db.DeliverInfoes.ToList();
                    var checkInfos = db.CheckInfoes.ToList();
                    foreach (var model in all)
                    {
                        list.Add(ConverToDeliverManagerInfo(model, staffInfos, projects, customerInfos, contractInfos, factorys, deliverInfos, checkInfos));
                    }

                    // needsure is the number of slots the priority rows left free on this page.
                    int needsure = pageSize - list.Count();
                    // rowCount is the number of priority rows on their last, partial page.
                    // pageSize must be above zero because it is a divisor here. Example: 13
                    // priority rows with pageSize 10 give page 2 three priority rows, needsure 7
                    // and rowCount 3.
                    int  rowCount = priorityQuery.Count() % pageSize;
                    // The offset into the non-priority rows is the rows before this page less the
                    // priority rows on full pages. In the example, page 2 skips none of them.
                    int skip = Math.Max(0, pageSize * (pageIndex - 1) - (priorityQuery.Count() - rowCount));
                    // When no priority row is on this page, the rowCount non-priority rows already
                    // used on the partial page are skipped too. Continuing the example, page 3
                    // computes 20 - 10 = 10 and subtracts 3, so it skips 7 non-priority rows and
                    // takes 10.
                    if (list.Count <= 0)
                    {
                        skip = skip - rowCount;
                    }
                        // Non-priority rows are the exact complement of the priority filter,
                        // ordered the same way by No, descending. They fill the needsure slots
                        // left after the priority rows.
                        foreach (var model in query.Where(s => s.Statue != (int)DeliverStatus.Saving && s.Statue != (int)DeliverStatus.Aduit && s.Statue != 6 && s.Statue != (int)DeliverStatus.ChangeContract).OrderByDescending(s => s.No).Skip(skip).Take(needsure).ToList())
                        {
                            list.Add(ConverToDeliverManagerInfo(model, staffInfos, projects, customerInfos, contractInfos, factorys, deliverInfos, checkInfos));
                        }
                   
                }
                return list;
            }
            catch
            {
                throw;

            }
        }
        /// <summary>
        /// 分页查询发货管理Id desc
        /// </summary>
        /// <param name="model"></param>
        /// <param name="loginStaffId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<DeliverManagerInfo> GetDeliverManagerInfosByPage(DeliverManagerInfo model,
            int loginStaffId, int pageIndex, int pageSize, out int totle)
        {
            // Filters tasks by the caller's rights and by the non-zero ids in model, and sorts
            // them by status ascending, then by newest application first.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<DeliverManagerInfo> result = new List<DeliverManagerInfo>();
                    totle = 0;
                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffId == loginStaffId);
                    // A staff id with no user account returns null with totle 0.
                    if (user == null) return null;
                    var query = db.DeliverManagers.Where(d => d.Id > 0);
                    // Users with Right above 1 see only the tasks they applied for; Right 1 or
                    // below sees all tasks.
                    if (user.Right > 1)
                    {
                        query = query.Where(c => c.ApplicatUserId == loginStaffId);
                    }

                    // Each filter below applies only when its id in model is above zero, and the
                    // filters combine with AND.
                    if (model.ApplicatUserId > 0)
                    {
                        query = query.Where(c => c.ApplicatUserId == model.ApplicatUserId);
                    }
                    if (model.ApprovalPersonId > 0)
                    {
                        query = query.Where(c => c.ApprovalPersonId == model.ApprovalPersonId);
                    }
                    if (model.CustomerId > 0)
                    {
                        query = query.Where(c => c.CustomerId == model.CustomerId);
                    }
                    if (model.ContractInfoId > 0)
                    {
                        query = query.Where(c => c.ContractInfoId == model.ContractInfoId);
                    }
                    if (model.ProjectId > 0)
                    {
                        query = query.Where(c => c.ProjectId == model.ProjectId);
                    }
                    if (model.DeliverFactoryId > 0)
                    {
                        query = query.Where(c => c.DeliverFactoryId == model.DeliverFactoryId);
                    }
                    totle = query.Count();

                    // pageIndex counts from 1. The page query stays deferred and runs in the loop
                    // below, after the lookup tables are loaded.
                    var list = query.OrderBy(d => d.Statue).ThenByDescending(a => a.ApplicatDate).Skip((pageIndex - 1) * pageSize).Take(pageSize);


                    var staffInfos = db.StaffInfoes.ToList();
                    var projects = db.ProjectManagements.ToList();
                    var customerInfos = db.CustomerInfoes.ToList();
                    var contractInfos = db.ContractInfoes.ToList();
                    var factorys = db.FactoryInfoes.ToList();

                    var deliverInfos = db.DeliverInfoes.ToList();
                    var checkInfos = db.CheckInfoes.ToList();
                    foreach (var it in list)
                    {
                        result.Add(ConverToDeliverManagerInfo(it, staffInfos, projects, customerInfos, contractInfos, factorys, deliverInfos, checkInfos));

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
        /// 通过发货管理id获取发货管理
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DeliverManagerInfo GetDeliverManagerInfoById(int id)
        {
            // Builds the full view of one task: its own fields, its production system records with
            // their check and delivery dates, its out-storage orders, its delivery records and its
            // check records.
            try
            {
                DeliverManagerInfo result = new DeliverManagerInfo();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var query = db.DeliverManagers.FirstOrDefault(d => d.Id == id);
                    // An unknown id returns a new, empty DeliverManagerInfo rather than null.
                    if (query == null) return result;

                    var staffInfos = db.StaffInfoes.ToList();
                    var projects = db.ProjectManagements.ToList();
                    var customerInfos = db.CustomerInfoes.ToList();
                    var contractInfos = db.ContractInfoes.ToList();
                    var factorys = db.FactoryInfoes.ToList();

                    var deliverInfos = db.DeliverInfoes.ToList();
                    var checkInfos = db.CheckInfoes.ToList();
                    result = ConverToDeliverManagerInfo(query, staffInfos, projects, customerInfos, contractInfos, factorys, deliverInfos, checkInfos);

                    // Records come from ProductionSystemRecordViews and are read in full before
                    // the loop, which runs further queries for each record.
                    foreach (ProductionSystemRecordView recod in db.ProductionSystemRecordViews.Where(r => r.DeliverManagerId == id).ToList())
                    {
                        SystemInfo system = null;
                        system = db.SystemInfoes.FirstOrDefault(s => s.Id == recod.SystemId);
                        CheckInfo ins = null;
                        CheckInfo outs = null;
                        // A record with no production system (id 0 or less) gets no check or
                        // delivery fallback, so those dates stay MinValue when the view has none.
                        if (recod.ProductionSystemId > 0)
                        {
                            // CheckType 1 supplies the fallback for the inner check date and
                            // CheckType 3 the fallback for the check date.
                            ins =
                                db.CheckInfoes.FirstOrDefault(
                                    c => c.ProductionSystemId == recod.ProductionSystemId && c.CheckType == 1);
                            outs =
                                db.CheckInfoes.FirstOrDefault(
                                    c => c.ProductionSystemId == recod.ProductionSystemId && c.CheckType == 3);
                        }
                        DeliverInfo poffsetdedu = null;
                        if (recod.ProductionSystemId > 0)
                        {
                            poffsetdedu =
                                db.DeliverInfoes.FirstOrDefault(d => d.ProductionSystemId == recod.ProductionSystemId);
                        }
                        if (recod != null)
                        {
                            StaffInfo sti = null;
                            if (recod.ChargerId > 0)
                            {
                                // Charger names come from the staff list held by Session.Instance,
                                // not from the database.
                                sti = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == recod.ChargerId);
                            }
                            // Each date comes from the view unless it is null or the year-1900
                            // placeholder. In that case it falls back to the first matching check
                            // or delivery record, and to MinValue when there is none. ProjectId
                            // falls back to OutProjectId when it is 0.
                            result.ProductionSystemRecodes.Add(new ResProductionSystemRecode()
                            {
                                ChargerId = new List<int>() { recod.ChargerId },
                                No = recod.No,
                                Id = recod.Id,
                                IsScrap = recod.IsScrap,
                                ProductionSystemId = recod.ProductionSystemId,
                                ProductionsystemName = recod.SystemName,
                                ProjectId = recod.ProjectId == 0 ? recod.OutProjectId : recod.ProjectId,
                                ProjectName = recod.ProjectName == null ? "" : recod.ProjectName,
                                ProjectNo = recod.ProjectNo == null ? "" : recod.ProjectNo,
                                SystemModel = system == null ? "" : system.Model,
                                SystemName = system == null ? "" : system.Name,
                                ProductionSystemNo = system == null ? "" : system.No,
                                InerCheckDate = (recod.InerCheckDate != null && recod.InerCheckDate != new DateTime(1900, 1, 1)) ? recod.InerCheckDate.Value : (ins != null ? ins.CheckDate.Value : DateTime.MinValue),
                                CheckDate = (recod.CheckDate != null && recod.CheckDate != new DateTime(1900, 1, 1)) ? recod.CheckDate.Value : (outs != null ? outs.CheckDate.Value : DateTime.MinValue),
                                DeliverDate = (recod.DeliverDate != null && recod.DeliverDate != new DateTime(1900, 1, 1)) ? recod.DeliverDate.Value : (poffsetdedu != null ? poffsetdedu.DeliverDate.Value : DateTime.MinValue),
                                ChargerName = new List<string>() { sti == null ? "" : sti.Name },
                                Status = recod.Status == null ? StatueType.False : (StatueType)recod.Status,
                                SelftState = recod.State,
                                Remark = recod.Remark,
                                ProductionId = recod.productionId,
                                ProductionName = recod.productionName,
                                ProductionNo = recod.productionNo,
                            });

                        }
                    }

                   

                    // Orders are read through the stock service by task id.
                    result.OutStorageInfos = _stockService.GetOutStorageInfosbyDeliverManagerId(result.Id).ToList();
                    // Delivery records and check records are matched to the task by
                    // DeliverManagerId, and the checks are converted by CheckService.
                    var deli = db.DeliverInfoes.Where(d => d.DeliverManagerId == query.Id);

                    var fileinfos = db.DeliverFileInfoes.ToList();
                    var specificDeliverInfos = db.StaffInfoes.ToList();
                    
                    foreach (var d in deli)
                    {
                        result.DeliverInfos.Add(ConverToResDeliverInfo(d, fileinfos, specificDeliverInfos));
                    }


                    var cis = db.CheckInfoes.Where(c => c.DeliverManagerId == query.Id);
                    var checkservice = new CheckService();
                    foreach (var d in cis)
                    {
                        result.CheckInfos.Add(checkservice.ConverToResCheckInfo(d));
                    }

                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取当天发货管理编号
        /// </summary>
        /// <returns></returns>
        public string GetDeliverManagerInfoOfTadys()
        {
            // Chooses tasks whose CreatDate lies between the bounds the ToStartDateTime and
            // ToEndDateTime extensions give for the current time, both bounds inclusive.
            try
            {

                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    DateTime startTime = DateTime.Now.ToStartDateTime();
                    DateTime endTime = DateTime.Now.ToEndDateTime();
                    var ms = db.DeliverManagers.Where(u => u.CreatDate >= startTime && u.CreatDate <= endTime).ToList();
                    foreach (var m in ms)
                    {
                        // Replace removes every occurrence of DB in the number, not only a leading
                        // one.
                        if (m.No.Contains("DB"))
                        {
                            m.No = m.No.Replace("DB", "");
                        }
                    }
                    // The prefix is taken off the loaded numbers only; nothing is saved. The largest
                    // number is compared as a string. The result is null when no task was created today.
                    return ms.Max(i => i.No);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 替换合同
        /// </summary>
        /// <param name="model">发货管理</param>
        /// <returns></returns>
        public bool ChangeContractNo(DeliverManagerInfo model)
        {
            // Records the replacement contract and puts the task in ChangeContract status. The
            // task's contract and its orders are switched only when ChangeStatueDeliverManagerInfo
            // later runs with that status. model.Id must name a stored task.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {


                    var dm = db.DeliverManagers.FirstOrDefault(d => d.Id == model.Id);

                    dm.ChangeContractId = model.ChangeContractId;
                    dm.Statue = (int)DeliverStatus.ChangeContract;

                    return db.SaveChanges() < 0 ? false : true;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 发货统计
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyword"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<DeliverStaticInfo> GetDeliverStaticInfos(int pageIndex,
            int pageSize, string keyword, DateTime start, DateTime end, out int totle)
        {
            try
            {
                List<DeliverStaticInfo> all = new List<DeliverStaticInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var query = db.DeliverStaticViews.Where(d => d.Id > 0);
                    // The date filter applies only when both bounds are given. Both bounds are
                    // exclusive. Every page is sorted by system name and model.
                    if (start != DateTime.MinValue && end != DateTime.MinValue)
                    {
                        query = query.Where(d => d.DeliverDate > start && d.DeliverDate < end);
                    }
                    // totle counts the rows left after the date filter. pageIndex counts from 1.
                    totle = query.Count();

                    foreach (var i in query.OrderBy(d => d.SystemName).ThenBy(d => d.SystemModel).Skip(pageSize * (pageIndex - 1)).Take(pageSize))
                    {
                        // A null delivery date becomes MinValue.
                        all.Add(new DeliverStaticInfo()
                        {
                            ContractNo = i.ContractNo,
                            DeliverAdress = i.DeliverAddress,
                            DeliverDate = (i.DeliverDate != null ? i.DeliverDate.Value : DateTime.MinValue),
                            DeliverPerson = i.DeliverPerson,
                            Id = i.Id,
                            OrderNo = i.OrderNo,
                            ReceivingAdress = i.ReceivingAddress,
                            ReceivingPerson = i.ReceivingPersonName,
                            RecordNo = i.RecordNo,
                            Remark = i.Remark,
                            SystemModel = i.SystemModel,
                            SystemName = i.SystemName,

                        });
                    }
                }
                return all;
            }
            catch
            {
                throw;
            }
        }
        #region 私有方法

        /// <summary>
        /// 更新图片
        /// </summary>
        /// <param name="model"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        private bool ModifyDeliverFiles(ResDeliverInfo model, SYLEROCarManagerEntities db)
        {
            // Makes the stored files of a delivery record match model.DeliverFileInfoes: unknown
            // files are added, known ones are updated and moved to this record, and stored files
            // missing from the list are removed. model.Id must already hold the record's id.
            try
            {
                List<DeliverFileInfo> newFiles = new List<DeliverFileInfo>();
                foreach (var item in model.DeliverFileInfoes)
                {
                    // The lookup is by file Id across all records, so a file sent with another
                    // record's id is moved to this record.
                    var df = db.DeliverFileInfoes.FirstOrDefault(f => f.Id == item.Id);
                    if (df == null)
                    {
                        item.DeliverId = model.Id;
                        db.DeliverFileInfoes.Add(item);
                        // Saving each new file at once gives it its database id, so the removal
                        // pass below finds it in newFiles by Id and keeps it.
                        db.SaveChanges();
                    }
                    else
                    {
                        df.Name = item.Name;
                        df.DeliverId = model.Id;
                        df.FilePath = item.FilePath;
                        df.FileIcon = item.FileIcon;
                        df.FileSize = item.FileSize;
                    }
                    // Both new and existing files go into newFiles, which holds the ids to keep.
                    newFiles.Add(item);
                }

                // Stored files of this record whose id was not sent are removed.
                foreach (var item in db.DeliverFileInfoes.Where(f => f.DeliverId == model.Id))
                {
                    if (newFiles.FirstOrDefault(c => c.Id == item.Id) == null)
                    {
                        db.DeliverFileInfoes.Remove(item);
                    }
                }

                // Writes the updates and removals; the result is true unless the save throws.
                return db.SaveChanges() >= 0;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 发货记录对象转换
        /// </summary>
        /// <param name="model"></param>
        /// <param name="allDeliverFiles"></param>
        /// <param name="staffInfos"></param>
        /// <returns></returns>
        private ResDeliverInfo ConverToResDeliverInfo(DeliverInfo model,
                List<DeliverFileInfo> allDeliverFiles, List<StaffInfo> staffInfos)
        {
            // The record's files are picked from the preloaded list by DeliverId.
            List<DeliverFileInfo> files = allDeliverFiles.Where(c => c.DeliverId == model.Id).ToList();

            // StaffIds is a comma-separated list of ids and must not be null. Parts that do not
            // parse become 0, and ids that match no staff are skipped.
            var strs = model.StaffIds.Split(',');
            string staffNames = "";

            foreach (var s in strs)
            {
                int id = 0;
                int.TryParse(s, out id);

                var staff = staffInfos.FirstOrDefault(s2 => s2.Id == id);
                // Example: StaffIds "3,7" with staff 3 and 7 named A and B builds "A,B,", which is
                // trimmed below to "A,B".
                if (staff != null) staffNames = staffNames + staff.Name + ",";
            }
            return new ResDeliverInfo()
            {
                DeliverDate = model.DeliverDate,
                DeliverWay = model.DeliverWay,
                DeliveryAddress = model.DeliveryAddress,
                DeliveryName = model.DeliveryName,
                DeliveryPhone = model.DeliveryPhone,
                Id = model.Id,
                OrderNo = model.OrderNo,
                ProductionSystemId = model.ProductionSystemId,
                StaffIds = model.StaffIds,
                DeliverFileInfoes = files,
                DeliverManagerId = model.DeliverManagerId == null ? 0 : (int)model.DeliverManagerId,
                StaffNames = staffNames.TrimEnd(',')
            };
        }

        /// <summary>
        /// 发货记录对象转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private DeliverInfo ConverToDeliverInfo(ResDeliverInfo model)
        {
            // Copies the fields without changing dates; callers set the year-1900 placeholder
            // first. Files are not copied, because ModifyDeliverFiles stores them separately.
            return new DeliverInfo()
            {
                DeliverDate = model.DeliverDate,
                DeliverWay = model.DeliverWay,
                DeliveryAddress = model.DeliveryAddress,
                DeliveryName = model.DeliveryName,
                DeliveryPhone = model.DeliveryPhone,
                Id = model.Id,
                OrderNo = model.OrderNo,
                ProductionSystemId = model.ProductionSystemId,
                StaffIds = model.StaffIds,
                DeliverManagerId = model.DeliverManagerId
            };
        }

        /// <summary>
        /// 初始化发货管理对象
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private DeliverManagerInfo ConverToDeliverManagerInfo(DeliverManager model,
                List<StaffInfo> staffInfos, List<ProjectManagement> projects, List<CustomerInfo> customerInfos,
            List<ContractInfo> contractInfos, List<FactoryInfo> factorys, List<DeliverInfo> deliverInfos, List<CheckInfo> checkInfos)
        {
            // Resolves names from the preloaded lists; an id with no match gives an empty string
            // rather than an error.
            var applicatUser = staffInfos.FirstOrDefault(s => s.Id == model.ApplicatUserId);
            var confirmuser = staffInfos.FirstOrDefault(s => s.Id == model.ApprovalPersonId);
            var deliveruser = staffInfos.FirstOrDefault(s => s.Id == model.DeliverPersonId);
            var project = projects.FirstOrDefault(p => p.Id == model.ProjectId);
            var customer = customerInfos.FirstOrDefault(c => c.Id == model.CustomerId);
            var contract = contractInfos.FirstOrDefault(c => c.Id == model.ContractInfoId);
            var changecontract = contractInfos.FirstOrDefault(c => c.Id == model.ChangeContractId);
            var factory = factorys.FirstOrDefault(f => f.Id == model.DeliverFactoryId);
            // The task's delivery date is that of its earliest delivery record and its check date
            // that of its earliest check record. Both become short date strings, or empty strings
            // when there is no such record.
            var serDeliverInfo = deliverInfos.OrderBy(d => d.DeliverDate).FirstOrDefault(d => d.DeliverManagerId == model.Id);
            var serCheckInfo = checkInfos.OrderBy(d => d.CheckDate).FirstOrDefault(c => c.DeliverManagerId == model.Id);
            // Nullable ids become 0, a null status becomes -1 cast to DeliverStatus, and a null or
            // year-1900 date becomes MinValue, which undoes what ConverToDeliverManager writes.
            return new DeliverManagerInfo()
            {
                Id = model.Id,
                No = model.No,
                PurchaseNo = model.PurchaseNo,
                Name = model.Name,
                ApplicatUserId = model.ApplicatUserId == null ? 0 : (int)model.ApplicatUserId,
                ApplicatDate = (model.ApplicatDate != null && model.ApplicatDate != new DateTime(1900, 1, 1)) ? model.ApplicatDate.Value : DateTime.MinValue,
                ApplicatUserName = applicatUser == null ? "" : applicatUser.Name,
                ApprovalDate = (model.ApprovalDate != null && model.ApprovalDate != new DateTime(1900, 1, 1)) ? model.ApprovalDate.Value : DateTime.MinValue,
                ApprovalPerson = confirmuser == null ? "" : confirmuser.Name,
                ApprovalPersonId = model.ApprovalPersonId == null ? 0 : (int)model.ApprovalPersonId,
                DeliverAddress = model.DeliverAddress,
                ContractInfoId = model.ContractInfoId == null ? 0 : (int)model.ContractInfoId,
                CustomerId = model.CustomerId == null ? 0 : (int)model.CustomerId,
                ContractInfoNo = contract == null ? "" : contract.No,
                CustomerName = customer == null ? "" : customer.Name,
                DeliverFactory = factory == null ? "" : factory.FactoryName,
                DeliverFactoryId = model.DeliverFactoryId == null ? 0 : (int)model.DeliverFactoryId,
                DeliverPersonId = model.DeliverPersonId == null ? 0 : (int)model.DeliverPersonId,
                DeliverPersonName = deliveruser == null ? "" : deliveruser.Name,
                DeliverPhone = model.DeliverPhone,
                ProjectId = model.ProjectId == null ? 0 : (int)model.ProjectId,
                ProjectName = project == null ? "" : project.ProjectName,
                ProjectNo = project == null ? "" : project.ProjectNo,
                ReceivingPersonName = model.ReceivingPersonName,
                ReceivingPhone = model.ReceivingPhone,
                ReceivingAddress = model.ReceivingAddress,
                Remark = model.Remark,
                Statue = (DeliverStatus)(model.Statue ?? -1),
                ConclusionReback = model.ConclusionReback,
                ConclusionMark = model.ConclusionMark,
                Reback = model.Reback,
                DeliverDate = serDeliverInfo == null ? "" : serDeliverInfo.DeliverDate.Value.ToShortDateString(),
                CheckDate = serCheckInfo == null ? "" : serCheckInfo.CheckDate.Value.ToShortDateString(),
                DeliverType = model.DeliverType == null ? 0 : (int)model.DeliverType,
                IsBreak = model.IsBreak == null ? false : model.IsBreak == 1,
                TempOrderNo = model.TempOrderNo,
                ChangeContractId = model.ChangeContractId == null ? 0 : (int)model.ChangeContractId,
                ChangeContractNo = changecontract == null ? "" : changecontract.No,
            };
        }

        /// <summary>
        /// 转换发货管理对象
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private DeliverManager ConverToDeliverManager(DeliverManagerInfo model)
        {
            // The reverse mapping: enums are stored as ints and MinValue dates as the year-1900
            // placeholder. ConclusionMark, ConclusionReback, Reback and IsBreak are not set here.
            return new DeliverManager()
            {
                Id = model.Id,
                No = model.No,
                PurchaseNo = model.PurchaseNo,
                Name = model.Name,
                ContractInfoId = model.ContractInfoId,
                ProjectId = model.ProjectId,
                ApplicatUserId = model.ApplicatUserId,
                ApplicatDate = model.ApplicatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApplicatDate,
                ApprovalPersonId = model.ApprovalPersonId,
                ApprovalDate = model.ApprovalDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApprovalDate,
                CustomerId = model.CustomerId,
                DeliverPersonId = model.DeliverPersonId,
                DeliverAddress = model.DeliverAddress,
                DeliverPhone = model.DeliverPhone,
                DeliverFactoryId = model.DeliverFactoryId,
                ReceivingAddress = model.ReceivingAddress,
                ReceivingPersonName = model.ReceivingPersonName,
                ReceivingPhone = model.ReceivingPhone,
                Remark = model.Remark,
                Statue = (int)model.Statue,
                CreatDate = model.CreatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CreatDate,
                DeliverType = (int)model.DeliverType,
                TempOrderNo = model.TempOrderNo,
                ChangeContractId = model.ChangeContractId
            };
        }

        #endregion
    }
}
