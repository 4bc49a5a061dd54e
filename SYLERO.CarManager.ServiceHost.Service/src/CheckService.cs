/*
 * Stores, edits, deletes and reads acceptance check records through an Entity Framework context,
 * moving data between the ResCheckInfo transfer object and the CheckInfo entity. Each public
 * method opens its own SYLEROCarManagerEntities context and disposes it before returning.
 * AddCheckInfo and ModifyCheckInfo save the check row first and then pass that same context to
 * ModifyCheckeFiles, which brings the stored file rows in line with the list sent in. Records are
 * tied to checks through SystemRecodeDeliverOrCheckInfo link rows. SureChecked moves a production
 * system, its records and possibly its parent production to later statuses.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class CheckService : ICheckService
    {
        #region 增加验收信息
        /// <summary>
        /// Returns the new check Id, or -1 when the insert writes no rows or the file sync returns
        /// false. Exceptions reach the caller unchanged. The check row is committed before the file
        /// sync runs, so a later failure leaves it stored.
        /// </summary>
        public int AddCheckInfo(ResCheckInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // A CheckDate left at its default of DateTime.MinValue, as when the caller
                    // never set it, is replaced with a fixed early date before the entity is
                    // built.
                    if (model.CheckDate == DateTime.MinValue)
                    {
                        model.CheckDate = new DateTime(1900, 01, 01);
                    }
                    var info = db.CheckInfoes.Add(ConverToCheckInfo(model));
                    int result = db.SaveChanges();
                    if (result <= 0) return -1;
                    // The new Id is read from the added entity, which the save fills in.
                    model.Id = info.Id;
                    // Files are synced only after the Id is known, because each new file row takes
                    // its CheckInfoId from model.Id.
                    if (!ModifyCheckeFiles(model, db))
                        return -1;
                    if (result > 0) return model.Id;
                    return -1;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region 创建或者编辑选中的记录和验收单这间的关系
        /// <summary>
        /// Points each record's link row at checkId and sets the record's State to 3 with the check
        /// date sent in. Everything is saved in one SaveChanges at the end, so a throw midway
        /// writes nothing. Returns true whenever that save does not throw, even when it writes zero
        /// rows; an empty list saves nothing and returns true.
        /// </summary>
        public bool AddRecordAndCheckInfo(List<ResProductionSystemRecode> records, int checkId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    foreach (var record in records)
                    {
                        // The lookup uses the record Id only, so a link to another check is moved
                        // to checkId instead of a second link being added. This query reads the
                        // database, so a record Id repeated in the list adds two link rows,
                        // because the earlier addition is not saved yet.
                        var recordCheck = db.SystemRecodeDeliverOrCheckInfoes.FirstOrDefault(s => s.ProductionSystemRecordId == record.Id);

                        if (recordCheck == null)
                        {
                            db.SystemRecodeDeliverOrCheckInfoes.Add(new SystemRecodeDeliverOrCheckInfo()
                            {
                                CheckId = checkId,
                                ProductionSystemRecordId = record.Id
                            });
                        }
                        else
                        {
                            recordCheck.CheckId = checkId;
                            recordCheck.ProductionSystemRecordId = record.Id;
                        }
                        // When no record has this Id, the link is still written but no record
                        // state changes.
                        var pRecord = db.ProductionSystemRecodes.FirstOrDefault(r => r.Id == record.Id);
                        if (pRecord != null)
                        {
                            pRecord.State = 3;
                            pRecord.CheckDate = record.CheckDate;
                        }
                    }

                    int result = db.SaveChanges();
                    return result >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region 更加记录单ID查询验收记录
        /// <summary>
        /// Builds two groups in order. First come the checks linked to record reordId through link
        /// rows, each carrying the record's ProductionSystemId, or 0 when the record or its system
        /// Id is missing. Then come all checks whose own ProductionSystemId equals that of the
        /// record. A check reachable both ways appears in both groups.
        /// </summary>
        public IEnumerable<ResCheckInfo> GetResCheckInfos(int reordId)
        {
            try
            {
                using (SYLEROCarManagerEntities dm = new SYLEROCarManagerEntities())
                {
                    List<ResCheckInfo> result = new List<ResCheckInfo>();
                    foreach (var recordcheck in dm.SystemRecodeDeliverOrCheckInfoes.Where(s => s.ProductionSystemRecordId == reordId))
                    {
                        var res = dm.CheckInfoes.FirstOrDefault(c => c.Id == recordcheck.CheckId);
                        if (res != null)
                        {
                            var systemrecord = dm.ProductionSystemRecodes.FirstOrDefault(r => r.Id == recordcheck.ProductionSystemRecordId);
                            var convert = ConverToResCheckInfo(res);
                            // This value replaces the ProductionSystemId that the conversion
                            // copied from the check itself.
                            convert.ProductionSystemId = systemrecord == null || systemrecord.ProductionSystemId == null ? 0 : systemrecord.ProductionSystemId.Value;
                            result.Add(convert);
                        }
                    }



                    // The second group is found through the record's ProductionSystemId, not
                    // through link rows.
                    var systemRecord = dm.ProductionSystemRecodes.FirstOrDefault(r => r.Id == reordId);
                    foreach (var productionSystem in dm.ProductionSystems.Where(s => s.Id == systemRecord.ProductionSystemId))
                    {
                        foreach (var item in dm.CheckInfoes.Where(d => d.ProductionSystemId == productionSystem.Id))
                        {
                            // Checks in this group keep the ProductionSystemId stored on the
                            // check.
                            result.Add(ConverToResCheckInfo(item));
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
        #endregion

        #region 更新验收信息
        /// <summary>
        /// Overwrites every editable field of the stored check with the model's values, nulls
        /// included, and saves before syncing files. Returns false when no check has model.Id or
        /// when the file sync returns false. In the second case the field changes are already
        /// saved.
        /// </summary>
        public bool ModifyCheckInfo(ResCheckInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var checkInfo = db.CheckInfoes.FirstOrDefault(c => c.Id == model.Id);
                    if (checkInfo == null) return false;
                    checkInfo.ChargerId = model.ChargerId;
                    checkInfo.CheckDate = model.CheckDate;
                    checkInfo.CheckType = model.CheckType;
                    checkInfo.Customer = model.Customer;
                    checkInfo.Extend = model.Extend;
                    checkInfo.ExtendEx = model.ExtendEx;
                    checkInfo.Path = model.Path;
                    checkInfo.ProductionSystemId = model.ProductionSystemId;
                    checkInfo.Remark = model.Remark;
                    checkInfo.ScanningCopy = model.ScanningCopy;
                    checkInfo.StaffId = model.StaffId;
                    checkInfo.RepairId = model.RepairId;
                    checkInfo.DeliverManagerId = model.DeliverManagerId;
                    int result = db.SaveChanges();
                    if (result < 0) return false;
                    if (!ModifyCheckeFiles(model, db))
                        return false;
                    return result >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region 编辑验收文件信息
        /// <summary>
        /// 编辑验收文件信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private bool ModifyCheckeFiles(ResCheckInfo model, SYLEROCarManagerEntities db)
        {
            // Makes the stored files of check model.Id match model.CheckFileInfos. An entry whose
            // Id matches a file row updates that row, other entries insert new rows, and any
            // stored file of this check missing from the list is removed. The list must not be
            // null, and an empty list removes all of the check's files. Example: stored files 4
            // and 5, list holding 5 and a new entry with Id 0: row 5 is updated, a new row is
            // inserted, and row 4 is removed.
            List<CheckFileInfo> allCheckeFiles = new List<CheckFileInfo>();
            #region  先添加或者重新编辑前台传过来验收相关文件
            model.CheckFileInfos.ForEach(c =>
            {
                // Matching uses the file Id across all checks, so an entry carrying the Id of
                // another check's file moves that row to this check.
                var checkeFileInfo = db.CheckFileInfoes.FirstOrDefault(f => f.Id == c.Id);
                if (checkeFileInfo == null)
                {
                    var added = db.CheckFileInfoes.Add(new CheckFileInfo()
                    {
                        CheckInfoId = model.Id,
                        FilePath = c.FilePath,
                        Name = c.Name,
                        FileIcon = c.FileIcon,
                        FileSize = c.FileSize
                    });
                    // Each new file is saved at once so its Id can be read back from the added
                    // row and written into c. Without that Id, the removal pass below would
                    // delete the file just added.
                    db.SaveChanges();
                    c.Id = added.Id;
                }
                else
                {
                    checkeFileInfo.Name = c.Name;
                    checkeFileInfo.CheckInfoId = model.Id;
                    checkeFileInfo.FilePath = c.FilePath;
                    checkeFileInfo.FileIcon = c.FileIcon;
                    checkeFileInfo.FileSize = c.FileSize;
                }
                // Entries collected here, now holding real Ids, are the ones the removal pass
                // keeps.
                allCheckeFiles.Add(c);
            });
            #endregion
            #region 再更加添加和编辑的结果删除验收关联的文件信息
            // Scans this check's stored file rows and marks for removal each one whose Id is not
            // among the kept entries.
            foreach (var item in db.CheckFileInfoes.Where(f => f.CheckInfoId == model.Id))
            {
                var res = allCheckeFiles.FirstOrDefault(c => c.Id == item.Id);
                if (res == null)
                {
                    db.CheckFileInfoes.Remove(item);
                }
            }
            #endregion
            // Writes the updates and removals; the inserts were already saved one by one. Returns
            // true whenever SaveChanges does not throw.
            int reasul = db.SaveChanges();
            return reasul >= 0;
        }
        #endregion

        #region 删除验收信息
        /// <summary>
        /// An Id with no stored check is skipped.
        /// File rows are removed first and all removals are saved together.
        /// </summary>
        public bool DeleteCheckInfo(List<ResCheckInfo> models)
        {
            try
            {
                List<CheckInfo> checkInfos = new List<CheckInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    models.ForEach(c =>
                    {
                        var checkInfo = db.CheckInfoes.FirstOrDefault(dbc => dbc.Id == c.Id);
                        if (checkInfo != null)
                            checkInfos.Add(checkInfo);
                    });
                    checkInfos.ForEach(c =>
                    {
                        // Each check's file rows are queued for removal in the same context, so
                        // files and checks go out in the single SaveChanges below.
                        var checkFileInfos = db.CheckFileInfoes.Where(f => f.CheckInfoId == c.Id);
                        db.CheckFileInfoes.RemoveRange(checkFileInfos);
                    });
                    db.CheckInfoes.RemoveRange(checkInfos);
                    int result = db.SaveChanges();
                    // True only when at least one row was removed, so a list whose Ids all miss
                    // gives false.
                    return result > 0;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region 分页查询验收信息
        /// <summary>
        /// Page numbers start at 1, and rows are ordered newest Id first. Example: pageIndex 3 with
        /// pageSize 10 skips 20 rows and takes the next 10.
        /// </summary>
        public IEnumerable<ResCheckInfo> GetCheckeInfoByPage(int pageIndex, int pageSize, int systemId, out int totle)
        {
            try
            {
                List<ResCheckInfo> res = new List<ResCheckInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // totle counts every check of the system, not only the rows on this page.
                    totle = db.CheckInfoes.Count(c => c.ProductionSystemId == systemId);
                    var items = db.CheckInfoes.
                        Where(c => c.ProductionSystemId == systemId)
                        .OrderByDescending(c => c.Id)
                        .Skip(pageSize * (pageIndex - 1))
                        .Take(pageSize).ToList();
                    foreach (var item in items)
                    {
                        res.Add(ConverToResCheckInfo(item));
                    }
                }
                return res;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region 根据验收ID查询验收信息
        public ResCheckInfo GetCheckInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var info = db.CheckInfoes.FirstOrDefault(c => c.Id == id);
                    // null when no check has this id
                    return info == null ? null : ConverToResCheckInfo(info);
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region
        /// <summary>
        /// Returns the raw entity without staff names or files, and the context that loaded it is
        /// disposed before the caller sees it.
        /// </summary>
        public CheckInfo QueryById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.CheckInfoes.FirstOrDefault(c => c.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region
        /// <summary>
        /// Acts on a non-deleted production system according to its status. Productstatus.等待终验
        /// becomes 终验完成 and sets record dates. Productstatus.等待重验 becomes 重验完成 and updates records
        /// by delivery type. Each test reads the status as it stands at that point. In both cases
        /// the parent production advances once every non-deleted sibling system has reached the
        /// matching status. Any other status changes nothing and returns true.
        /// </summary>
        public bool SureChecked(int productionSystemId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var systeminfo = db.ProductionSystems.FirstOrDefault(s => s.Id == productionSystemId && s.IsDelete != 1);
                    if (systeminfo.ProductStatus == (int)Productstatus.等待终验)
                    {
                        systeminfo.ProductStatus = (int)Productstatus.终验完成;
                        // The status change is saved here because the sibling count below runs as
                        // a database query and would not see an unsaved change.
                        db.SaveChanges();
                        var state = db.ProductionSystems.Where(s => s.ProductionId == systeminfo.ProductionId && s.IsDelete != 1);
                        var systemRecords = db.ProductionSystemRecodes.Where(r => r.ProductionSystemId == systeminfo.Id);
                        var innerCheck = db.CheckInfoes.FirstOrDefault(c => c.ProductionSystemId == systeminfo.Id && c.CheckType == (int)CheckInfoType.内部验收);
                        foreach (var item in systemRecords)
                        {
                            // Each record takes the date of the first CheckInfoType.内部验收 check of
                            // this system, or the current time when there is none.
                            item.InerCheckDate = innerCheck == null ? DateTime.Now : innerCheck.CheckDate;
                        }
                        // Compares the systems of this production that have ProductStatus 5 with
                        // all non-deleted systems of the production. Both are database queries,
                        // which is why the save above comes first.
                        if (state.Where(s => s.ProductStatus == 5).Count() == state.Count())
                        {
                            var pction = db.ProductionInfoes.FirstOrDefault(p => p.Id == systeminfo.ProductionId && p.IsDelete != 1);
                            pction.Status = (int)Status.等待发运;
                            pction.CurentStatus = (int)Status.等待发运;
                            // For IsSoftware 1, Status.完成 replaces the value just set.
                            if (pction.IsSoftware == 1)
                            {
                                pction.Status = (int)Status.完成;
                                pction.CurentStatus = (int)Status.完成;
                            }
                        }
                    }
                    if (systeminfo.ProductStatus == (int)Productstatus.等待重验)
                    {
                        systeminfo.ProductStatus = (int)Productstatus.重验完成;
                        // Saved at once for the same reason: the sibling count at the end of this
                        // block queries the database.
                        db.SaveChanges();
                        var state = db.ProductionSystems.Where(s => s.ProductionId == systeminfo.ProductionId && s.IsDelete != 1);
                        var systemRecords = db.ProductionSystemRecodes.Where(r => r.ProductionSystemId == systeminfo.Id);

                        // Takes the first check of this system whose CheckType is at or above
                        // CheckInfoType.最终验收. Its date and delivery manager are used below.
                        var checke = db.CheckInfoes.FirstOrDefault(c => c.ProductionSystemId == systeminfo.Id && c.CheckType>=(int)CheckInfoType.最终验收);
                        foreach (var recod in systemRecords)
                        {
                            // Only records tied to a delivery manager change. DeliverType 0 sets
                            // State 3 and fills CheckDate when it is missing or earlier than a
                            // fixed cutoff date, using the chosen check's date or now. DeliverType
                            // 1 sets State 8 and DeliverType 2 sets State 9. Other types leave the
                            // record as it is.
                            if(recod.DeliverManagerId > 0)
                            {
                                var manager = db.DeliverManagers.FirstOrDefault(d => d.Id == recod.DeliverManagerId);
                                if (manager.DeliverType == 0)
                                {
                                    if(recod.CheckDate == null || recod.CheckDate < new DateTime(2017,1,1))
                                        recod.CheckDate = checke == null ? (DateTime?)DateTime.Now : checke.CheckDate;
                                    recod.State = 3;
                                }
                                if (manager.DeliverType == 1)
                                {
                                    recod.State = 8;
                                }
                                if (manager.DeliverType == 2)
                                {
                                    recod.State = 9;
                                }
                            }
                        }
                        // The chosen check's own delivery manager, when it has one, gets Statue 6.
                        if(checke != null && checke.DeliverManagerId > 0)
                        {
                            var manager = db.DeliverManagers.FirstOrDefault(m => m.Id == checke.DeliverManagerId);
                            manager.Statue = 6;
                        }

                        // The same comparison as the earlier block, here against ProductStatus 7;
                        // when all systems match, the production becomes Status.完成.
                        if (state.Where(s => s.ProductStatus == 7).Count() == state.Count())
                        {
                            var pction = db.ProductionInfoes.FirstOrDefault(p => p.Id == systeminfo.ProductionId && p.IsDelete != 1);
                            pction.Status = (int)Status.完成;
                            pction.CurentStatus= (int)Status.完成;
                        }
                    }

                    // Writes the remaining record, manager and production changes. Returns true
                    // unless SaveChanges throws.
                    int result = db.SaveChanges();
                    return result >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region 转换验收对象
        /// <summary>
        /// 转换验收对象
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ResCheckInfo ConverToResCheckInfo(CheckInfo model)
        {
            // Each call opens its own context and runs three queries. Converting a list therefore
            // costs one context per item, on top of the caller's own context.
            StaffInfo staff = null;
            StaffInfo charge = null;
            List<CheckFileInfo> files = new List<CheckFileInfo>();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                staff = db.StaffInfoes.FirstOrDefault(s => s.Id == model.StaffId);
                charge = db.StaffInfoes.FirstOrDefault(s => s.Id == model.ChargerId);
                files = db.CheckFileInfoes.Where(c => c.CheckInfoId == model.Id).ToList();
                files.ForEach(c =>
                {
                    // A missing file size becomes 0, so callers always get a number.
                    c.FileSize = (c.FileSize == null ? 0.00 : c.FileSize);
                });
            }
            // A staff member that cannot be found yields an empty name. Null DeliverManagerId and
            // RepairId become 0.
            return new ResCheckInfo()
            {
                ChargerId = model.ChargerId,
                ChargerName = charge == null ? "" : charge.Name,
                CheckDate = model.CheckDate,
                CheckType = model.CheckType,
                Customer = model.Customer,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                Path = model.Path,
                ProductionSystemId = model.ProductionSystemId,
                Remark = model.Remark,
                ScanningCopy = model.ScanningCopy,
                StaffId = model.StaffId,
                StaffName = staff == null ? "" : staff.Name,
                CheckFileInfos = files,
                DeliverManagerId = model.DeliverManagerId == null ? 0 : model.DeliverManagerId.Value,
                RepairId = model.RepairId == null ? 0 : model.RepairId.Value,
            };
        }
        #endregion

        #region 转换验收对象
        /// <summary>
        /// 转换验收对象
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private CheckInfo ConverToCheckInfo(ResCheckInfo model)
        {
            // Copies the fields one for one, without staff names or files. Files are stored
            // separately through ModifyCheckeFiles.
            return new CheckInfo()
            {
                ChargerId = model.ChargerId,
                CheckDate = model.CheckDate,
                CheckType = model.CheckType,
                Customer = model.Customer,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                Path = model.Path,
                ProductionSystemId = model.ProductionSystemId,
                Remark = model.Remark,
                ScanningCopy = model.ScanningCopy,
                StaffId = model.StaffId,
                DeliverManagerId = model.DeliverManagerId,
                RepairId = model.RepairId,
            };
        }
        #endregion
    }
}
