/*
 * Reconciles device stock counts and keeps the records for storage positions and receipt
 * attachments. A device's expected stock is the sum of its receipt lines in counted receipts,
 * minus the sum of its issue lines in counted issues. A receipt or issue counts when its Statue is
 * from 4 up to but not including 8, except 5. GetErroeStock reports stock rows that differ from
 * this total, and CorrectErroeStock writes the totals back and adds missing stock rows. Both match
 * lines to stock by DeviceId, which SetDeviceID fills from the device number fields. Every method
 * opens and disposes its own SYLEROCarManagerEntities context, so no tracked state is shared
 * between calls.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Transactions;
using System.Data.Entity;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;


namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 库存管理服务
    /// </summary>
    public partial class StockService : IService.IStockService
    {
        /// <summary>
        /// 库存检测
        /// </summary>
        public IEnumerable<object> GetErroeStock()
        {
            var nums = new List<object>();
            // Any failure is swallowed, including a null Num read through .Value, and the list
            // gathered so far is returned. A partial or empty result therefore does not prove the
            // stock is correct.
            try
            {
                using (var container = new SYLEROCarManagerEntities())
                {
                    // These stay unexecuted queries, so each FirstOrDefault against them below
                    // sends its own database query for each line, and the cost grows with the
                    // number of receipt and issue lines.
                    var inStorages = container.DeviceInStorages.Where(devout => devout.Statue >= 4 &&
                        devout.Statue < 8 && devout.Statue != 5);
                    var outStorages = container.DeviceOutStorages.Where(devout => devout.Statue >= 4 && devout.Statue < 8
                        && devout.Statue != 5);
                    foreach (var s in container.DeviceStocks)
                    {
                        var inNums = 0;
                        foreach (var i in container.InMaterialInfoes.Where(i => i.DeviceId == s.DeviceId))
                        {
                            if (inStorages.FirstOrDefault(ci => ci.Id == i.InStorageId) != null)
                            {
                                inNums += i.Num.Value;
                            }
                        }
                        var outNum = 0;
                        foreach (var o in container.OutMaterials.Where(o => o.DeviceId == s.DeviceId))
                        {
                            if (outStorages.FirstOrDefault(co => co.Id == o.OutStorageId) != null)
                            {
                                outNum += o.Num.Value;
                            }
                        }
                        // For example, receipt lines of 10 and 5 in counted receipts and one
                        // counted issue line of 3 give 12. A stock Num of 10 is then reported with
                        // StockNum 10 and MeterialNum 12. A row with null Num differs from any
                        // total and is always reported.
                        if (s.Num != (inNums - outNum))
                        {
                            nums.Add(new { Code = s.DeviceCode, StockNum = s.Num, MeterialNum = inNums - outNum });
                        }
                    }
                }
            }
            catch
            {
            }
            return nums;
        }
        /// <summary>
        /// 纠错库存
        /// </summary>
        public bool CorrectErroeStock()
        {
            // Any exception returns false, and the context is disposed without saving, so none of
            // the changes below are written.
            try
            {
                using (var container = new SYLEROCarManagerEntities())
                {
                    var inStorages = container.DeviceInStorages.Where(devout => devout.Statue >= 4 &&
                        devout.Statue < 8 && devout.Statue != 5);
                    var outStorages = container.DeviceOutStorages.Where(devout => devout.Statue >= 4 && devout.Statue < 8
                        && devout.Statue != 5);
                    // First pass: the totals are computed the same way as in GetErroeStock, but
                    // each tracked stock row that differs is overwritten in place instead of being
                    // reported.
                    foreach (var s in container.DeviceStocks)
                    {
                        var inNums = 0;
                        foreach (var i in container.InMaterialInfoes.Where(i => i.DeviceId == s.DeviceId))
                        {
                            if (inStorages.FirstOrDefault(ci => ci.Id == i.InStorageId) != null)
                            {
                                inNums += i.Num.Value;
                            }
                        }
                        var outNum = 0;
                        foreach (var o in container.OutMaterials.Where(o => o.DeviceId == s.DeviceId))
                        {
                            if (outStorages.FirstOrDefault(co => co.Id == o.OutStorageId) != null)
                            {
                                outNum += o.Num.Value;
                            }
                        }
                        // A null Num differs from any total, so such rows also receive the
                        // computed value.
                        if (s.Num != (inNums - outNum))
                        {
                            s.Num = inNums - outNum;
                        }
                    }
                    // Second pass: walks the lines of every counted receipt to create a stock row
                    // for each device that has none.
                    foreach (var instor in inStorages)
                    {
                        foreach (var inmater in instor.InMaterialInfoes)
                        {
                            // A row added in an earlier iteration is not saved yet, so the local
                            // set is searched first to keep one stock row per device.
                            var stock = container.DeviceStocks.Local.FirstOrDefault(s => s.DeviceId == inmater.DeviceId)
                                ?? container.DeviceStocks.FirstOrDefault(s => s.DeviceId == inmater.DeviceId);
                            // The device row is read only to copy FactoryName; an empty string is
                            // used when no device has this id.
                            var device = container.DeviceInfoes.FirstOrDefault(d => d.Id == inmater.DeviceId);
                            if (stock == null)
                            {
                                // The new row takes Num, and OutNum alike, from the device totals
                                // over all counted receipts and issues.
                                var inTotal = container.InMaterialInfoes.Where(i => i.DeviceId == inmater.DeviceId &&
                                    inStorages.Any(ci => ci.Id == i.InStorageId)).Sum(i => i.Num) ?? 0;
                                var outTotal = container.OutMaterials.Where(o => o.DeviceId == inmater.DeviceId &&
                                    outStorages.Any(co => co.Id == o.OutStorageId)).Sum(o => o.Num) ?? 0;
                                container.DeviceStocks.Add(new DeviceStock()
                                {
                                    DeviceId = inmater.DeviceId,
                                    DeviceCode = inmater.DeviceNo,
                                    DeviceName = inmater.DeviceName,
                                    TypeId = inmater.TypeId,
                                    ModelName = inmater.ModelName,
                                    Num = inTotal - outTotal,
                                    OutNum = inTotal - outTotal,
                                    FactoryName = device == null ? "" : device.FactoryName,
                                    Unit = inmater.Unit
                                });
                            }
                        }
                    }
                    // Updates and new rows are saved together. False is also returned when every
                    // stock already matched and no device lacked a row, since there is then
                    // nothing to write.
                    return container.SaveChanges() > 0;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// set device real id
        /// </summary>
        public bool SetDeviceID()
        {
            // Any exception returns false, and no change is saved.
            try
            {
                using (var container = new SYLEROCarManagerEntities())
                {
                    // Receipt lines, issue lines and stock rows are each matched to the first
                    // device whose No equals their number field. A row with no match gets DeviceId
                    // 0.
                    foreach (var i in container.InMaterialInfoes)
                    {
                        var device = container.DeviceInfoes.FirstOrDefault(d => d.No == i.DeviceNo);
                        i.DeviceId = device == null ? 0 : device.Id;
                    }
                    foreach (var o in container.OutMaterials)
                    {
                        var device = container.DeviceInfoes.FirstOrDefault(d => d.No == o.DeviceNo);
                        o.DeviceId = device == null ? 0 : device.Id;
                    }
                    foreach (var s in container.DeviceStocks)
                    {
                        var device = container.DeviceInfoes.FirstOrDefault(d => d.No == s.DeviceCode);
                        s.DeviceId = device == null ? 0 : device.Id;
                    }
                    // True when the save writes at least one row.
                    return container.SaveChanges() > 0 ? true : false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 获取所有的入库的设备
        /// </summary>
        public IEnumerable<StockInfo> GetAllStockHaveNums()
        {
            try
            {
                var result = new List<StockInfo>();
                using (var container = new SYLEROCarManagerEntities())
                {
                    // This is an inner join, so stock rows whose DeviceId matches no device are
                    // left out, for example those set to 0 by SetDeviceID.
                    var datas = from s in container.DeviceStocks join d in container.DeviceInfoes on s.DeviceId equals d.Id select new { d, s };
                    foreach (var data in datas)
                    {
                        // Num.Value throws for a stock row with null Num, and the exception
                        // reaches the caller.
                        result.Add(new StockInfo()
                        {
                            DeviceId = data.d.Id,
                            Describe = data.d.Describe,
                            DeviceCode = data.d.No,
                            DeviceName = data.d.Name,
                            ModelName = data.d.Model,
                            FactoryName = data.d.FactoryName,
                            Id = data.s.Id,
                            Num = data.s.Num.Value,
                            Brand = data.d.Brand
                        });
                    }
                    // The sort runs in memory over the finished list, so the result stays usable
                    // after the context is disposed.
                    return result.OrderBy(s => s.DeviceName);
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// 保存库存库位信息
        /// </summary>
        public int AddPostionOfStockInfo(PositionOfDeviceStoreInfo model)
        {
            try
            {
                using (var entity = new SYLEROCarManagerEntities())
                {
                    // Exceptions from the conversion or the save reach the caller. The method
                    // returns 0 only when the save reports no written rows.
                    var position = entity.PositionOfDeviceStores.Add(ConverToPositionOfDeviceStore(model));
                    if (entity.SaveChanges() > 0)
                    {
                        // Returns the key of the added row.
                        return position.Id;
                    }
                    return 0;
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// 修改库存库位信息
        /// </summary>
        public bool ModifyPostionOfStockInfo(PositionOfDeviceStoreInfo model)
        {
            try
            {
                using (var entity = new SYLEROCarManagerEntities())
                {
                    // The row is loaded and tracked, so only the fields copied below are updated.
                    // Id serves only as the lookup key and is left unchanged.
                    var storageModel = entity.PositionOfDeviceStores.FirstOrDefault(p => p.Id == model.Id);
                    if (storageModel == null)
                    {
                        return false;
                    }
                    storageModel.DeviceCode = model.DeviceCode;
                    storageModel.DeviceId = model.DeviceId;
                    storageModel.DeviceStockId = model.DeviceStockId;
                    storageModel.Extend = model.Extend;
                    storageModel.ExtendEx = model.ExtendEx;
                    storageModel.Num = model.Num;
                    storageModel.Position = model.Position;
                    // Returns true whenever the save does not throw, even if every value was
                    // already equal. False comes only from a missing row.
                    return entity.SaveChanges() >= 0;
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// 删除 实体
        /// </summary>
        public bool DeletePostionOfStockInfo(PositionOfDeviceStoreInfo model)
        {
            try
            {
                using (var entity = new SYLEROCarManagerEntities())
                {
                    // Only model.Id is used. The row is fetched in this context because Remove
                    // needs an entity that this context tracks.
                    var infoModel = entity.PositionOfDeviceStores.FirstOrDefault(p => p.Id == model.Id);
                    if (infoModel == null)
                    {
                        return false;
                    }
                    entity.PositionOfDeviceStores.Remove(infoModel);
                    return entity.SaveChanges() > 0;
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// 获取库存库位信息
        /// </summary>
        public PositionOfDeviceStoreInfo GetPositionOfDeviceStoreInfo(int id)
        {
            try
            {
                using (var entity = new SYLEROCarManagerEntities())
                {
                    var model = entity.PositionOfDeviceStores.FirstOrDefault(p => p.Id == id);
                    // All device rows are loaded and passed to the converter along with the found
                    // row, which is null when no row has this id.
                    return ConverToPositionOfDeviceStoreInfo(model, entity.DeviceInfoes.ToList());
                }
            }
            catch { throw; }
        }
        #region 入库的附件
        /// <summary>
        /// 根据入库记录id获取附件集合
        /// </summary>
        /// <param name="instorageId"></param>
        /// <returns></returns>
        public IEnumerable<InStorageFile> GetInStorageFilesByInstorageId(int instorageId)
        {
            try
            {
                var result = new List<InStorageFile>();
                using (var entity = new SYLEROCarManagerEntities())
                {
                    // ToList runs the query before the context is disposed. An id with no files
                    // gives an empty list.
                    result = entity.InStorageFiles.Where(f => f.InStorageId == instorageId).ToList();
                }
                return result;
            }
            catch { throw; }
        }
        /// <summary>
        /// 添加设备入库附件
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int AddInStorageFile(InStorageFile model)
        {
            try
            {
                using (var entity = new SYLEROCarManagerEntities())
                {
                    // The caller's own object is attached and inserted, not a copy.
                    entity.InStorageFiles.Add(model);
                    // Returns -1 when nothing was saved; otherwise returns the added row's Id.
                    return entity.SaveChanges() > 0 ? model.Id : -1;
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// 删除设备入库附件
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool DeleteInStorageFile(InStorageFile model)
        {
            try
            {
                using (var entity = new SYLEROCarManagerEntities())
                {
                    // As in DeletePostionOfStockInfo, only model.Id is used, and the row is
                    // fetched in this context before Remove.
                    var storageModel = entity.InStorageFiles.FirstOrDefault(f => f.Id == model.Id);
                    entity.InStorageFiles.Remove(storageModel);
                    return entity.SaveChanges() > 0;
                }
            }
            catch { throw; }
        }
        #endregion
    }
}
