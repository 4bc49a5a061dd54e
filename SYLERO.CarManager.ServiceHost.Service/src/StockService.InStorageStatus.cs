/*
 * Moves one stored in-storage record through its workflow states: pick, quality check, storage,
 * return and delete. The incoming InStorageInfo is converted to a DeviceInStorage, and the stored
 * record is loaded by Id. The current state is checked against the requested one, the side effects
 * for that state are applied, and then the new state is written. For a completed storage that is
 * not a 检修退料 return, it also checks whether the linked production plan is fully received. All work
 * runs in one context inside a TransactionScope, so returning before Complete is called rolls back
 * every SaveChanges made so far in the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Linq.Expressions;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System.Data.Entity;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : SYLERO.CarManager.ServiceHost.IService.IStockService
    {
        /// <summary>
        /// Returns an OperateStatu value cast to int. NotExistObject means the record is unknown,
        /// StatueOutard means the current state does not allow the request, and otherwise the save
        /// result is returned.
        /// </summary>
        public int ChangeInStorageStatue(InStorageInfo instorage)
        {
            try
            {
                // The converted model supplies the Id, the requested Statue and the fields copied
                // for storage and return. The original instorage object is still read for
                // materials, files, type and inspector data.
                DeviceInStorage model = ConverToDeviceInStorage(instorage);
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    using (TransactionScope tran = new TransactionScope())
                    {
                        // The record is loaded inside the scope, so its state check and every
                        // later write belong to the same transaction.
                        DeviceInStorage storage = db.DeviceInStorages.FirstOrDefault(s => s.Id == model.Id);
                        if (storage == null)
                        {
                            return (int)OperateStatu.NotExistObject;
                        }
                        // Requested values that match no case skip all checks and side effects,
                        // but they are still written to the record at the status assignment below.
                        switch ((StatueType)model.Statue)
                        {
                            //领用
                            case StatueType.Pick:
                                // A pick is accepted only from Create or Back. The pick time is
                                // then stamped on the stored record.
                                if (storage.Statue != (int)StatueType.Create && storage.Statue != (int)StatueType.Back)
                                {
                                    return (int)OperateStatu.StatueOutard;
                                }
                                storage.ApplicatDate = DateTime.Now;
                                break;
                            //质检
                            case StatueType.Quality:
                                // A quality check is accepted only on a picked record. It records
                                // the inspector, per-material counts, unqualified entries and the
                                // attachment set.
                                if (storage.Statue != (int)StatueType.Pick)
                                {
                                    return (int)OperateStatu.StatueOutard;
                                }
                                storage.QualityDate = DateTime.Now;
                                storage.QualityInspectorId = instorage.QualityInspectorId;
                                storage.QualityInspectorName = instorage.QualityInspectorName;
                                // Each incoming material overwrites the qualified and returned
                                // counts on its stored InMaterialInfo row, matched by the material
                                // Id.
                                instorage.Materials.ForEach((m =>
                                {
                                    InMaterialInfo info = db.InMaterialInfoes.FirstOrDefault(im => im.Id == m.Id);
                                    info.QualifiedNum = m.QualifiedNum;
                                    info.BackNum = m.BackNum;
                                    // Returned quantities create or update an unqualified entry
                                    // only for types other than 检修退料. The entry is keyed by
                                    // material Id, so repeated checks refresh Num and FactoryId
                                    // instead of adding duplicates.
                                    if (m.BackNum > 0 && instorage.Type != (int)InStorageType.检修退料)
                                    {
                                        DeviceOfUnqualified unqualfid = db.DeviceOfUnqualifieds.FirstOrDefault(q => q.MaterialId == m.Id);
                                        if (unqualfid == null)
                                        {
                                            // New unqualified entries start with Status 1, Source
                                            // 0, PlantaskId 0, empty texts and fixed 1900-01-01
                                            // deal and quality dates.
                                            db.DeviceOfUnqualifieds.Add(new DeviceOfUnqualified()
                                            {
                                                CreateDateTime = DateTime.Now,
                                                DealDateTime = new DateTime(1900, 1, 1),
                                                DelContent = "",
                                                DeviceId = m.DeviceId,
                                                FactoryId = instorage.FactoryId,
                                                InStorerageId = m.InStorageId,
                                                MaterialId=m.Id,
                                                PlantaskId = 0,
                                                Source = 0,
                                                Status = 1,
                                                Num=m.BackNum,
                                                QualityDateTime = new DateTime(1900, 1, 1),
                                                QulityContent = ""
                                            });
                                        }
                                        else
                                        {
                                            unqualfid.FactoryId = instorage.FactoryId;
                                            unqualfid.Num = m.BackNum;
                                        }

                                    }

                                }));

                                //删除附件

                                #region 删除原有附件
                                db.InStorageFiles.Where(f => f.InStorageId == model.Id).ToList().ForEach((file =>
                                 {
                                     if (instorage.InStorageFileInfos.FirstOrDefault(f => f.Id == file.Id) == null)
                                     {
                                         db.InStorageFiles.Remove(file);
                                     }
                                 }));
                                #endregion

                                #region 保存附件
                                // Incoming files with no stored match are attached to this record
                                // and saved at once. Matched files get their name, path, size and
                                // icon overwritten.
                                instorage.InStorageFileInfos.ForEach((file =>
                                {
                                    InStorageFile instorageFile = db.InStorageFiles.FirstOrDefault(f => f.Id == file.Id);
                                    if (instorageFile == null)
                                    {
                                        file.InStorageId = model.Id;
                                        db.InStorageFiles.Add(file);
                                        db.SaveChanges();
                                    }
                                    else
                                    {
                                        instorageFile.FileIcon = file.FileIcon;
                                        instorageFile.FileName = file.FileName;
                                        instorageFile.FilePath = file.FilePath;
                                        instorageFile.FileSize = file.FileSize;
                                        instorageFile.InStorageId = model.Id;
                                    }
                                }));
                                #endregion

                                break;
                            //入库
                            case StatueType.Storage:
                                // Storing is accepted only after a quality check. It updates
                                // stock, shelf positions, production records and, for 检修退料
                                // returns, the borrow and out-storage data.
                                if (storage.Statue != (int)StatueType.Quality)
                                {
                                    return (int)OperateStatu.StatueOutard;
                                }
                                storage.StockPersonNo = model.StockPersonNo;
                                storage.StockPersonId = model.StockPersonId;
                                // This sets the time on the incoming object. The stored record's
                                // own time is set after the material loop.
                                instorage.DateTime = DateTime.Now;
                                // Stock is kept as one DeviceStock row per DeviceId. For example,
                                // an existing row with Num 10 and OutNum 4 receiving QualifiedNum
                                // 3 becomes Num 13 and OutNum 7.
                                foreach (Material inmater in instorage.Materials)//保存库存信息
                                {
                                    //库存信息
                                    DeviceStock stor = db.DeviceStocks.FirstOrDefault(s => s.DeviceId == inmater.DeviceId);
                                    //新建
                                    if (stor == null)
                                    {
                                        // FactoryName is copied from the DeviceInfo row if one
                                        // exists, or left empty.
                                        DeviceInfo deviceInfo = db.DeviceInfoes.FirstOrDefault(d => d.Id == inmater.DeviceId);
                                        db.DeviceStocks.Add(new DeviceStock()
                                        {
                                            DeviceId = inmater.DeviceId,
                                            DeviceCode = inmater.DeviceNo,
                                            DeviceName = inmater.DeviceName,
                                            TypeId = inmater.TypeId,
                                            ModelName = inmater.ModelName,
                                            Num = inmater.QualifiedNum,
                                            OutNum = inmater.QualifiedNum,
                                            FactoryName = deviceInfo == null ? "" : deviceInfo.FactoryName,
                                            Unit = inmater.Unit
                                        });
                                        // The new stock row is saved and read back so that its
                                        // generated Id can be given to the position rows added
                                        // below.
                                        db.SaveChanges();
                                        stor = db.DeviceStocks.FirstOrDefault(s => s.DeviceId == inmater.DeviceId);
                                    }
                                    else
                                    {
                                        stor.Num = stor.Num + inmater.QualifiedNum;
                                        stor.OutNum = stor.OutNum + inmater.QualifiedNum;
                                    }

                                    //货位
                                    IQueryable<PositionOfDeviceStore> data = db.PositionOfDeviceStores.Where(p => p.DeviceStockId == stor.Id);

                                    // First throws if the material row does not exist.
                                    InMaterialInfo material_data = db.InMaterialInfoes.First(m => m.Id == inmater.Id);

                                    // The full DeviceInfo list is loaded once per material and
                                    // handed to the position converter.
                                    List<DeviceInfo> devices = db.DeviceInfoes.ToList();

                                    // Each position line either adds quantity to an existing shelf
                                    // row or creates a new row linked to the stock Id.
                                    foreach (Model.PositionOfInMaterialInfo ips in inmater.入库明细)
                                    {
                                        //货位已有物料
                                        PositionOfDeviceStore device = data.FirstOrDefault(p => p.Position.Equals(ips.Position));
                                        if (device == null)
                                        {
                                            //第一种货位在物料基础字段增加
                                            material_data.Position += ",";
                                            material_data.Position += ips.Position;
                                            PositionOfDeviceStore devicePosition = ConverToPositionOfDeviceStore(ips, devices);
                                            devicePosition.DeviceStockId = stor.Id;
                                            db.PositionOfDeviceStores.Add(devicePosition);
                                        }
                                        else
                                        {
                                            // Example: a shelf row holding 5 that receives a line
                                            // with Num 3 now holds 8.
                                            device.Num =device.Num + ips.Num;
                                        }

                                    }
                                    // This is a comma-separated list of production record Ids. An
                                    // entry that does not parse is looked up as Id 0, and any Id
                                    // without a matching record is skipped.
                                    if (!string.IsNullOrEmpty(inmater.ProductionSystemRecodeIds))
                                    {
                                        string[] param = inmater.ProductionSystemRecodeIds.Split(',');
                                        for (int i = 0; i < param.Length; i++)
                                        {
                                            string str = param[i];
                                            int recodId = 0;
                                            Int32.TryParse(str, out recodId);
                                            ProductionSystemRecode record = db.ProductionSystemRecodes.FirstOrDefault(r => r.Id == recodId);
                                            if (record == null)
                                            {
                                                continue;
                                            }
                                            // Matched records get State 2, or State 7 when the
                                            // incoming record has a positive RepairId.
                                            record.State = 2;
                                            if (instorage.RepairId > 0)
                                            {
                                                record.State = 7;
                                            }
                                        }
                                        db.SaveChanges();
                                    }
                                }
                                // The stored record's time is set here, after all materials are
                                // processed.
                                storage.DateTime = DateTime.Now;
                                //检修退料更新出库记录状态
                                if (instorage.Type == (int)InStorageType.检修退料)
                                {
                                    foreach (Material inmater in instorage.Materials)
                                    {
                                        // The borrower is the same for every material but is
                                        // looked up again on each pass.
                                        StaffInfo borrw = db.StaffInfoes.FirstOrDefault(s => s.Id == instorage.BorrowId);
                                        BorrowDevice device = db.BorrowDevices.FirstOrDefault(s => s.DeviceId == inmater.DeviceId);
                                        //需求说明：维修工保持领用提交处为维修工领用界面的中的领用设备，检修工班长、检修值班员、场站员功能共用出库处，因此当领用处为此三个角色时，可以退料归还
                                        UserInfo user = db.UserInfoes.FirstOrDefault(u => u.StaffId == borrw.Id);
                                        // When the borrower's user has a non-zero Right and their
                                        // position is neither 领料员 nor 场站员, the lookup narrows to
                                        // rows borrowed by that person. Otherwise, the first
                                        // borrow row for the device is used, whoever borrowed it.
                                        if (user.Right != 0)
                                        {
                                            if (borrw.Position != (int)Position.领料员 && borrw.Position != (int)Position.场站员)
                                            {
                                                device = db.BorrowDevices.FirstOrDefault(s => s.DeviceId == inmater.DeviceId && s.BorrowPersonId == borrw.Id);
                                            }
                                        }
                                        // If no borrow row is found, the call returns before
                                        // Complete, so every change made so far in the call is
                                        // rolled back.
                                        if (device == null)
                                        {
                                            return (int)OperateStatu.StatueOutard;
                                        }
                                        // Example: 5 borrowed and 2 returned leaves 3.
                                        device.Num = device.Num - inmater.QualifiedNum;
                                        //更新出库退料数量
                                        OutMaterial material = db.OutMaterials.FirstOrDefault(o => o.Id == inmater.OutMaterialId);
                                        if (material != null)
                                        {
                                            // A null ReturnNum is handled separately because
                                            // adding to a null nullable int would leave it null.
                                            if (material.ReturnNum == null)
                                            {
                                                material.ReturnNum = inmater.QualifiedNum;
                                            }
                                            else
                                            {
                                                material.ReturnNum = material.ReturnNum + inmater.QualifiedNum;
                                            }
                                        }
                                    }
                                    // Saving here makes the queries below see the updated return
                                    // counts.
                                    db.SaveChanges();

                                    //是否全部归还
                                    DeviceOutStorage outstorage = db.DeviceOutStorages.FirstOrDefault(o => o.Id == model.DeviceOutStorageId);
                                    IQueryable<OutMaterial> outmaterials = db.OutMaterials.Where(o => o.OutStorageId == model.DeviceOutStorageId);
                                    // Worked cases: lines (Num 4, Return 4) and (2, 2) give 2;
                                    // lines (4, null) and (2, 0) give 0; lines (4, 1) and (2,
                                    // null) give 1.
                                    outstorage.RetrunStatus = 1;
                                    // Return status ends as 2 when no out line has Num greater
                                    // than ReturnNum, and as 0 when no line has a non-zero return,
                                    // which overrides 2. Otherwise it stays 1. A line with a null
                                    // ReturnNum counts as not yet returned and keeps the status
                                    // below 2.
                                    if (outmaterials.FirstOrDefault(o => o.ReturnNum == null || o.Num > o.ReturnNum) == null)
                                    {
                                        outstorage.RetrunStatus = 2;
                                    }
                                    if (outmaterials.FirstOrDefault(o => o.ReturnNum != null && o.ReturnNum != 0) == null)
                                    {
                                        outstorage.RetrunStatus = 0;
                                    }

                                }
                                break;
                            //退料
                            case StatueType.Rebacke:
                                // A return is accepted from the picked or quality-checked state.
                                // Only the reason is copied before the state is overwritten.
                                if (storage.Statue != (int)StatueType.Pick && storage.Statue != (int)StatueType.Quality)
                                {
                                    return (int)OperateStatu.StatueOutard;
                                }
                                storage.RebackeReason = model.RebackeReason;
                                break;
                            //删除
                            case StatueType.Delete:
                                // Deletion only changes the state, and only while the numeric
                                // state value is no higher than Pick. No rows are removed.
                                if (storage.Statue > (int)StatueType.Pick)
                                {
                                    return (int)OperateStatu.StatueOutard;
                                }
                                break;
                        }
                        // The requested state is written for every case that reaches this point,
                        // including values that match no case.
                        storage.Statue = model.Statue;

                        // SaveChanges returns the number of written entries, so this is true
                        // whenever it returns without throwing.
                        bool result = db.SaveChanges() >= 0;

                        // The plan check reads the state and type from the incoming object, not
                        // from the stored record.
                        if (result && instorage.Statue == (int)StatueType.Storage && instorage.Type != (int)InStorageType.检修退料)
                        {
                            //生产计划
                            if (model.ProductionId.GetValueOrDefault() > 0)
                            {
                                ProductionInfo pinfo = db.ProductionInfoes.FirstOrDefault(p => p.Id == model.ProductionId);
                                // The plan is complete only when, for each of its systems, the
                                // stored quantity of that system's device exactly equals the
                                // required Number.
                                List<ProductionSystem> productionSystems = db.ProductionSystems.Where(s => s.ProductionId == model.ProductionId).ToList();
                                bool isComplete = true;
                                foreach (ProductionSystem productionsystem in productionSystems)
                                {
                                    SystemInfo system = db.SystemInfoes.FirstOrDefault(s => s.Id == productionsystem.SystemId);
                                    // The count sums materials of this device across every record
                                    // in the 已入库 state, not only records of this plan. Example: a
                                    // required Number of 10 with stored lines of 6 and 4 matches.
                                    var records = (from i in db.DeviceInStorages
                                                   join m in db.InMaterialInfoes
                                                   on (int?)i.Id equals m.InStorageId
                                                   select new
                                                   {
                                                       Num = m.Num,
                                                       DeviceId = m.DeviceId,
                                                       Statue = i.Statue
                                                   }).Where(s => s.DeviceId == system.DeviceId && s.Statue == (int)StorageStatu.已入库);
                                    int Num = 0;
                                    foreach (var record in records)
                                    {
                                        // Value throws if a matched material has a null Num.
                                        Num += record.Num.Value;
                                    }
                                    // Any mismatch, whether below or above the required Number,
                                    // ends the check and leaves the plan unchanged.
                                    if (productionsystem.Number != Num)
                                    {
                                        isComplete = false;
                                        break;
                                    }
                                }
                                // A plan with no systems stays complete and is marked finished.
                                if (isComplete)
                                {
                                    pinfo.Status = (int)PlanState.已完成;
                                    pinfo.CurentStatus = (int)PlanState.已完成;
                                    db.SaveChanges();
                                }
                            }
                        }
                        // Only this call commits. Every earlier return leaves the scope
                        // uncommitted.
                        tran.Complete();
                        return result ? (int)OperateStatu.Succeed : (int)OperateStatu.Faild;

                    }

                }
            }
            catch
            {
                // The exception is rethrown with its stack trace kept. The transaction is disposed
                // uncommitted on the way out.
                throw;
            }

        }
    }
}
