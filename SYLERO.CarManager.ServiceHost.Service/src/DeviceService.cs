/*
 * Stores and reads devices, device models and device types through the Entity Framework context,
 * with every public method opening its own SYLEROCarManagerEntities, doing its query or change and
 * disposing it. Device records pass between the ResDeviceInfo transport shape and the DeviceInfo
 * entity through the private converters at the bottom, and reads fill in type and manufacturer
 * names from lists loaded in full. Adding a device also creates its stock row and factory price
 * rows, and modifying a device copies its name, model, unit and type into the stock, in-material
 * and out-material rows. Device types form a tree through ParentId, which GetChildrens walks for
 * deletes and moves, and the methods that add, delete or modify a type also update the shared
 * Common.Session.Instance.AllDeviceTypes list. Every catch block rethrows, so database errors
 * reach the caller unchanged.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// No context or tracked entity is kept between calls; the only state shared across methods is
    /// the session's device type list.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// The device row is saved on its own first so its generated id can be used as the foreign
        /// key of the stock row and the factory price rows, which a second SaveChanges stores
        /// together. The result is the new id, or -1 when the first save did not report exactly one
        /// written row.
        /// </summary>
        public int AddDeviceInfo(ResDeviceInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var device = db.DeviceInfoes.Add(ConverToDeviceInfo(model));
                    // The added device is the only pending change at this point, so one affected
                    // row means the insert took effect.
                    if (db.SaveChanges() == 1)
                    {
                        // The new id is the one the save above filled in on the added row.
                        int deviceId = device.Id;
                        // Every new device starts with a stock row whose in, out, inventory and
                        // current counts are all zero; DeletDeviceInfo later relies on Num being
                        // zero to allow removal.
                        db.DeviceStocks.Add(new DeviceStock()
                        {
                            DeviceCode = model.No,
                            DeviceId = deviceId,
                            DeviceName = model.Name,
                            ModelName = model.Model,
                            InNum = 0,
                            InventoryNum = 0,
                            Num = 0,
                            OutNum = 0,
                            TypeId = model.TypeId,
                            Unit = model.Unit,
                            FactoryName = model.FactoryName
                        });
                        // DeviceFactoryInfos must not be null, or the foreach throws before the
                        // second save runs, leaving the device stored without its stock row.
                        foreach (var devfc in model.DeviceFactoryInfos)
                        {
                            // The id is written onto the caller's own entries before conversion,
                            // so the caller's list also carries the new device id afterwards.
                            devfc.DeviceId = deviceId;
                            db.DeviceFactoryInfoes.Add(ConverToDeviceFactoryInfo(devfc));
                        }
                        db.SaveChanges();
                        return deviceId;
                    }
                    return -1;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The caller's entity is added as it is, without conversion, and true means exactly one
        /// row was written.
        /// </summary>
        public bool AddDeviceModel(DeviceModel model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    db.DeviceModels.Add(model);
                    return db.SaveChanges() == 1;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the new type id, or -1 when the save wrote nothing.
        /// </summary>
        public int AddDeviceType(DeviceType model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    db.DeviceTypes.Add(model);
                    if (db.SaveChanges() > 0)
                    {
                        // The new type's id is the one the save filled in on the model.
                        int resulet = model.Id;

                        // The row read back by id is appended to the cached type list so it
                        // includes the new type without reloading every type.
                        Common.Session.Instance.AllDeviceTypes.Add(db.DeviceTypes.FirstOrDefault(d => d.Id == resulet));
                        return resulet;
                    }
                    return -1;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Each device gets a soft delete (IsDelete = 1), and a stock row with Num of zero is
        /// removed outright. One device with stock still on hand returns false at once; since
        /// nothing has been saved yet, earlier devices in the same list are not deleted either.
        /// </summary>
        public bool DeletDeviceInfo(List<ResDeviceInfo> models)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    foreach (var model in models)
                    {
                        // Only the first stock row found for the device is checked.
                        var devStock = db.DeviceStocks.FirstOrDefault(s => s.DeviceId == model.Id);
                        if (devStock != null && devStock.Num > 0)
                        {
                            return false;
                        }

                        if (devStock != null && devStock.Num == 0)
                        {
                            db.DeviceStocks.Remove(devStock);
                        }
                        // The device must exist; a missing id leaves device null and the next line
                        // throws.
                        var device = db.DeviceInfoes.FirstOrDefault(dbc => dbc.Id == model.Id);
                        device.IsDelete = 1;
                    }
                    // True when at least one row changed; an empty list saves nothing and gives
                    // false.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Ids that are not found are skipped, but the result compares rows saved with the size of
        /// the whole input. Example: three ids, one missing, two rows removed, SaveChanges returns
        /// 2, so the result is false although two models were deleted. An empty list gives 0 == 0,
        /// which is true.
        /// </summary>
        public bool DeletDeviceModel(List<DeviceModel> models)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<DeviceModel> deviceModels = new List<DeviceModel>();
                    models.ForEach((d) =>
                       {
                           var removeModel = db.DeviceModels.FirstOrDefault(dbc => dbc.Id == d.Id);
                           if (removeModel != null)
                           {
                               deviceModels.Add(removeModel);
                           }
                       });
                    db.DeviceModels.RemoveRange(deviceModels);
                    return db.SaveChanges() == models.Count();
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns every descendant of the type, depth-first: its direct children first, then each
        /// child's own subtree in turn. Example: type 1 with children 2 and 3, where 2 has child 4,
        /// gives [2, 3, 4]. It returns null rather than an empty list when there are no children,
        /// so callers test for null. Each level queries through a new context of its own. A
        /// ParentId cycle would recurse without end, which the check in ModifyDeviceType keeps from
        /// being stored.
        /// </summary>
        private List<DeviceType> GetChildrens(DeviceType deviceType)
        {
            SYLEROCarManagerEntities db = new SYLEROCarManagerEntities();
            List<DeviceType> types = new List<DeviceType>();
            var typelist = db.DeviceTypes.Where(d => d.ParentId == deviceType.Id).ToList();
            if (typelist == null || typelist.Count <= 0)
            {
                return null;
            }
            types.AddRange(typelist);
            foreach (var item in typelist)
            {
                var childTypes = GetChildrens(item);
                if (childTypes != null)
                {
                    types.AddRange(childTypes);
                }
            }
            return types;
        }
        /// <summary>
        /// Works in three passes: it gathers each requested type with all of its descendants,
        /// refuses if any gathered type is still in use, and then removes them all and reloads the
        /// session type list. A requested id that does not exist returns false before anything is
        /// removed.
        /// </summary>
        public bool DeletDeviceType(List<DeviceType> models)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<DeviceType> deltets = new List<DeviceType>();
                    DeviceType deleDevType = null;
                    foreach (var devType in models)
                    {
                        deleDevType = db.DeviceTypes.FirstOrDefault(dbc => dbc.Id == devType.Id);
                        if (deleDevType == null)
                            return false;
                        deltets.Add(deleDevType);
                        var list = GetChildrens(deleDevType);
                        if (list != null)
                        {
                            deltets.AddRange(list);
                        }
                    }
                    foreach (var typ in deltets)
                    {
                        // A type is in use when a stock row with Num above zero points to it,
                        // judged from the first stock row found for that type.
                        var stock = db.DeviceStocks.FirstOrDefault(s => s.TypeId == typ.Id);

                        if (stock != null && stock.Num > 0)
                        {
                            return false;
                        }

                        // No IsDelete filter is applied here, so even a soft-deleted device of the
                        // type blocks the delete.
                        var dev = db.DeviceInfoes.FirstOrDefault(d => d.TypeId == typ.Id);
                        if (dev != null)
                        {
                            return false;
                        }
                    }
                    // The descendants came from GetChildrens' separate contexts, so each type is
                    // fetched again through db to get an instance this context tracks and can mark
                    // for removal.
                    List<DeviceType> deletes = new List<DeviceType>();
                    deltets.ForEach((d) =>
                    {
                        deletes.Add(db.DeviceTypes.FirstOrDefault(dd => dd.Id == d.Id));
                    });
                    db.DeviceTypes.RemoveRange(deletes);
                    // The session list is reloaded after SaveChanges, so it no longer holds the
                    // removed types.
                    bool deleted = db.SaveChanges() > 0;
                    Common.Session.Instance.AllDeviceTypes = db.DeviceTypes.ToList();
                    return deleted;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Type and factory lists are loaded in full for the name lookups, then one
        /// ResDeviceFactoryInfo is added for each price row of the device.
        /// </summary>
        public ResDeviceInfo GetDeviceInfoById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Soft-deleted devices are skipped; with no match the caller gets null.
                    var deviceinfo = db.DeviceInfoes.Where(d => d.IsDelete != 1).FirstOrDefault(c => c.Id == id);
                    if (deviceinfo == null) return null;
                    var result = ConverToResDeviceInfo(deviceinfo, db.DeviceTypes.ToList(), db.FactoryInfoes.ToList());
                    // Each price row's factory name comes from a separate query in
                    // ConverToResDeviceFactoryInfo, one query per row.
                    foreach (var item in db.DeviceFactoryInfoes.Where(df => df.DeviceId == deviceinfo.Id))
                    {
                        result.DeviceFactoryInfos.Add(ConverToResDeviceFactoryInfo(item, result.Name));
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow as GetDeviceInfoById, but matched on the device number; if several active
        /// devices share a number, the first one the database returns is used.
        /// </summary>
        public ResDeviceInfo GetDeviceInfoByNo(string no)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var deviceinfo = db.DeviceInfoes.Where(d => d.IsDelete != 1).FirstOrDefault(c => c.No == no);
                    if (deviceinfo == null) return null;
                    var result = ConverToResDeviceInfo(deviceinfo, db.DeviceTypes.ToList(), db.FactoryInfoes.ToList());
                    foreach (var item in db.DeviceFactoryInfoes.Where(df => df.DeviceId == deviceinfo.Id))
                    {
                        result.DeviceFactoryInfos.Add(ConverToResDeviceFactoryInfo(item, result.Name));
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Name and model must both match exactly; the first active match is used.
        /// </summary>
        public ResDeviceInfo GetDeviceInfoByModelAndName(string model, string name)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var deviceinfo = db.DeviceInfoes.Where(d => d.IsDelete != 1).FirstOrDefault(c => c.Name == name && c.Model == model);
                    if (deviceinfo == null) return null;
                    var result = ConverToResDeviceInfo(deviceinfo, db.DeviceTypes.ToList(), db.FactoryInfoes.ToList());
                    foreach (var item in db.DeviceFactoryInfoes.Where(df => df.DeviceId == deviceinfo.Id))
                    {
                        result.DeviceFactoryInfos.Add(ConverToResDeviceFactoryInfo(item, result.Name));
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when no model has the id.
        /// </summary>
        public DeviceModel GetDeviceModelById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.DeviceModels.FirstOrDefault(c => c.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when no type has the id.
        /// </summary>
        public DeviceType GetDeviceTypeById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.DeviceTypes.FirstOrDefault(c => c.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// pageIndex counts from 1: rows are ordered by Id descending and pageSize * (pageIndex -
        /// 1) rows are skipped. Example: pageIndex 3, pageSize 10 skips 20 rows and returns rows 21
        /// to 30. totle is the count of all matches before paging, and a non-empty key is a
        /// substring match on ModelName.
        /// </summary>
        public IEnumerable<DeviceModel> GetDeviceModelsByPage(int pageIndex, int pageSize, string key, out int totle)
        {
            try
            {
                IEnumerable<DeviceModel> models;
                using (var db = new SYLEROCarManagerEntities())
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        totle = db.DeviceModels.Count();
                        // ToList runs the query while the context is still open; returning the
                        // unexecuted query would fail once the using block disposes the context.
                        models = db.DeviceModels.OrderByDescending(d => d.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    else
                    {

                        var k = db.DeviceModels.Where(d => d.ModelName.Contains(key));
                        totle = k.Count();
                        models = k.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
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
        /// Same paging rule as GetDeviceModelsByPage, over active devices. A non-zero typeId
        /// filters only by that type and ignores key; with typeId 0 the key is matched as a
        /// substring of ExtendEx, Name or No.
        /// </summary>
        public IEnumerable<ResDeviceInfo> GetDevicesByPage(int pageIndex, int pageSize, string key, int typeId, out int totle)
        {
            try
            {
                List<ResDeviceInfo> infos = new List<ResDeviceInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    var k = db.DeviceInfoes.Where(d => d.Id > 0 && d.IsDelete != 1);
                    if (typeId != 0)
                    {
                        k = k.Where(d => d.TypeId == typeId);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(key))
                        {
                            // A null key is replaced so the Contains filter below gets a string
                            // rather than null.
                            key = "";
                        }
                        k = k.Where(d => d.ExtendEx.Contains(key) || d.Name.Contains(key) || d.No.Contains(key));
                    }
                    // The total is taken before Skip and Take, so it counts every match, not just
                    // this page.
                    totle = k.Count();
                    k = k.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    var types = db.DeviceTypes.ToList();
                    var factoryes = db.FactoryInfoes.ToList();
                    // Enumerating k runs the paged query here, inside the using block, and the
                    // names are filled from the lists loaded above.
                    foreach (var item in k)
                    {
                        infos.Add(ConverToResDeviceInfo(item, types, factoryes));
                    }
                    return infos;
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<DeviceType> GetDeviceTypes()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.DeviceTypes.ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Exact-name existence check.
        /// </summary>
        public bool IsHaveDeviceModel(string modelName)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.DeviceModels.FirstOrDefault(d => d.ModelName == modelName) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Exact-name existence check.
        /// </summary>
        public bool IsHaveDeviceType(string typeName)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.DeviceTypes.FirstOrDefault(d => d.TypeName == typeName) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// No IsDelete filter is applied, so a number still held by a soft-deleted device counts as
        /// taken.
        /// </summary>
        public bool IsHaveDeviceInfo(string no)
        {

            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.DeviceInfoes.FirstOrDefault(d => d.No == no) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Overwrites the device fields and saves, then writes the new name, model, unit, type and
        /// related values into every stock, in-material and out-material row of the device and
        /// syncs its factory price rows, and saves again. False comes only from a missing device;
        /// otherwise any completed save gives true.
        /// </summary>
        public bool ModifyDeviceInfo(ResDeviceInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var device = db.DeviceInfoes.FirstOrDefault(d => d.Id == model.Id);
                    if (device == null)
                    {
                        return false;
                    }
                    device.ExtendEx = model.ExtendEx;
                    device.Model = model.Model;
                    device.Name = model.Name;
                    device.No = model.No;
                    device.Brand = model.Brand;
                    device.Unit = model.Unit;
                    device.Describe = model.Describe;
                    device.TypeId = model.TypeId;
                    device.FactoryId = model.FactoryId;
                    device.MainParameter = model.MainParameter;
                    device.FactoryName = model.FactoryName;
                    device.ManufacturerId = model.ManufacturerId;
                    device.IsAssembly = model.IsAssembly ? 1 : 0;
                    device.AssemblyId = model.AssemblyId;
                    device.SellModel = model.SellModel;
                    device.SellName = model.SellName;
                    device.Category = model.Category;
                    // SaveChanges returns a count of zero or more, so this is true for any save
                    // that does not throw, including one where no field changed.
                    bool falg = db.SaveChanges() >= 0;
                    if (falg)
                    {
                        foreach (var stock in db.DeviceStocks.Where(s => s.DeviceId == device.Id))
                        {
                            stock.DeviceCode = model.No;
                            stock.DeviceName = model.Name;
                            stock.ModelName = model.Model;
                            stock.TypeId = model.TypeId;
                            stock.Unit = model.Unit;
                            stock.FactoryName = model.FactoryName;
                        }
                        // In-material and out-material rows hold their own copies of name,
                        // description, type, unit and model, so they are rewritten here to match;
                        // stock rows get the number and factory name but not the description.
                        foreach (var massta in db.InMaterialInfoes.Where(m => m.DeviceId == device.Id))
                        {
                            massta.DeviceName = model.Name;
                            massta.Describe = model.Describe;
                            massta.TypeId = model.TypeId;
                            massta.Unit = model.Unit;
                            massta.ModelName = model.Model;
                        }
                        foreach (var outmassta in db.OutMaterials.Where(m => m.DeviceId == device.Id))
                        {
                            outmassta.DeviceName = model.Name;
                            outmassta.Describe = model.Describe;
                            outmassta.TypeId = model.TypeId;
                            outmassta.Unit = model.Unit;
                            outmassta.ModelName = model.Model;
                        }
                        // Existing price rows of the device that are not in the caller's list,
                        // matched by Id, are removed.
                        foreach (var devFc in db.DeviceFactoryInfoes.Where(df => df.DeviceId == model.Id))
                        {
                            if (model.DeviceFactoryInfos.FirstOrDefault(df => df.Id == devFc.Id) == null)
                            {
                                db.DeviceFactoryInfoes.Remove(devFc);
                            }
                        }
                        foreach (var deviceFactory in model.DeviceFactoryInfos)
                        {
                            // The lookup is by price row id alone, not limited to this device, so
                            // an entry carrying another device's row id updates that row.
                            var deviceFc = db.DeviceFactoryInfoes.FirstOrDefault(df => df.Id == deviceFactory.Id);
                            if (deviceFc == null)
                            {
                                // Entries with no matching row are new and get this device's id
                                // before being added.
                                deviceFactory.DeviceId = model.Id;
                                db.DeviceFactoryInfoes.Add(ConverToDeviceFactoryInfo(deviceFactory));
                            }
                            else
                            {
                                // Existing rows take DeviceId from the entry rather than from
                                // model.Id.
                                deviceFc.DeviceId = deviceFactory.DeviceId;
                                deviceFc.FactoryId = deviceFactory.FactoryId;
                                deviceFc.Price = deviceFactory.Price;
                            }
                        }
                        falg = db.SaveChanges() >= 0;
                    }
                    return falg;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// False only when the model id is not found; any completed save gives true.
        /// </summary>
        public bool ModifyDeviceModel(DeviceModel model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var mode = db.DeviceModels.FirstOrDefault(d => d.Id == model.Id);
                    if (mode == null)
                    {
                        return false;
                    }
                    mode.Extend = model.Extend;
                    mode.ExtendEx = model.ExtendEx;
                    mode.FactoryNo = model.FactoryNo;
                    mode.ModelName = model.ModelName;
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Extend and ExtendEx are assigned before the parent check, but a refused move returns
        /// without SaveChanges, so none of the changes are stored.
        /// </summary>
        public bool ModifyDeviceType(DeviceType model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var type = db.DeviceTypes.FirstOrDefault(d => d.Id == model.Id);

                    if (type == null)
                    {
                        return false;
                    }
                    type.Extend = model.Extend;
                    type.ExtendEx = model.ExtendEx;
                    // Changing ParentId moves the type and its subtree; the new parent may not be
                    // the type itself or inside that subtree.
                    var childrens = GetChildrens(type);
                    // Example: tree 1 → 2 → 4; moving type 1 under 4 is refused because 4 is in
                    // GetChildrens(1), and so is setting type 1 as its own parent.
                    if (model.ParentId == type.Id || (childrens != null && childrens.Any(c => c.Id == model.ParentId)))
                    {
                        return false;
                    }
                    type.ParentId = model.ParentId;
                    type.TypeName = model.TypeName;
                    // The session list is loaded through this context before SaveChanges runs.
                    Common.Session.Instance.AllDeviceTypes = db.DeviceTypes.ToList();
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Matches the exact type only; devices of its descendant types are not included, and the
        /// price rows are not filled in.
        /// </summary>
        public IEnumerable<ResDeviceInfo> GetDeviceInfoByTypeId(int typeId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var list = new List<ResDeviceInfo>();
                    var devInto = db.DeviceInfoes.Where(d => d.TypeId == typeId && d.IsDelete != 1);
                    var types = db.DeviceTypes.ToList();
                    var factoryes = db.FactoryInfoes.ToList();
                    foreach (var item in devInto)
                    {
                        list.Add(ConverToResDeviceInfo(item, types, factoryes));
                    }
                    return list;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns all types from the database, not the cached session list.
        /// </summary>
        public IEnumerable<DeviceType> GetAllDeviceTypes()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.DeviceTypes.ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the active devices of the given type that have at least one in-material record
        /// whose in-storage entry has an ApplicatDate on or after datetime. The ids come from a
        /// join of device, in-material and in-storage rows; Distinct makes a device with several
        /// matching records appear once. Each device is then loaded by id with its own query and
        /// converted.
        /// </summary>
        public IEnumerable<ResDeviceInfo> GetDeviceInfosByYears(int typeId, DateTime datetime)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<ResDeviceInfo> devInfos = new List<ResDeviceInfo>();

                    var ids = db.DeviceInfoes.Join(db.InMaterialInfoes, dev => dev.Id, mater => mater.DeviceId, (dev, mater) => new { dev, mater.InStorageId })
                        .Where(d=>d.dev.TypeId==typeId)
                        .Join(db.DeviceInStorages, ds => ds.InStorageId, InStor => InStor.Id, (ds, InStor) => new { ds.dev, InStor.ApplicatDate })
                        .Where(d => d.dev.TypeId == typeId && d.ApplicatDate >= datetime&&d.dev.IsDelete!=1).Select(d => d.dev.Id).Distinct().ToList();

                    var types = db.DeviceTypes.ToList();
                    var factoryes = db.FactoryInfoes.ToList();
                    foreach (var devId in ids)
                    {
                        var dev = db.DeviceInfoes.FirstOrDefault(d => d.Id == devId&&d.IsDelete!=1);
                        devInfos.Add(ConverToResDeviceInfo(dev, types, factoryes));
                    }
                    return devInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Counts every device row, soft-deleted ones included, unlike the lists that filter on
        /// IsDelete.
        /// </summary>
        public int GetDeviceCount()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.DeviceInfoes.Count();
                }
            }
            catch
            {
                throw;
            }
        }


        #region 私有方法
        /// <summary>
        /// Id is not copied, so the database assigns it on insert, and the bool IsAssembly is
        /// stored as 1 or 0.
        /// </summary>
        private DeviceInfo ConverToDeviceInfo(ResDeviceInfo model)
        {
            return new DeviceInfo()
            {
                Brand = model.Brand,
                Describe = model.Describe,
                ExtendEx = model.ExtendEx,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                TypeId = model.TypeId,
                Unit = model.Unit,
                FactoryId = model.FactoryId,
                FactoryName = model.FactoryName,
                MainParameter = model.MainParameter,
                ManufacturerId = model.ManufacturerId,
                IsAssembly = model.IsAssembly ? 1 : 0,
                AssemblyId = model.AssemblyId,
                SellModel = model.SellModel,
                SellName = model.SellName,
                Category = model.Category
            };
        }
        /// <summary>
        /// Nullable TypeId, FactoryId and ManufacturerId become 0 when null. TypeName is looked up
        /// by TypeId, and ManufacturerName by ManufacturerId rather than FactoryId; a missing match
        /// gives an empty name. IsAssembly is true only when the stored value is exactly 1.
        /// </summary>
        private ResDeviceInfo ConverToResDeviceInfo(DeviceInfo model, List<DeviceType> deviceTypes, List<FactoryInfo> factorys)
        {
            DeviceType type = null;
            FactoryInfo factory = null;
            type = deviceTypes.FirstOrDefault(t => t.Id == model.TypeId);
            factory = factorys.FirstOrDefault(f => f.Id == model.ManufacturerId);
            return new ResDeviceInfo()
            {
                Id = model.Id,
                Brand = model.Brand,
                Describe = model.Describe,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                TypeId = model.TypeId ?? 0,
                TypeName = type == null ? "" : type.TypeName,
                Unit = model.Unit,
                FactoryName = model.FactoryName,
                FactoryId = model.FactoryId ?? 0,
                MainParameter = model.MainParameter,
                ExtendEx = model.ExtendEx,
                ManufacturerId = model.ManufacturerId??0,
                ManufacturerName=factory==null?"":factory.FactoryName,
                IsAssembly = model.IsAssembly == null ? false : (model.IsAssembly == 1 ? true : false),
                AssemblyId = model.AssemblyId,
                SellName = model.SellName,
                SellModel = model.SellModel,
                Category = model.Category
            };
        }
        /// <summary>
        /// Opens its own context for each call to look up the factory's name and number; a null
        /// FactoryId is compared as 0, and null DeviceId, FactoryId and Price become 0.
        /// </summary>
        private ResDeviceFactoryInfo ConverToResDeviceFactoryInfo(DeviceFactoryInfo model, string deviceName)
        {
            FactoryInfo factoryInfo = null;
            using (var db = new SYLEROCarManagerEntities())
            {
                factoryInfo = db.FactoryInfoes.FirstOrDefault(f => f.Id == (model.FactoryId == null ? 0 : model.FactoryId));
            }
            return new ResDeviceFactoryInfo()
            {
                DeviceId = model.DeviceId ?? 0,
                FactoryId = model.FactoryId ?? 0,
                Price = model.Price ?? 0,
                Id = model.Id,
                FactoryName = factoryInfo == null ? "" : factoryInfo.FactoryName,
                FactoryNo = factoryInfo == null ? "" : factoryInfo.FactoryNo,
                DeviceName = deviceName,
            };
        }
        /// <summary>
        /// Copies Id as given, which ModifyDeviceInfo uses to tell existing price rows from new
        /// ones.
        /// </summary>
        private DeviceFactoryInfo ConverToDeviceFactoryInfo(ResDeviceFactoryInfo model)
        {
            return new DeviceFactoryInfo()
            {
                DeviceId = model.DeviceId,
                FactoryId = model.FactoryId,
                Id = model.Id,
                Price = model.Price
            };
        }
        #endregion
    }
}
