/*
 * Two overloads return one page of device stock rows from an Entity Framework context, together
 * with the count of matching rows before paging. Each overload filters the rows, counts them,
 * orders them by descending Id and takes one page, where the page index starts at 1. Each row on
 * the page becomes a StockInfo, and its storage positions are attached from
 * PositionOfDeviceStores. One list of all DeviceInfoes, loaded once per call, is shared by every
 * position conversion. The first overload matches fields exactly against a StockInfo template; the
 * second either filters by type id or searches for a substring across several columns.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {

        /// <summary>
        /// 获取库存列表(分页)
        /// </summary>
        public IEnumerable<StockInfo> GetStoragesByPage(int pageIndex, int pageSize, StockInfo model, out int totle)
        {
            try
            {
                var results = new List<StockInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    totle = db.DeviceStocks.Count();
                    // This is an inner join of the stock's FactoryName column to
                    // FactoryInfoes.FactoryNo, so a stock whose stored value matches no factory
                    // number is left out, and the displayed FactoryName comes from the factory
                    // table.
                    var query = from d in db.DeviceStocks
                                join f in db.FactoryInfoes on d.FactoryName equals f.FactoryNo
                                select new { d, f.FactoryName };
                    // This is also an inner join, so stocks whose TypeId has no DeviceTypes row
                    // are excluded.
                    var query1 = from d in query
                                 join t in db.DeviceTypes on d.d.TypeId equals t.Id
                                 select new { d.d, d.FactoryName, t.TypeName };
                    query1 = query1.Where(o => o.d.Id > 0);
                    if (query1 == null)
                    {
                        return new List<StockInfo>();
                    }
                    // Each non-empty string field adds an exact-equality filter, and null or empty
                    // means no filter; FactoryName is compared with the factory table's name, not
                    // the stock column.
                    if (!string.IsNullOrEmpty(model.DeviceCode))
                        query1 = query1.Where(s => s.d.DeviceCode == model.DeviceCode);
                    if (!string.IsNullOrEmpty(model.DeviceName))
                        query1 = query1.Where(s => s.d.DeviceName == model.DeviceName);
                    if (!string.IsNullOrEmpty(model.FactoryName))
                        query1 = query1.Where(s => s.FactoryName == model.FactoryName);
                    if (!string.IsNullOrEmpty(model.ModelName))
                        query1 = query1.Where(s => s.d.ModelName == model.ModelName);
                    if (!string.IsNullOrEmpty(model.TypeName))
                        query1 = query1.Where(s => s.TypeName == model.TypeName);
                    if (!string.IsNullOrEmpty(model.Unit))
                        query1 = query1.Where(s => s.d.Unit == model.Unit);
                    // Numeric fields use -1 to mean "ignore", so a caller must set each unused one
                    // to -1, because 0 filters for rows equal to zero.
                    if (model.InNum != -1)
                        query1 = query1.Where(s => s.d.InNum == model.InNum);
                    if (model.InventoryNum != -1)
                        query1 = query1.Where(s => s.d.InventoryNum == model.InventoryNum);
                    if (model.Num != -1)
                        query1 = query1.Where(s => s.d.Num == model.Num);
                    if (model.OutNum != -1)
                        query1 = query1.Where(s => s.d.OutNum == model.OutNum);
                    // The total is counted after filtering but before paging, so the caller can
                    // work out the number of pages.
                    totle = query1.Count();
                    // For example, pageIndex 3 with pageSize 20 skips 40 rows and returns rows 41
                    // to 60 by descending Id.
                    query1 = query1.OrderByDescending(s => s.d.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    var devices = db.DeviceInfoes.ToList();
                    // Enumerating query1 here runs the paged query; each row then triggers its own
                    // positions query inside the loop.
                    foreach (var item in query1)
                    {
                        // Nullable numeric columns are mapped to 0 when they hold null.
                        var stock = new StockInfo
                        {
                            DeviceId = item.d.DeviceId == null ? 0 : (int)item.d.DeviceId,
                            DeviceCode = item.d.DeviceCode,
                            DeviceName = item.d.DeviceName,
                            FactoryName = item.FactoryName,
                            Id = item.d.Id,
                            InNum = item.d.InNum == null ? 0 : (int)item.d.InNum,
                            InventoryNum = item.d.InventoryNum == null ? 0 : (int)item.d.InventoryNum,
                            ModelName = item.d.ModelName,
                            Num = item.d.Num == null ? 0 : (int)item.d.Num,
                            OutNum = item.d.OutNum == null ? 0 : (int)item.d.OutNum,
                            TypeId = item.d.TypeId == null ? 0 : (int)item.d.TypeId,
                            TypeName = item.TypeName,
                            Unit = item.d.Unit,
                        };
                        // Positions are appended with a trailing comma, so if Loaction starts null
                        // or empty, positions A1 and B2 give "A1,B2,"; each position also becomes
                        // a detail entry, which needs 库存明细 to be non-null.
                        foreach (var p in db.PositionOfDeviceStores.Where(p => p.DeviceStockId == stock.Id))
                        {
                            stock.Loaction += p.Position + ",";
                            stock.库存明细.Add(ConverToPositionOfDeviceStoreInfo(p, devices));
                        }
                        results.Add(stock);
                    }
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 获取器件库存分页列表
        /// </summary>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">每页显示条数</param>
        public IEnumerable<StockInfo> GetStoragesByPage(int pageIndex, int pageSize, int deviceTypeId, string key, out int totle)
        {
            try
            {
                var results = new List<StockInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // A non-zero deviceTypeId selects the type filter and ignores key; zero
                    // selects the keyword search.
                    if (deviceTypeId != 0)
                    {
                        // The join to DeviceInfoes brings in IsDelete; stocks without a matching
                        // device are dropped, and so are rows whose IsDelete is 1.
                        var query = from s in db.DeviceStocks
                                    join d in db.DeviceInfoes on s.DeviceId equals d.Id
                                    select new { s, d.IsDelete };
                        query = query.Where(s => s.s.Id > 0 && s.IsDelete != 1);
                        query = query.Where(s => s.s.TypeId == deviceTypeId);
                        totle = query.Count();
                        query = query.OrderByDescending(s => s.s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                        var devices = db.DeviceInfoes.ToList();
                        // ToList loads the page into memory before the per-row position queries
                        // run on the same context.
                        query.ToList().ForEach(s =>
                        {
                            var stockInfo = ConvertToStockInfo(s.s);
                            foreach (var p in db.PositionOfDeviceStores.Where(p => p.DeviceStockId == stockInfo.Id))
                            {
                                stockInfo.Loaction += p.Position + ",";
                                stockInfo.库存明细.Add(ConverToPositionOfDeviceStoreInfo(p, devices));
                            }
                            results.Add(stockInfo);
                        });
                    }
                    else
                    {
                        // A null key becomes "", and Contains("") is then true for any non-null
                        // column, so all stocks with a matching type are listed.
                        if (string.IsNullOrEmpty(key))
                            key = "";
                        // The join to DeviceTypes lets the search match the type name; this branch
                        // has no IsDelete filter.
                        var query = from s in db.DeviceStocks
                                    join d in db.DeviceTypes on s.TypeId equals d.Id
                                    select new { s, d };
                        // A row is kept if key occurs in any of the six columns, here using the
                        // stock's own FactoryName column.
                        query = query.Where(s => s.s.DeviceCode.Contains(key) || s.s.DeviceName.Contains(key) || s.s.ModelName.Contains(key) || s.s.Unit.Contains(key) || s.s.FactoryName.Contains(key) || s.d.TypeName.Contains(key));
                        totle = query.Count();
                        query = query.OrderByDescending(s => s.s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                        var devices = db.DeviceInfoes.ToList();
                        query.ToList().ForEach(s =>
                        {
                            var stockInfo = ConvertToStockInfo(s.s);
                            foreach (var p in db.PositionOfDeviceStores.Where(p => p.DeviceStockId == stockInfo.Id))
                            {
                                stockInfo.Loaction += p.Position + ",";
                                stockInfo.库存明细.Add(ConverToPositionOfDeviceStoreInfo(p, devices));
                            }
                            results.Add(stockInfo);
                        });
                    }
                    // If no rows match, the list is empty and totle is 0.
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
