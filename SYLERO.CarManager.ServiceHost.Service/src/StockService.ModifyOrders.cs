/*
 * Reads and updates device stock records: inbound and outbound storage orders with their line
 * items, and where each device's stock sits. Each method opens its own SYLEROCarManagerEntities
 * context, runs its queries and changes inside it, and disposes it before returning, so no context
 * or tracked entity is shared between calls. The two update methods load an order header by Id,
 * copy the model's fields onto it, then reconcile the stored line items against the model's list.
 * Stored rows missing from the model are deleted, model items matching no stored row are inserted,
 * and matching ones are overwritten. Inbound updates also rebuild the position rows of every line
 * item, which needs a save in between so that new items have database ids.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {
        /// <summary>
        /// 根据设备ID查询相关库存信息
        /// </summary>
        /// <param name="deviceId">设备Id</param>
        /// <returns></returns>
        public IEnumerable<PositionOfDeviceStoreInfo> GetPositionOfDeviceStoreInfosByDeviceId(int deviceId)
        {
            // The catch block only rethrows with the original stack, so any database or conversion
            // exception reaches the caller unchanged; every method in this class part follows the
            // same pattern.
            try
            {
                List<Model.PositionOfDeviceStoreInfo> infos = new List<PositionOfDeviceStoreInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Deferred query filtered on the device; it runs when the foreach starts,
                    // while the context is still open.
                    var entitys = db.PositionOfDeviceStores.Where(s => s.DeviceId == deviceId);
                    // Loads the whole device table into memory once, so the converter can look up
                    // device details for each position row without a query per row.
                    var device = db.DeviceInfoes.ToList();
                    foreach (var entity in entitys)
                    {
                        // Rows are copied into a list because the context is disposed on return,
                        // and a query returned as is would fail when enumerated later. With no
                        // matching rows the result is an empty list, not null.
                        infos.Add(ConverToPositionOfDeviceStoreInfo(entity,device));
                    }
                    return infos;
                }
            }
            catch 
            {

                throw;
            }
        }

        /// <summary>
        /// 判断出入库单是否存在
        /// </summary>
        /// <param name="no">出入库编号like("R%,F%")</param>
        /// <returns></returns>
        public bool IsHaveInStorage(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // True when at least one inbound order has exactly this number, false
                    // otherwise.
                    return db.DeviceInStorages.FirstOrDefault(s => s.No == no)==null?false:true; ;
                }
            }
            catch 
            {

                throw;
            }
        }
        /// <summary>
        /// 判断出出库单是否存在
        /// </summary>
        /// <param name="no">出出库编号like("F%")</param>
        /// <returns></returns>
        public bool IsHaveOutStorage(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // True when at least one outbound order has exactly this number, false
                    // otherwise.
                    return db.DeviceOutStorages.FirstOrDefault(s => s.No == no) == null ? false : true; ;
                }
            }
            catch 
            {

                throw;
            }
        }

        /// <summary>
        /// 修改入库数据
        /// </summary>
        /// <param name="model">数据域</param>
        /// <returns></returns>
        public bool ModyfyInStorage(InStorageInfo model)
        {
            try
            {
                // One context per call, so the header, line-item and position changes below are
                // all tracked together and written by this context's SaveChanges calls.
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                     // Header fetched by primary key; an unknown Id returns false with nothing
                     // changed.
                     var inStorage = db.DeviceInStorages.FirstOrDefault(d => d.Id == model.Id);
                     if (inStorage == null)
                     {
                         return false;
                     }
                     // Every header field is overwritten from the model, so a field the caller
                     // leaves empty is stored empty.
                     inStorage.Amount = model.Amount;
                     inStorage.No = model.No;
                     // A model date left at DateTime.MinValue is stored as 1 January 1900 instead,
                     // and any other value is kept; the creation, DateTime and order-date fields
                     // below follow the same rule.
                     inStorage.ApplicatDate = model.ApplicatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApplicatDate;
                     inStorage.ApplicatUserNo = model.ApplicatUserNo;
                     inStorage.Contract = model.Contract;
                     inStorage.ContractNo = model.ContractNo;
                     inStorage.CreatDate = model.CreatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CreatDate;
                     inStorage.DateTime = model.DateTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DateTime;
                     inStorage.FactoryName = model.FactoryName;
                     inStorage.InPersonNo = model.InPersonNo;
                     inStorage.OrderNo = model.OrderNo;
                     inStorage.PurchaseWay = model.PurchaseWay;
                     inStorage.StockPersonNo = model.StockPersonNo;
                     inStorage.TaxAmount = model.TaxAmount;
                     inStorage.OrderDate = model.OrderDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.OrderDate;
                     inStorage.OrderName = model.OrderName;
                     inStorage.PurchaseName = model.PurchaseName;
                     inStorage.PurchasePhone = model.PurchasePhone;
                     inStorage.RebackeReason = model.RebackeReason;
                     inStorage.Type = model.Type;
                     inStorage.DeviceVoucher = model.DeviceVoucher;
                     inStorage.ProductionId = model.ProductionId;
                     inStorage.BorrowId = model.BorrowId;
                     inStorage.ApplicatUserId = model.ApplicatUserId;
                     inStorage.InPersonId = model.InPersonId;
                     inStorage.RepairId = model.RepairId;
                    // Deletion pass: stored line items of this order whose Id is absent from
                    // model.Materials are removed, so the model list is the complete desired set,
                    // and an empty model list deletes every item.
                    var delmaterial = db.InMaterialInfoes.Where(i => i.InStorageId == inStorage.Id);
                    foreach (var dbmaterial in delmaterial)
                    {
                        if (model.Materials.FirstOrDefault(m => m.Id == dbmaterial.Id) == null)
                        {
                            db.InMaterialInfoes.Remove(dbmaterial);
                        }
                    }
                    var addedMaterials = new Dictionary<object, InMaterialInfo>();
                    // Each model item is matched by Id against the whole line-item table, not only
                    // this order's items; an item whose Id matches no stored row becomes an
                    // insert.
                    model.Materials.ForEach(m =>
                    {
                        var material = db.InMaterialInfoes.FirstOrDefault(im =>  im.Id == m.Id);
                        if (material == null)
                        {
                            var newMaterial = new InMaterialInfo()
                            {
                                Amount = m.Amount,
                                TaxAmount = m.TaxAmount,
                                DeviceNo = m.DeviceNo,
                                DeviceId = m.DeviceId,
                                Describe = m.Describe,
                                DeviceName = m.DeviceName,
                                InStorageId = inStorage.Id,
                                ModelName = m.ModelName,
                                Num = m.Num,
                                Price = m.Price,
                                TypeId = m.TypeId,
                                Unit = m.Unit,
                                ProductionSystemRecodeId = m.ProductionSystemRecodeIds
                            };
                            // Added through the header's navigation collection, so it is inserted
                            // by the next save.
                            inStorage.InMaterialInfoes.Add(newMaterial);
                            // Remembers which model object produced this new entity; after the
                            // first save its generated Id is read from here, since m.Id still
                            // holds the value sent by the caller.
                            addedMaterials[m] = newMaterial;
                            return;
                        }
                        // Existing item: each listed field is overwritten from the model.
                        material.Amount = m.Amount;
                        material.BackNum = m.BackNum;
                        material.Describe = m.Describe;
                        material.DeviceId = m.DeviceId;
                        material.DeviceName = m.DeviceName;
                        material.DeviceNo = m.DeviceNo;
                        material.FactoryId = m.FactoryId;
                        material.ModelName = m.ModelName;
                        material.Num = m.Num;
                        material.Price = m.Price;
                        material.QualifiedNum = m.QualifiedNum;
                        material.TaxAmount = m.TaxAmount;
                        material.TypeId = m.TypeId;
                        material.Unit = m.Unit;
                        material.ProductionSystemRecodeId = m.ProductionSystemRecodeIds;
                    });
                    // Line items are saved first so new items get their database Id; position
                    // rows are then linked to that Id.
                    db.SaveChanges();
                    // Second pass over the same model list: the positions of each item are
                    // replaced wholesale rather than reconciled one by one.
                    model.Materials.ForEach(m =>
                       {
                           // New items use the database Id assigned by the save above; existing
                           // items keep the Id sent in the model.
                           var materialId = addedMaterials.ContainsKey(m) ? addedMaterials[m].Id : m.Id;
                           var dbpositions = db.PositionOfInMaterialInfoes.Where(p => p.InMaterialInfoId == materialId);
                           // All stored positions of the item are deleted, then one row is added
                           // per entry in m.入库明细, so an empty list leaves the item with no
                           // positions.
                           db.PositionOfInMaterialInfoes.RemoveRange(dbpositions);
                           m.入库明细.ForEach(pm =>
                               {
                                   // Converted by ConverToPositionOfInMaterialInfo, then linked to
                                   // the item here through materialId.
                                   var position = ConverToPositionOfInMaterialInfo(pm);
                                   position.InMaterialInfoId = materialId;
                                   db.PositionOfInMaterialInfoes.Add(position);
                               });
                       });

                    // This SaveChanges writes the remaining changes; the next has nothing pending
                    // left, so it returns 0 and the method returns true once the first call
                    // succeeds.
                    db.SaveChanges();
                    return db.SaveChanges()>=0;
                }
            }
            catch
            {

                throw;
            }
        }

        /// <summary>
        /// 修改出库信息
        /// </summary>
        /// <param name="model">数据域</param>
        /// <returns></returns>
        public bool ModyfyOutStorage(OutStorageInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Header fetched by primary key; false with no changes if not found.
                    var outStorage = db.DeviceOutStorages.FirstOrDefault(d => d.Id == model.Id);
                    if (outStorage == null)
                    {
                        return false;
                    }
                    // Any date on or before 1 January 1970, including an unset DateTime.MinValue,
                    // is stored as exactly 1 January 1970; for example 31 December 1969 becomes 1
                    // January 1970, while 2 January 1970 is kept. The approval, creation, DateTime
                    // and RebackDate fields use the same clamp.
                    outStorage.ApplicatDate = DateTime.Compare(model.ApplicatDate, new DateTime(1970, 1, 1)) <= 0 ? new DateTime(1970, 1, 1) : model.ApplicatDate;
                    outStorage.ApplicatUserNo = model.ApplicatUserNo;
                    outStorage.ApprovalDate = DateTime.Compare(model.ApprovalDate, new DateTime(1970, 1, 1)) <= 0 ? new DateTime(1970, 1, 1) : model.ApprovalDate;
                    outStorage.ApprovalPersonNo = model.ApprovalPersonNo;

                    outStorage.CreatDate = DateTime.Compare(model.CreatDate, new DateTime(1970, 1, 1)) <= 0 ? new DateTime(1970, 1, 1) : model.CreatDate;
                    outStorage.Conclusion = model.Conclusion;

                    outStorage.CustomerNo = model.CustomerNo;
                    outStorage.DateTime = DateTime.Compare(model.DateTime, new DateTime(1970, 1, 1)) <= 0 ? new DateTime(1970, 1, 1) : model.DateTime;
                    outStorage.DeviceVoucher = model.DeviceVoucher;
                    outStorage.OutPersonNo = model.OutPersonNo;
                    outStorage.ContractNo = model.ContractNo;
                    outStorage.ProductionNo = model.ProductionNo;
                    outStorage.StockPersonNo = model.StockPersonNo;

                    outStorage.Contacts = model.Contacts;
                    outStorage.ContactsWay = model.ContactsWay;
                    outStorage.TotalAmount = model.TotalAmount;
                    outStorage.RebackeReason = model.RebackeReason;
                    outStorage.ProjectName = model.ProjectName;
                    outStorage.ProjectNo = model.ProjectNo;
                    // The model's FactoryName and FactoryId map to the entity's FctoryName and
                    // FctoryId columns.
                    outStorage.FctoryName = model.FactoryName;
                    outStorage.Remark = model.Remark;
                    outStorage.MoveType = model.MoveType;
                    outStorage.ReceivingAddress = model.ReceivingAddress;
                    outStorage.Type = model.Type;
                    outStorage.RebackDate = DateTime.Compare(model.RebackDate, new DateTime(1970, 1, 1)) <= 0 ? new DateTime(1970, 1, 1) : model.RebackDate;
                    outStorage.RetrunStatus = model.RetrunStatus;
                    outStorage.ApplicatUserId = model.ApplicatUserId;
                    outStorage.ChargerId = model.ChargerId;
                    outStorage.CustomerId = model.CustomerId;
                    outStorage.FctoryId = model.FactoryId;
                    outStorage.OutPersonId = model.OutPersonId;
                    outStorage.ProductionId = model.ProductionId;
                    outStorage.ProjectId = model.ProjectId;
                    outStorage.SystemRemark = model.SystemRemark;
                    // Query over this order's stored items; it is not materialized, so each use
                    // below runs it against the database again.
                    var dbmaterials = db.OutMaterials.Where(o => o.OutStorageId == outStorage.Id);
                    foreach (var outmater in dbmaterials)
                    {
                        // Stored items whose Id is absent from model.OutMaterials are marked for
                        // deletion and stay in the database until the final save.
                        if (model.OutMaterials.FirstOrDefault(o => o.Id == outmater.Id) == null)
                        {
                            db.OutMaterials.Remove(outmater);
                        }
                    }
                    foreach (var m in model.OutMaterials)
                    {
                        // The lookup is limited to this order's items through the query above;
                        // rows marked for deletion cannot match, because their Ids are not in the
                        // model list.
                        var outMate = dbmaterials.FirstOrDefault(o => o.Id == m.Id);
                        if (outMate == null)
                        {
                            // New items are inserted with the model's Id set explicitly and
                            // IsSystem turned from bool into 1 or 0; OutStorageId takes model.Id,
                            // which equals outStorage.Id because the header was fetched by it.
                            db.OutMaterials.Add(new OutMaterial
                            {
                                Amount = m.Amount,
                                DeviceName = m.DeviceName,
                                DeviceId = m.DeviceId,
                                DeviceNo = m.DeviceNo,
                                Id = m.Id,
                                ModelName = m.ModelName,
                                Num = m.Num,
                                OutStorageId = model.Id,
                                Price = m.Price,
                                TypeId = m.TypeId,
                                Unit = m.Unit,
                                Describe = m.Describe,
                                CustomerId = m.CustomerId,
                                CustomerName = m.CustomerName,
                                ReturnNum = m.ReturnNum,
                                IsSystem = m.IsSystem?1:0
                            });
                        }
                        else
                        {
                            outMate.Amount = m.Amount;
                            outMate.DeviceName = m.DeviceName;
                            outMate.DeviceId = m.DeviceId;
                            outMate.DeviceNo = m.DeviceNo;
                            // Writes back the same Id the row was matched on.
                            outMate.Id = m.Id;
                            outMate.ModelName = m.ModelName;
                            outMate.Num = m.Num;
                            outMate.OutStorageId = outStorage.Id;
                            outMate.Price = m.Price;
                            outMate.TypeId = m.TypeId;
                            outMate.Unit = m.Unit;
                            outMate.Describe = m.Describe;
                            outMate.CustomerId = m.CustomerId;
                            outMate.CustomerName = m.CustomerName;
                            outMate.ReturnNum = m.ReturnNum;
                        }
                    }
                    // One save writes the header edits, deletions and inserts together;
                    // SaveChanges returns the number of rows written, never negative, so the
                    // result is true whenever no exception is thrown.
                    return db.SaveChanges()>=0;
                }
            }
            catch 
            {

                throw;
            }
        }

        /// <summary>
        /// 判断合同对应是否有出库记录
        /// </summary>
        /// <param name="no">合同编号</param>
        /// <returns></returns>
        public bool IsHaveOutStorageOfContract(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Finds an outbound order carrying this number; none means false.
                    var deviceout = db.DeviceOutStorages.FirstOrDefault(o => o.No == no);
                    if (deviceout == null)
                    {
                        return false;
                    }
                    // True when another outbound order points to the found one through
                    // OutStorageId, that is, when the found order has at least one dependent
                    // outbound record.
                    return db.DeviceOutStorages.FirstOrDefault(s => s.OutStorageId == deviceout.Id) == null ? false : true; ;
                }
            }
            catch
            {

                throw;
            }
        }
    }
}
