/*
 * Stores and reads per-device stock extension rows for inbound stock, and loads inbound stock
 * records together with their attached files. Each method opens its own database context in a
 * using block, so no state is shared between calls and every save happens before the context is
 * disposed. Booleans on the model are stored as 1/0 integers and read back by comparing to 1,
 * while nullable ids and price read back as 0 when null. The two inbound lookups differ only in
 * matching by id or by number; both pass the row and whole lookup tables to ConverToInStorageInfo,
 * then append file rows to the result.
 */
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IService.IStockService
    {
        #region 运营商 入库扩展
        public int AddDeviceStockExtend(ResDeviceStockExtend model)
        {
            // The catch only rethrows, so callers get the original exception and stack trace
            // unchanged.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var extend = db.DeviceStockExtends.Add(new DeviceStockExtend()
                    {
                        DeviceId = model.DeviceId,
                        InStorageId = model.InStorageId,
                        IsOutStock = model.IsOutStock ? 1 : 0,
                        InMaterialInfoId = model.InMaterialInfoId,
                        IsScrap = model.IsScrap ? 1 : 0,
                        ProjectId = model.ProjectId,
                        DeviceCode = model.DeviceCode,
                        FactoryId = model.FactoryId,
                        Price = model.Price,

                    });
                    // The new row's Id is read after the save, which fills it in; 0 is returned
                    // only when the save reports no rows written.
                    if (db.SaveChanges() > 0)
                    {
                        return extend.Id;
                    }
                    else { return 0; }
                }
            }
            catch { throw; }
        }

        public int ModifyDeviceStockExtend(ResDeviceStockExtend model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Every field below is overwritten from the model, so the caller must send the
                    // whole record, not just the fields that changed.
                    var extend = db.DeviceStockExtends.FirstOrDefault(d => d.Id == model.Id);
                    if (extend == null)
                    { return 0; }
                    extend.DeviceId = model.DeviceId;
                    extend.InMaterialInfoId = model.InMaterialInfoId;
                    extend.InStorageId = model.InStorageId;
                    extend.IsOutStock = model.IsOutStock ? 1 : 0;
                    extend.ProjectId = model.ProjectId;
                    extend.IsScrap = model.IsScrap ? 1 : 0;
                    extend.Price = model.Price;
                    extend.FactoryId = model.FactoryId;
                    extend.DeviceCode = model.DeviceCode;
                    if (db.SaveChanges() > 0)
                    {
                        // Zero means no row matched or nothing changed, since an update
                        // that writes the same values may save no rows.
                        return extend.Id;
                    }
                    else { return 0; }
                }
            }
            catch { throw; }
        }

        public IEnumerable<ResDeviceStockExtend> GetResDeviceStockExtendByInMaterialInfoId(int inMaterialInfoId)
        {
            try
            {
                List<ResDeviceStockExtend> list = new List<ResDeviceStockExtend>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // This query is deferred and runs when the foreach starts, which is still
                    // inside the open context.
                    var infoes = db.DeviceStockExtends.Where(u => u.InMaterialInfoId == inMaterialInfoId);
                    // The id must match an existing material row whose inbound record exists,
                    // since InMaterial and instor are read below without null checks.
                    var InMaterial = db.InMaterialInfoes.FirstOrDefault(s => s.Id == inMaterialInfoId);
                    var instor = db.DeviceInStorages.FirstOrDefault(s => s.Id == InMaterial.InStorageId);
                    // The staff names are looked up once per call, so every item in the list
                    // carries the same inbound person and stock keeper.
                    var inperson = db.StaffInfoes.FirstOrDefault(s => s.Id == instor.InPersonId);
                    var stockperson = db.StaffInfoes.FirstOrDefault(s => s.Id == instor.StockPersonId);
                    foreach (var item in infoes)
                    {
                        // Runs one factory query per item; a null FactoryId is looked up as 0, and
                        // if no factory has Id 0 the name and number come out as empty strings.
                        var factory = db.FactoryInfoes.FirstOrDefault(f => f.Id == (item.FactoryId == null ? 0 : item.FactoryId));
                        list.Add(new ResDeviceStockExtend()
                        {
                            DeviceId = item.DeviceId.HasValue ? item.DeviceId.Value : 0,
                            Id = item.Id,
                            InMaterialInfoId = item.InMaterialInfoId.HasValue ? item.InMaterialInfoId.Value : 0,
                            InStorageId = item.InStorageId.HasValue ? item.InStorageId.Value : 0,
                            IsOutStock = item.IsOutStock == 1 ? true : false,
                            ProjectId = item.ProjectId.HasValue ? item.ProjectId.Value : 0,
                            IsScrap = item.IsScrap == 1 ? true : false,
                            DeviceCode = item.DeviceCode,
                            FactoryId = item.FactoryId.HasValue ? item.FactoryId.Value : 0,
                            Price = item.Price.HasValue ? item.Price.Value : 0,
                            FactoryName = factory == null ? "" : factory.FactoryName,
                            FactoryNo = factory == null ? "" : factory.FactoryNo,
                            InPersonName = inperson == null ? "" : inperson.Name,
                            KuguanName = stockperson == null ? "" : stockperson.Name,
                            PurchaseName = instor.PurchaseName,
                        });
                    }
                    // Returns an empty list when no extension rows carry this material id.
                    return list;
                }
            }
            catch { throw; }
        }
        #endregion

        #region 获取运营商入库信息
        public InStorageInfo GetInStorageById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var inStorageInfo = db.DeviceInStorages.FirstOrDefault(u => u.Id == id);
                    // Each ToList loads every row of its table into memory on every call, so the
                    // cost grows with table size rather than with this one record.
                    var result = ConverToInStorageInfo(inStorageInfo, db.StaffInfoes.ToList(), db.UserInfoes.ToList(), db.DeviceTypes.ToList(), db.PositionOfInMaterialInfoes.ToList(), db.DeviceInfoes.ToList(),db.ProductionInfoes.ToList());
                    // AddRange enumerates this query at once, so the files are read before the
                    // context is disposed; result must not be null here because its Id is read.
                    var instoreFile = db.InStorageFiles.Where(f => f.InStorageId == result.Id);
                    result.InStorageFileInfos.AddRange(instoreFile);
                    return result;
                }
            }
            catch { throw; }
        }

        public InStorageInfo GetInStorageByNo(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // If several records share a number, FirstOrDefault takes one of them with no
                    // order given, so which one is returned is not fixed.
                    var inStorageInfo = db.DeviceInStorages.FirstOrDefault(u => u.No == no);
                    var result = ConverToInStorageInfo(inStorageInfo, db.StaffInfoes.ToList(), db.UserInfoes.ToList(), db.DeviceTypes.ToList(), db.PositionOfInMaterialInfoes.ToList(), db.DeviceInfoes.ToList(),db.ProductionInfoes.ToList());
                    var instoreFile = db.InStorageFiles.Where(f => f.InStorageId == result.Id);
                    result.InStorageFileInfos.AddRange(instoreFile);
                    return result;
                }
            }
            catch { throw; }
        }
        #endregion
    }
}
