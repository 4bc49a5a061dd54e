/*
 * Reads one stock record from the SYLEROCarManagerEntities context and maps it into a StockInfo,
 * looking it up either by the stock row's own Id or by its DeviceId. Each method opens and
 * disposes its own context and runs one inner-joined LINQ query that FirstOrDefault materializes.
 * Null counts and ids become 0, and an empty StockInfo is returned instead of null when nothing
 * matches. The two lookups differ in FactoryName: the Id lookup resolves it through the factory
 * table, while the device lookup returns the stored column.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : SYLERO.CarManager.ServiceHost.IService.IStockService
    {
        /// <summary>
        /// 获取盘库单详情及当前库存详情
        /// </summary>
        public StockInfo GetStorageById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // This composable query does not run yet; it is merged with the next one and
                    // sent to the database as a single query. The stock's FactoryName column is
                    // matched against FactoryNo, so it holds a factory number, and the readable
                    // name comes from the factory row.
                    var query = (from d in db.DeviceStocks
                                  join f in db.FactoryInfoes on d.FactoryName equals f.FactoryNo
                                  select new { d, FactoryName = f.FactoryName });

                    // Both joins are inner joins, so a stock row whose factory number or TypeId
                    // has no match yields no result and falls through to the empty StockInfo even
                    // though the row exists.
                    var result = (from o in query
                                  join t in db.DeviceTypes on o.d.TypeId equals t.Id
                                  where o.d.Id == id
                                  select new
                                  {
                                      DeviceId = o.d.DeviceId,
                                      DeviceCode = o.d.DeviceCode,
                                      DeviceName = o.d.DeviceName,
                                      FactoryName = o.FactoryName,
                                      Id = o.d.Id,
                                      InNum = o.d.InNum,
                                      InventoryNum = o.d.InventoryNum,
                                      ModelName = o.d.ModelName,
                                      Num = o.d.Num,
                                      OutNum = o.d.OutNum,
                                      TypeId = o.d.TypeId,
                                      Unit = o.d.Unit,
                                      TypeName = t.TypeName
                                  }).FirstOrDefault();
                    // Null here means no row survived the Id filter and both joins.
                    if (result != null)
                    {
                        // Nullable numeric columns collapse to 0, so a caller cannot tell a stored
                        // 0 from a missing value; for example, InNum null and OutNum 5 come back
                        // as 0 and 5.
                        return new StockInfo
                        {
                            DeviceId = result.DeviceId ?? 0,
                            DeviceCode = result.DeviceCode,
                            DeviceName = result.DeviceName,
                            FactoryName = result.FactoryName,
                            Id = result.Id,
                            InNum = result.InNum ?? 0,
                            InventoryNum = result.InventoryNum ?? 0,
                            ModelName = result.ModelName,
                            Num = result.Num ?? 0,
                            OutNum = result.OutNum ?? 0,
                            TypeId = result.TypeId ?? 0,
                            TypeName = result.TypeName,
                            Unit = result.Unit
                        };
                    }
                    else
                    {
                        // This is returned instead of null, so callers must check a field such as
                        // Id, which defaults to 0, to detect a miss.
                        return new StockInfo();
                    }
                }
            }
            catch
            {
                // This rethrows the original exception with its stack trace, without logging or
                // wrapping it.
                throw;
            }
        }

        /// <summary>
        /// 根据设备Id获取库存
        /// </summary>
        public StockInfo GetStorageByDevieId(int deviceId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Only the type table is joined here, so a missing factory does not hide the
                    // row, and FactoryName is the raw stored column (the factory number
                    // GetStorageById uses as a join key) rather than a resolved name. Nothing
                    // orders the rows, so if several stock rows share a DeviceId, the database
                    // decides which one FirstOrDefault picks.
                    var result = (from d in db.DeviceStocks
                                  join t in db.DeviceTypes on d.TypeId equals t.Id
                                  where d.DeviceId == deviceId
                                  select new
                                  {
                                      DeviceId = d.DeviceId,
                                      DeviceCode = d.DeviceCode,
                                      DeviceName = d.DeviceName,
                                      FactoryName = d.FactoryName,
                                      Id = d.Id,
                                      InNum = d.InNum,
                                      InventoryNum = d.InventoryNum,
                                      ModelName = d.ModelName,
                                      Num = d.Num,
                                      OutNum = d.OutNum,
                                      TypeId = d.TypeId,
                                      Unit = d.Unit,
                                      TypeName = t.TypeName
                                  }).FirstOrDefault();
                    if (result != null)
                    {
                        // This uses the same null-to-zero mapping as GetStorageById.
                        return new StockInfo
                        {
                            DeviceId = result.DeviceId ?? 0,
                            DeviceCode = result.DeviceCode,
                            DeviceName = result.DeviceName,
                            FactoryName = result.FactoryName,
                            Id = result.Id,
                            InNum = result.InNum ?? 0,
                            InventoryNum = result.InventoryNum ?? 0,
                            ModelName = result.ModelName,
                            Num = result.Num ?? 0,
                            OutNum = result.OutNum ?? 0,
                            TypeId = result.TypeId ?? 0,
                            TypeName = result.TypeName,
                            Unit = result.Unit
                        };
                    }
                    else
                    {
                        // An unknown device, or one whose TypeId has no matching type row, gets
                        // this empty StockInfo.
                        return new StockInfo();
                    }
                }
            }
            catch
            {
                throw;
            }
        }


    }
}
