/*
 * Saves and deletes vehicle configurations and their nested production systems through an Entity
 * Framework context, and reads one configuration back. Each write method opens its own context and
 * a TransactionScope. Inserts run top-down: a parent row is saved first so its generated Id can
 * key the rows saved after it. Deletes run bottom-up: children are marked for removal before their
 * parents, and one SaveChanges writes them all. A scope commits only when Complete has run before
 * disposal, so a `return -1` or a rethrown exception rolls back everything in it.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.IService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 车统配置相关
    /// </summary>
    public partial class PlatformConfigService: IPlatformConfigService
    {
        /// <summary>
        /// 添加车统信息
        /// </summary>
        /// <returns></returns>
        public int AddPlatformConfig(PlatformCarConfigInfo model)
        {
            // `throw;` rethrows the original exception with its stack trace kept; nothing is
            // handled or logged here.
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {

                    // The scope is opened before the first SaveChanges, so the context's
                    // connection joins this ambient transaction and every save in the block
                    // commits or rolls back together.
                    using (var scope = new TransactionScope())
                    {
                        var carHead = ConverToPlatformCarInfoConfig(model);
                        // New configurations start at Status 0, which DeletePlatformConfig accepts
                        // for deletion.
                        carHead.Status = 0;
                        db.PlatformCarInfoConfigs.Add(carHead);
                        // SaveChanges returns the number of rows written; zero means the header
                        // was not stored.
                        var result = db.SaveChanges() > 0;
                        if (!result)
                        {
                            // Returning here skips Complete, so the disposed scope rolls back
                            // rather than committing.
                            return -1;
                        }
                        // The row saved just above carries its generated Id. The systems and
                        // groups below are attached to that row.
                        model.PlatformSystemInfos.ForEach(p => SavePlatformSystem(db, p, carHead.Id));
                        //保存工艺文件和软件信息
                        model.PlatformConfigGorupInfos.ForEach(g => SavePlatformConfigGroup(db, g, carHead.Id));
                        // The check `>= 0` passes for any count, including 0 when the model has no
                        // systems or groups; only an exception keeps the scope from completing.
                        result = db.SaveChanges() >= 0;//存在车统信息为空的情况
                        // Complete only marks the scope; the commit happens when the using block
                        // disposes it.
                        scope.Complete();
                        // The returned key, for example 42, is the value callers pass as
                        // carConfigId to AddProductionSystem or RemoveProductionSystem.
                        return carHead.Id;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 添加生产系统
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool AddProductionSystem(PlatformSystemInfo model, int carConfigId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (var socpe = new TransactionScope())
                    {
                        var config = db.PlatformCarInfoConfigs.FirstOrDefault(p => p.Id == carConfigId);
                        var system = ConverToPlatformProductionSystemInfo(model);
                        // The foreign key is copied from the loaded configuration row rather than
                        // taken straight from the argument.
                        system.PlatformConfigInfoId = config.Id;
                        db.PlatformProductionSystemInfoes.Add(system);
                        // If this insert writes nothing, result stays false and no inner types are
                        // added; the scope is still completed and false is returned.
                        var result = db.SaveChanges() > 0;
                        if (result)
                        {
                            // The generated Id of the system just inserted is used. Each
                            // inner type below points at that system.
                            var systemId = system.Id;
                            // The lambda reassigns the captured result, so the method returns the
                            // outcome of the last type processed; with an empty list it keeps true
                            // from the system insert.
                            model.PlatformSystemInerTypeInfos.ForEach(inerType =>
                            {
                                var type = CoverToPlatformSystemInerType(inerType);
                                type.PlatformProductSystemId = systemId;
                                db.PlatformSystemInerTypes.Add(type);
                                // Each type is saved on its own so its generated Id is available
                                // before its documents, devices or software are attached to
                                // it.
                                result = db.SaveChanges() > 0;
                                if (result)//添加类型项 如资料、软件、设备信息
                                {
                                    var typeId = type.Id;
                                    // Only the collection that matches the type's Type is read; a
                                    // SOFTWARE type has only its software entries saved, even if
                                    // its document or device lists hold items.
                                    switch (inerType.Type)
                                    {
                                        case InrgroupType.DOCUMNET:
                                            inerType.PlatformSystemDocmentInfos.ForEach(pd => { var doc = ConverToPlatformSystemDocment(pd); doc.InerTypeId = typeId; db.PlatformSystemDocments.Add(doc); });
                                            break;
                                        case InrgroupType.EQUIPMENT:
                                            inerType.PlatformSystemDeviceInfos.ForEach(pd => { var dev = CoverToPlatformSystemDevice(pd); dev.InnerTypeId = typeId; db.PlatformSystemDevices.Add(dev); });
                                            break;
                                        case InrgroupType.SOFTWARE:
                                            inerType.PlatformSystemSoftWareInfos.ForEach(ps => { var soft = CoverToPlatformSystemSoftWare(ps); soft.InerTypeId = typeId; db.PlatformSystemSoftWares.Add(soft); });
                                            break;
                                    }
                                    // One save writes all child rows of this type together.
                                    result = db.SaveChanges() >= 0;
                                }
                            });
                        }
                        // Complete runs whether result is true or false, so partial inserts made
                        // before a false save are committed.
                        socpe.Complete();
                        return result;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// 移除生产系统
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool RemoveProductionSystem(PlatformSystemInfo model, int carConfigId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (var scope = new TransactionScope())
                    {
                        // Rows are found by the Ids carried in the model, not by querying the
                        // system's children, so only children listed in the model are removed.
                        model.PlatformSystemInerTypeInfos.ForEach(inerType =>
                        {
                            switch (inerType.Type)
                            {
                                case InrgroupType.DOCUMNET:
                                    inerType.PlatformSystemDocmentInfos.ForEach(doc =>
                                    {
                                        // Each FirstOrDefault queries the database. Remove only
                                        // marks the entity Deleted; nothing is written until the
                                        // SaveChanges below.
                                        var rmDoc = db.PlatformSystemDocments.FirstOrDefault(d => d.Id == doc.Id);
                                        db.PlatformSystemDocments.Remove(rmDoc);
                                    });
                                    break;
                                case InrgroupType.EQUIPMENT:
                                    inerType.PlatformSystemDeviceInfos.ForEach(dev =>
                                    {
                                        var rmDev = db.PlatformSystemDevices.FirstOrDefault(d => d.Id == dev.Id);
                                        db.PlatformSystemDevices.Remove(rmDev);
                                    });
                                    break;
                                case InrgroupType.SOFTWARE:
                                    inerType.PlatformSystemSoftWareInfos.ForEach(soft =>
                                    {
                                        var rmSoft = db.PlatformSystemSoftWares.FirstOrDefault(s => s.Id == soft.Id);
                                        db.PlatformSystemSoftWares.Remove(rmSoft);
                                    });
                                    break;
                            }

                            // The inner type is marked after its documents, devices or software,
                            // matching the parent-after-child order used for inserts.
                            var rmType = db.PlatformSystemInerTypes.FirstOrDefault(t => t.Id == inerType.Id);
                            db.PlatformSystemInerTypes.Remove(rmType);
                        });
                        // The system is matched on both its Id and carConfigId, so a system Id
                        // that belongs to another configuration finds no row here.
                        var rm = db.PlatformProductionSystemInfoes.FirstOrDefault(s => s.Id == model.Id && s.PlatformConfigInfoId == carConfigId);
                        db.PlatformProductionSystemInfoes.Remove(rm);
                        // A single SaveChanges writes every deletion; `>= 0` accepts any count.
                        var result = db.SaveChanges() >= 0;
                        scope.Complete();
                        return result;
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除车统
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeletePlatformConfig(List<PlatformCarConfigInfo> models)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (var scope = new TransactionScope())
                    {
                        // Only the Id of each model is used; the other fields are ignored.
                        foreach (var m in models)
                        {
                            var carconfig = db.PlatformCarInfoConfigs.FirstOrDefault(p => p.Id == m.Id);
                            // Ids with no matching row are skipped without error.
                            if (carconfig != null)
                            {
                                // A configuration is deleted only if its Status is 0 or below, or
                                // exactly 5: Status 0 and Status 5 are removed, while Status 3 is
                                // skipped.
                                if (carconfig.Status > 0 && carconfig.Status != 5) continue;

                                // ToList runs the query now, so the list can be walked and later
                                // passed to RemoveRange.
                                var systems = db.PlatformProductionSystemInfoes.Where(s => s.PlatformConfigInfoId == carconfig.Id).ToList();
                                systems.ForEach(s =>
                                {
                                    var inerTypes = db.PlatformSystemInerTypes.Where(t => t.PlatformProductSystemId == s.Id).ToList();
                                    inerTypes.ForEach(inerType =>
                                    {
                                        // The entity stores Type as a number, so it is cast to the
                                        // enum before the switch.
                                        switch ((InrgroupType)inerType.Type)
                                        {
                                            case InrgroupType.DOCUMNET:
                                                // RemoveRange enumerates the query, loads the
                                                // matching rows and marks each one Deleted.
                                                var docs = db.PlatformSystemDocments.Where(d => d.InerTypeId == inerType.Id);
                                                db.PlatformSystemDocments.RemoveRange(docs);
                                                break;
                                            case InrgroupType.EQUIPMENT:
                                                var devs = db.PlatformSystemDevices.Where(d => d.InnerTypeId == inerType.Id);
                                                db.PlatformSystemDevices.RemoveRange(devs);
                                                break;
                                            case InrgroupType.SOFTWARE:
                                                var softs = db.PlatformSystemSoftWares.Where(d => d.InerTypeId == inerType.Id);
                                                db.PlatformSystemSoftWares.RemoveRange(softs);
                                                break;
                                        }
                                    });
                                    // Inner types are marked only after their own children have
                                    // been marked.
                                    db.PlatformSystemInerTypes.RemoveRange(inerTypes);
                                });
                                db.PlatformProductionSystemInfoes.RemoveRange(systems);

                                // Each configuration group has four child tables: software,
                                // documents, equipment and parameters. All four are cleared before
                                // the groups themselves are removed.
                                var configs = db.PlatformConfigGroups.Where(g => g.PlatformCarConfigId == carconfig.Id).ToList();
                                configs.ForEach(g =>
                                {
                                    var softwares = db.PlatformSoftWares.Where(ps => ps.PlatformConfigGorupId == g.Id);//删除软件
                                    db.PlatformSoftWares.RemoveRange(softwares);
                                    var docs = db.PlatformDocments.Where(d => d.PlatformConfigGorupId == g.Id);
                                    db.PlatformDocments.RemoveRange(docs);
                                    var genes = db.PlatformEquipments.Where(e => e.PlatformConfigGorupId == g.Id);
                                    db.PlatformEquipments.RemoveRange(genes);
                                    var pars = db.PlatformParameters.Where(d => d.PlatformConfigGorupId == g.Id);
                                    db.PlatformParameters.RemoveRange(pars);
                                });
                                db.PlatformConfigGroups.RemoveRange(configs);
                                // The header row is marked last, after all of its systems and
                                // groups.
                                db.PlatformCarInfoConfigs.Remove(carconfig);
                            }
                        }

                        // One SaveChanges covers every configuration in the list; if it throws,
                        // Complete is skipped and none of the deletions are kept.
                        var result = db.SaveChanges() >= 0;
                        scope.Complete();
                        return result;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 根据id获取车统
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PlatformCarConfigInfo GetPlatformConfigById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The inner join with PlatformCarInfoes means a configuration whose
                    // PlatformCarInfoId matches no car row returns null, the same as an unknown
                    // id.
                    var carList = db.PlatformCarInfoConfigs
                        .Join(db.PlatformCarInfoes, c => c.PlatformCarInfoId, p => p.Id, (c, p) => new { c, p })
                        .FirstOrDefault(cp => cp.c.Id == id);

                    if (carList == null)
                    {
                        return null;
                    }
                    else
                    {
                        // The whole StaffInfoes table is read into memory on each call and handed
                        // to the converter together with the joined pair.
                        return ConverToPlatformCarInfoConfig(carList.c, carList.p, db.StaffInfoes.ToList());
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
