/*
 * Updates and deletes stock records for the partial StockService. It sets the input flag on
 * stock-in and stock-out orders, lists the stock-in orders of one production, moves a stock-out
 * order from one status to another, and deletes stock-in and stock-out orders with their dependent
 * rows. Each method opens its own SYLEROCarManagerEntities context and commits through SaveChanges
 * before that context is disposed. The status change is the main path. It checks the order's
 * current status against the requested one. For the write step it deducts stock and position
 * quantities, records position details, updates the linked delivery order, voids an earlier order
 * through _invalidService and keeps a borrow tally for each staff member, all inside one
 * TransactionScope.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {
        /// <summary>
        /// Sets IsInput on one stock-in order to 1 or 0 from the boolean flag; the converted model
        /// is only used for its Id. Returns true only when SaveChanges reports an affected row, so
        /// writing the value the row already holds gives false.
        /// </summary>
        public bool ChangeIsInput(InStorageInfo instorage)
        {
            try
            {
                var model = ConverToDeviceInStorage(instorage);
                using (var db = new SYLEROCarManagerEntities())
                {
                    var instor = db.DeviceInStorages.FirstOrDefault(s => s.Id == model.Id);
                    instor.IsInput = instorage.IsInput ? 1 : 0;
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                // The bare throw rethrows the same exception, so callers get the original error
                // and stack trace.
                throw;
            }
        }

        /// <summary>
        /// Returns every stock-in order of the given production as InStorageInfo; with no match the
        /// result is an empty list, not null.
        /// </summary>
        public IEnumerable<InStorageInfo> GetInStorageInfoByProductionId(int productionId)
        {
            try
            {
                List<InStorageInfo> models = new List<InStorageInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    var result = db.DeviceInStorages.Where(i => i.ProductionId == productionId);
                    // Staff, user, device type, position, device and production tables are each
                    // read once in full, so every conversion below looks up related data in memory
                    // instead of querying once per order.
                    List<StaffInfo> staffs = db.StaffInfoes.ToList();
                    List<UserInfo> users = db.UserInfoes.ToList();
                    List<DeviceType> types = db.DeviceTypes.ToList();
                    List<Entity.PositionOfInMaterialInfo> pis = db.PositionOfInMaterialInfoes.ToList();
                    List<DeviceInfo> ds = db.DeviceInfoes.ToList();
                    List<ProductionInfo> ps = db.ProductionInfoes.ToList();
                    // The filtered query only runs here, while the context is still open, and all
                    // converted models are gathered before the context is disposed.
                    foreach (var item in result)
                    {
                        models.Add(ConverToInStorageInfo(item, staffs, users, types, pis, ds, ps));
                    }
                }
                return models;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Moves a stock-out order to the status in model.Statue. Returns 2 when no order has
        /// model.Id, and 3 when the current status does not allow the request or, in the write
        /// step, a device has no stock row. Otherwise it returns 1.
        /// </summary>
        public int ChangeOutStorageStatue(OutStorageInfo model)
        {
            using (var db = new SYLEROCarManagerEntities())
            {
                // Every early return leaves this scope without Complete, so any SaveChanges
                // already made inside it, such as those for each position detail, is rolled back
                // as well.
                using (TransactionScope scope = new TransactionScope())
                {
                    var outStorOrder = db.DeviceOutStorages.FirstOrDefault(s => s.Id == model.Id);
                    if (outStorOrder == null)
                    {
                        //没有找到此出库单
                        return 2;
                    }
                    // The requested status chooses the check and the side effects; a value that
                    // matches none of the cases reaches the status assignment with no check at
                    // all.
                    switch ((StatueType)model.Statue)
                    {
                        case StatueType.写入出库单:
                            // Writing the stock-out order is only allowed from 已确认.
                            if (outStorOrder.Statue != (int)StatueType.已确认)
                            {
                                   //出库单不是待出库
                                return 3;
                            }
                            outStorOrder.StockPersonNo = model.StockPersonNo;
                            outStorOrder.StockPersonId = model.StockPersonId;
                            outStorOrder.DateTime = DateTime.Now;
                            foreach (var outmater in outStorOrder.OutMaterials)
                            {
                                var stor = db.DeviceStocks.FirstOrDefault(s => s.DeviceId == outmater.DeviceId);
                                if (stor == null)
                                {
                                    //不存在此物品，错误
                                    return 3;
                                }
                                // Example: a stock Num of 10 and an order line of 3 leave Num at
                                // 7.
                                stor.Num = stor.Num - outmater.Num;

                                // This query is deferred; each lookup below adds the detail's
                                // position Id to it and runs it against the database.
                                var storPostions = db.PositionOfDeviceStores.Where(p => p.DeviceStockId == stor.Id);
                                // This walks only the line in model.OutMaterials that matches
                                // outmater, so each position detail is subtracted and added to
                                // PositionOfOutMaterias once. A detail is only deducted when its
                                // position belongs to the current device's stock.
                                model.OutMaterials.Where(m => m.Id == outmater.Id).ToList().ForEach(
                                    m=>
                                    {
                                        m.出库明细.ForEach(pm=>{
                                           var position = storPostions.FirstOrDefault(p=>p.Id == pm.PositionOfDeviceStoreId);
                                           if(position!=null)
                                           {
                                               // Example: a position Num of 5 and a detail OutNum
                                               // of 2 leave 3.
                                               position.Num = position.Num - pm.OutNum;
                                           }
                                           // The out-material position record is added whether or
                                           // not the position matched, and each one is saved
                                           // straight away.
                                           db.PositionOfOutMaterias.Add(this.ConverToPositionOfOutMateria(pm));
                                           db.SaveChanges(); 

                                        });

                                    });
                            }
                            // Saves the order's person and date fields together with the Num
                            // deductions of all lines.
                            db.SaveChanges();
                            //修改领用单状态
                            if(outStorOrder.DeliverManagerId>0)
                            {
                                // The linked delivery order takes the same 写入出库单 status; it is
                                // only looked up when DeliverManagerId is positive.
                                var delOrder = db.DeliverManagers.FirstOrDefault(m => m.Id == outStorOrder.DeliverManagerId);
                                delOrder.Statue =  (int)StatueType.写入出库单;
                            }
                            // A positive OutStorageId names an existing stock-out order whose
                            // number gets a void record; an Id that matches no order is skipped.
                            if (model.OutStorageId > 0)
                            {
                                var lastOrder = db.DeviceOutStorages.FirstOrDefault(d => d.Id == model.OutStorageId);
                                if (lastOrder != null)
                                {
                                    var voidOrder = new TovoidOrder
                                    {
                                        AplicationDate = model.ApplicatDate,
                                        AplicationId = model.ApplicatUserId,
                                        AplicationNo = model.ApplicatUserNo,
                                        No = lastOrder.No,
                                        Reason = "修改合同号",
                                        Type = 1,
                                        ApprovalDate = DateTime.Now,
                                        ApprovalPersonId = model.ApprovalPersonId,
                                        Status = 0
                                    };
                                    // AddInvalid stores the void record with Status 0; it is then
                                    // reloaded here and moved to Status 1 through ChangeStaues, so
                                    // the record passes through both statuses.
                                    _invalidService.AddInvalid(voidOrder);
                                    // The void order is the one AddInvalid just created, whose Id
                                    // is set on voidOrder by its save.
                                    int orderId = voidOrder.Id;
                                    var tovoidOrder = db.TovoidOrders.FirstOrDefault(t => t.Id == orderId);
                                    tovoidOrder.Status = 1;
                                    _invalidService.ChangeStaues(tovoidOrder);
                                }
                            }
                            //借用写入员工系统，用于设备库存查询
                            if (outStorOrder.Type == (int)DeviceStoreOPType.出库)
                            {
                                //出库
                                var borrwer = db.StaffInfoes.FirstOrDefault(s => s.Id == model.OutPersonId);
                                // Only for orders of type 出库: each line adds to the borrow tally
                                // of the staff member in model.OutPersonId, keyed by device and
                                // borrower.
                                foreach (var outmater in outStorOrder.OutMaterials)
                                {
                                    var brow = db.BorrowDevices.FirstOrDefault(s => s.DeviceId == outmater.DeviceId && s.BorrowPersonId == borrwer.Id);
                                    if (brow == null)
                                    {
                                        //借用记录不存在
                                        var device = db.DeviceInfoes.FirstOrDefault(d => d.Id == outmater.DeviceId);
                                        // A missing tally is created from the line's quantity;
                                        // FactoryName and ModelName fall back to "" and TypeId to
                                        // 0 when the device row is absent.
                                        db.BorrowDevices.Add(new BorrowDevice
                                        {
                                            DeviceId = outmater.DeviceId,
                                            FactoryId = outmater.FactoryId,
                                            Num = outmater.Num,
                                            FactoryName = device == null ? "" : device.FactoryName,
                                            Unit = outmater.Unit,
                                            BorrowPersonId = borrwer.Id,
                                            ModelName = device == null ? "" : device.Model,
                                            TypeId = device == null ? 0 : device.TypeId
                                        });
                                        db.SaveChanges();
                                        brow = db.BorrowDevices.FirstOrDefault(s => s.DeviceId == outmater.DeviceId && s.BorrowPersonId == borrwer.Id);
                                    }
                                    else
                                    {
                                        //借用记录存在
                                        brow.Num = brow.Num + outmater.Num;
                                    }
                                }

                            }
                            // Borrow tally changes that were not saved in the loop are saved by
                            // the final SaveChanges.
                            break;
                        case StatueType.已确认:
                            // Confirming is only allowed from 待确定.
                            if (outStorOrder.Statue != (int)StatueType.待确定)
                            {
                                   //出库单不是待确认
                                return 3;
                            }
                            outStorOrder.ApprovalPersonNo = model.ApprovalPersonNo;
                            outStorOrder.ApprovalPersonId = model.ApprovalPersonId;
                            outStorOrder.ApplicatDate = DateTime.Now;
                            // For orders whose type is not 出库, confirming lowers each device
                            // stock's OutNum by the line quantity; lines whose device has no stock
                            // row are skipped.
                            if(outStorOrder.Type != (int)DeviceStoreOPType.出库)
                            {
                                foreach (var outmater in outStorOrder.OutMaterials)
                                {
                                    var stor = db.DeviceStocks.FirstOrDefault(s => s.DeviceId == outmater.DeviceId);
                                    if (stor != null)
                                    {
                                        stor.OutNum = stor.OutNum - outmater.Num;
                                    }
                                }
                            }
                            break;
                        case StatueType.待确定:

                            // ApplicatDate is set before the check, but a return of 3 here leaves
                            // without saving, so the date change is dropped.
                            outStorOrder.ApplicatDate = DateTime.Now;
                            // Moving to 待确定 is only allowed from 未确定 or 已退回.
                            if (outStorOrder.Statue != (int)StatueType.未确定 && outStorOrder.Statue != (int)StatueType.已退回)
                            {
                                  //出库单不是写入出库单
                                  return 3;
                            }
                              break;
                            case StatueType.已退回:
                                  // Sending back is only allowed from 待确定 or 已确认, and it stores
                                  // the caller's reason.
                                  if (outStorOrder.Statue != (int)StatueType.待确定 && outStorOrder.Statue != (int)StatueType.已确认)
                                                               //出库单不是未读的领取单不让退
                                        {

                                        return 3;
                                     }
                                    outStorOrder.RebackeReason = model.RebackeReason;
                                      break;
                                    case StatueType.未确定:
                                        // Compares numeric enum values: any current status whose
                                        // value is greater than 待确定 refuses the change.
                                        if (outStorOrder.Statue > (int)StatueType.待确定)
                                         {
                                             //出库单不是未确认
                                        return 3;
                                    }
                            break;
                        }
                    // Every case that did not return reaches this line, so the new status is saved
                    // together with all of that case's changes.
                    outStorOrder.Statue = model.Statue;
                    // SaveChanges never reports a negative count, so any save that does not throw
                    // gives 1, even when no row changed.
                    var isAdd = db.SaveChanges() >= 0;
                    scope.Complete();
                    return isAdd ? 1 : 0; ;
                }

            }
        }

        /// <summary>
        /// Same flag update as ChangeIsInput, but for a stock-out order.
        /// </summary>
        public bool ChangeOutIsInput(OutStorageInfo outstorage)
        {
            try
            {
                var model = ConverToDeviceOutStorage(outstorage);
                using (var db = new SYLEROCarManagerEntities())
                {
                    var outstor = db.DeviceOutStorages.FirstOrDefault(s => s.Id == model.Id);
                    outstor.IsInput = outstorage.IsInput ? 1 : 0;
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the listed stock-in orders, their material positions and their files in one
        /// SaveChanges, returning true when any row was affected.
        /// </summary>
        public bool DeleteInStorage(List<InStorageInfo> inStors)
        {
            try
            {
                List<DeviceInStorage> models = new List<DeviceInStorage>();
                inStors.ForEach(s => { models.Add(ConverToDeviceInStorage(s)); });
                using (var db = new SYLEROCarManagerEntities())
                {
                    var inStorages = new List<DeviceInStorage>();

                    models.ForEach(d =>
                    {
                        var inStor = db.DeviceInStorages.FirstOrDefault(dbc => dbc.Id == d.Id);
                        // The order's material collection is emptied on the tracked entity before
                        // the order is queued for removal.
                        inStor.InMaterialInfoes.Clear();
                        inStorages.Add(inStor);
                    });

                    db.DeviceInStorages.RemoveRange(inStorages);
                    inStors.ForEach(instor =>
                    {
                        instor.Materials.ForEach(m =>
                        {
                            // Position rows are found from the material Ids the caller supplied in
                            // Materials, not from the material rows stored in the database.
                            var position = db.PositionOfInMaterialInfoes.Where(p => p.InMaterialInfoId == m.Id);
                            db.PositionOfInMaterialInfoes.RemoveRange(position);
                        });
                         // Files attached to each order are removed using the caller's order Id.
                         var inFile = db.InStorageFiles.Where(f=>f.InStorageId == instor.Id);
                            db.InStorageFiles.RemoveRange(inFile);
                    });
                    // All removals are committed together; if SaveChanges throws, none of them is
                    // applied.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes stock-out orders and the position rows of the materials the caller listed. It
        /// does not put back any stock those orders took off, and an unknown Id is skipped.
        /// </summary>
        public bool DeleteOutStorage(List<OutStorageInfo> models)
        {

            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var outStorages = new List<DeviceOutStorage>();
                    // Orders are looked up one at a time; each order found has its materials
                    // cleared and is queued for removal.
                    models.ForEach(d =>
                    {
                        var outStor = db.DeviceOutStorages.FirstOrDefault(dbc => dbc.Id == d.Id);
                        if (outStor != null)
                        {
                            outStor.OutMaterials.Clear();
                            outStorages.Add(outStor);
                        }
                    });
                    outStorages.ForEach(s =>
                    {
                        s.OutMaterials.Clear();
                    });

                    db.DeviceOutStorages.RemoveRange(outStorages);
                    // Position rows are removed for every material Id the caller lists, including
                    // materials of orders that were not found.
                    models.ForEach(m =>
                    {
                        m.OutMaterials.ForEach(om =>
                        {
                            var postions = db.PositionOfOutMaterias.Where(o => o.OutMaterialId == om.Id);
                            db.PositionOfOutMaterias.RemoveRange(postions);
                        });
                    });
                    // One SaveChanges commits all removals; the result is true when at least one
                    // row was affected.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
