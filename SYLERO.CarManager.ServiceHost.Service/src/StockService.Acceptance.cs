/*
 * Serves accepted materials, meaning inbound lines whose inbound order is in one of the states
 * picked by AcceptedInStorages. Both public methods filter in the database and pass the matching
 * order headers and line Ids to ConverToAcceptanceMaterials. That method converts each whole order
 * through ConverToInStorageInfo and returns only the requested lines, in the requested order. One
 * context per call serves both the query and the conversion.
 */
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using Material = SYLERO.CarManager.ServiceHost.Model.Material;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 已验收物资：已质检的入库单（质检状态，或CheckedStock计入库存的4、6、7、-2、-3）中的物资
    /// </summary>
    public partial class StockService : IStockService
    {
        /// <summary>
        /// 分页查询所有已验收物资及其入库明细，每个查询条件须出现在入库单号、物资编号、名称或型号中
        /// </summary>
        public IEnumerable<Material> GetAcceptancePlanDeviceInfosPages(List<object> searchConditions, int pageIndex, int pageSize, out int total)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The join removes lines without an order and lines whose order is not
                    // accepted; the query stays an IQueryable so the later filters and paging run
                    // in SQL.
                    var query = from m in db.InMaterialInfoes
                                join s in AcceptedInStorages(db) on m.InStorageId equals (int?)s.Id
                                select new { m, s };
                    // A null list means no filtering. Each non-empty condition adds its own Where,
                    // so conditions are ANDed while each may hit any of the four fields. For
                    // example, "A12" and "pump" require a row containing "A12" somewhere and
                    // "pump" somewhere.
                    if (searchConditions != null)
                    {
                        foreach (var condition in searchConditions)
                        {
                            // ToString lets non-string conditions match by their text; null or
                            // empty conditions are skipped.
                            string key = condition == null ? "" : condition.ToString();
                            if (!string.IsNullOrEmpty(key))
                            {
                                // key is declared inside the loop, so each Where closure captures
                                // its own value.
                                query = query.Where(q => q.s.No.Contains(key) || q.m.DeviceNo.Contains(key) || q.m.DeviceName.Contains(key) || q.m.ModelName.Contains(key));
                            }
                        }
                    }
                    // The total counts the filtered rows before paging.
                    total = query.Count();
                    // Newest lines come first by line Id, with a 1-based page: pageIndex 2 and
                    // pageSize 10 skip 10 rows.
                    var page = query.OrderByDescending(q => q.m.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    // Order entities are identity-resolved by the tracking context, so Distinct
                    // converts an order only once even when several of its lines are on the page.
                    // The Id list keeps the page order.
                    return ConverToAcceptanceMaterials(db, page.Select(q => q.s).Distinct().ToList(), page.Select(q => q.m.Id).ToList());
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据入库物资Id获取已验收物资及其入库明细，未验收或不存在时为null
        /// </summary>
        public Material GetAcceptanceEntityById(int acceptanceDeviceId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The same accepted-order join narrowed to one line Id; an empty result means
                    // the line is missing or its order is not yet accepted.
                    var inStorages = (from m in db.InMaterialInfoes
                                      join s in AcceptedInStorages(db) on m.InStorageId equals (int?)s.Id
                                      where m.Id == acceptanceDeviceId
                                      select s).ToList();
                    if (inStorages.Count == 0)
                    {
                        return null;
                    }
                    // Only this Id is requested, so the first element is that material.
                    return ConverToAcceptanceMaterials(db, inStorages, new List<int> { acceptanceDeviceId }).FirstOrDefault();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 已质检的入库单
        /// </summary>
        private static IQueryable<DeviceInStorage> AcceptedInStorages(SYLEROCarManagerEntities db)
        {
            // Returns an IQueryable so the state filter composes into the caller's join and is
            // evaluated in SQL.
            return db.DeviceInStorages.Where(s => s.Statue == (int)StatueType.Quality || s.Statue == (int)StatueType.Storage || s.Statue == 6 || s.Statue == 7 || s.Statue == -2 || s.Statue == -3);
        }

        /// <summary>
        /// 按入库单转换后取出指定Id的物资，顺序同materialIds
        /// </summary>
        private List<Material> ConverToAcceptanceMaterials(SYLEROCarManagerEntities db, List<DeviceInStorage> inStorages, List<int> materialIds)
        {
            // Lookup tables are loaded whole, once per call, and shared by every order conversion,
            // which avoids a query per line.
            var staffs = db.StaffInfoes.ToList();
            var users = db.UserInfoes.ToList();
            var types = db.DeviceTypes.ToList();
            var positions = db.PositionOfInMaterialInfoes.ToList();
            var devices = db.DeviceInfoes.ToList();
            var productions = db.ProductionInfoes.ToList();
            // Each order is converted in full, and all its materials are flattened, including
            // lines that were not requested.
            var materials = inStorages.SelectMany(s => ConverToInStorageInfo(s, staffs, users, types, positions, devices, productions).Materials).ToList();
            // Results follow materialIds order. First throws InvalidOperationException when an Id
            // is not among the converted materials.
            return materialIds.Select(id => materials.First(m => m.Id == id)).ToList();
        }
    }
}
