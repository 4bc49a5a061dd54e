/*
 * Saves and deletes DeviceStock rows, each call working in its own context. EditStockInfo inserts
 * when the model Id is 0 and otherwise updates, then writes the stored Id back into the model.
 * DeleteStockById queues the stock's position rows and the stock itself, then commits them with a
 * single SaveChanges.
 */
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {
        /// <summary>
        /// 保存库存信息：Id为0时新增，否则修改；新增后model.Id为新库存Id
        /// </summary>
        public bool EditStockInfo(StockInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    DeviceStock stock;
                    // For a new entity, adding it before the fields are set is fine, because
                    // values are read from the tracked entity at SaveChanges.
                    if (model.Id == 0)
                    {
                        stock = new DeviceStock();
                        db.DeviceStocks.Add(stock);
                    }
                    else
                    {
                        // A non-zero Id that is not found returns false without inserting
                        // anything.
                        stock = db.DeviceStocks.FirstOrDefault(s => s.Id == model.Id);
                        if (stock == null)
                        {
                            return false;
                        }
                    }
                    // All eleven fields are overwritten on both paths, so an update must carry
                    // complete values; a null in the model is written as null.
                    stock.DeviceId = model.DeviceId;
                    stock.DeviceCode = model.DeviceCode;
                    stock.DeviceName = model.DeviceName;
                    stock.FactoryName = model.FactoryName;
                    stock.InNum = model.InNum;
                    stock.InventoryNum = model.InventoryNum;
                    stock.ModelName = model.ModelName;
                    stock.Num = model.Num;
                    stock.OutNum = model.OutNum;
                    stock.TypeId = model.TypeId;
                    stock.Unit = model.Unit;
                    // Any successful save returns true, even when an unchanged update writes 0
                    // rows; exceptions propagate instead of returning false.
                    bool result = db.SaveChanges() >= 0;
                    // After SaveChanges the generated key is set on a newly added entity, so the
                    // caller receives the new Id; on update the Id is unchanged.
                    model.Id = stock.Id;
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据Id删除库存及其库位
        /// </summary>
        public bool DeleteStockById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var stock = db.DeviceStocks.FirstOrDefault(s => s.Id == id);
                    if (stock == null)
                    {
                        return false;
                    }
                    // Position rows that reference the stock are queued for removal in the same
                    // SaveChanges as the stock row.
                    db.PositionOfDeviceStores.RemoveRange(db.PositionOfDeviceStores.Where(p => p.DeviceStockId == id));
                    db.DeviceStocks.Remove(stock);
                    // At least the stock row is deleted, so a successful delete returns true.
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
