/*
 * Keeps a history of vehicle platform configurations: it copies a whole configuration tree into
 * the history tables, removes such trees, and pages through saved histories. Adding and deleting
 * each run on one SYLEROCarManagerEntities context inside one TransactionScope, so a tree is
 * stored or removed as a whole. Adding saves the header first, then saves again for each
 * configuration group, because child rows need their parent's database-generated Id. Those Ids are
 * written back into the passed-in model objects. Deleting works only from the Ids already carried
 * on the models, and the page query joins each history header to its car record and filters on
 * optional criteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 平台配置服务
    /// </summary>
    public partial class PlatformConfigService : IPlatformConfigService
    {
        /// <summary>
        /// 添加所有车辆配置信息到历史列表
        /// </summary>
        /// <param name="model">车辆配置信息</param>
        /// <returns></returns>
        public bool AddHistoryPlatformCarConfigInfo(PlatformCarConfigInfo model)
        {
            // Exceptions are rethrown unchanged; when one escapes, the scope is disposed without
            // Complete and the transaction rolls back.
            try
            {
                // One context holds every insert, so all queued rows are written by the same
                // SaveChanges calls inside the transaction.
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Every SaveChanges call shares this scope, so the header and all child rows
                    // commit together or not at all.
                    using (var transactionScope = new TransactionScope())
                    {
                        // The header is converted from the model and saved on its own first, so
                        // its generated Id exists before any child row refers to it.
                        var config = db.HistoryPlatformCarInfoConfigs.Add(ConverToHistoryPlatformCarInfoConfig(model));
                        var result = db.SaveChanges() > 0;
                        // Zero saved rows returns false; the scope is left without Complete, so
                        // nothing is committed.
                        if (!result) return result;
                        // The save has filled in the new header's generated Id on the added entity.
                        model.PlatformSystemInfos.ForEach(s =>
                        {

                            // The model's child objects are changed in place so that each system
                            // row points at the new header Id. These rows are only queued here and
                            // reach the database at the next SaveChanges, in the group loop or at
                            // the end.
                            s.HistoryPlatformCarInfoId = config.Id;
                            db.HistoryPlatformProductionSystemInfoes.Add(ConverToHistoryPlatformProductionSystemInfo(s));
                            s.PlatformSystemInerTypeInfos.ForEach(inerType =>
                            {
                                // Inner types link to their system through the
                                // HistoryPlatformSystemInfoId value the system model already
                                // holds.
                                inerType.HistroyPlatformSystemInfoId = s.HistoryPlatformSystemInfoId;
                                db.HistoryPlatformSystemInerTypes.Add(CoverToHistoryPlatformSystemInerType(inerType));
                                // Only Document, Device and SoftWare select a child list; for any
                                // other Type the inner type row is added with no children.
                                switch (inerType.Type)
                                {
                                    case InrgroupType.Document:
                                        inerType.PlatformSystemDocmentInfos.ForEach(doc =>
                                        {
                                            doc.HistroyPlatformSystemInerTypeInfoId = inerType.HistoryPlatformSystemInerTypeInfoId;
                                            db.HistoryPlatformSystemDocments.Add(ConverToHistoryPlatformSystemDocment(doc));
                                        });
                                        break;
                                    case InrgroupType.Device:
                                        inerType.PlatformSystemDeviceInfos.ForEach(dev =>
                                        {
                                            dev.HistroyPlatformSystemInerTypeInfoId = inerType.HistoryPlatformSystemInerTypeInfoId;
                                            db.HistoryPlatformSystemDevices.Add(CoverToHistoryPlatformSystemDevice(dev));
                                        });
                                        break;
                                    case InrgroupType.SoftWare:
                                        inerType.PlatformSystemSoftWareInfos.ForEach(soft =>
                                        {
                                            soft.HistroyPlatformSystemInerTypeInfoId = inerType.HistoryPlatformSystemInerTypeInfoId;
                                            db.HistoryPlatformSystemSoftWares.Add(CoverToHistoryPlatformSystemSoftWare(soft));
                                        });
                                        break;
                                }

                            });
                        });
                        // Groups are saved one at a time because each group's children need that
                        // group's generated Id. The first of these saves also writes the system,
                        // inner-type and child rows queued above.
                        model.PlatformConfigGorupInfos.ForEach(g =>
                        {
                            g.HistoryPlatformCarInfoConfigId = config.Id;
                            var group = db.HistoryPlatformConfigGroups.Add(ConverToHistoryPlatformConfigGroup(g));
                            db.SaveChanges();
                            // The Id filled in by that save is copied onto the model so the child
                            // loops below can read it from g.
                            g.HistoryPlatformConfigGroupInfoId = group.Id;
                            g.PlatformParameterInfos.ForEach(p =>
                            {
                                // Parameters, equipment, documents and software are linked through
                                // the Id of the history group row saved just above.
                                p.HistoryPlatformConfigGroupId = g.HistoryPlatformConfigGroupInfoId;
                                db.HistoryPlatformParameters.Add(ConverToHistoryPlatformParameter(p));
                            });
                            g.PlatformEquipmentInfos.ForEach(e =>
                            {
                                e.HistoryPlatformConfigGroupId = g.HistoryPlatformConfigGroupInfoId;
                                db.HistoryPlatformEquipments.Add(ConverToHistoryPlatformEquipment(e));
                            });
                            g.DocmentInfos.ForEach(d =>
                            {
                                d.HistroyPlatformConfigGroupId = g.HistoryPlatformConfigGroupInfoId;
                                db.HistoryPlatformDocments.Add(ConverToHistoryPlatformDocment(d));
                            });
                            g.SoftWareInfos.ForEach(s =>
                            {
                                s.HistroyPlatformConfigGroupId = g.HistoryPlatformConfigGroupInfoId;
                                db.HistoryPlatformSoftWares.Add(ConverToHistoryPlatformSoftWare(s));
                            });
                        });
                        //提交事务
                        result = db.SaveChanges() >= 0;
                        // SaveChanges returns a row count, so the test above is true whenever it
                        // returns without throwing. With no groups, that final save is the one
                        // that writes the system rows. Complete lets the commit happen when the
                        // scope is disposed.
                        transactionScope.Complete();
                        return result;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 删除所有车辆配置信息的历史记录
        /// </summary>
        /// <param name="models">需要删除的历史记录列表</param>
        /// <returns>操作结果</returns>
        public bool DeleteHistoryPlatformCarConfigInfo(List<PlatformCarConfigInfo> models)
        {
            // Exceptions are rethrown unchanged, and the scope then rolls back because Complete
            // was never reached.
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (var transactionScope = new TransactionScope())
                    {
                        // All removals for every model are queued on the one context and written
                        // by a single SaveChanges, so the whole list is deleted in one
                        // transaction. An empty list saves nothing and still returns true.
                        models.ForEach(model =>
                        {
                            // A model whose header Id matches no history row is skipped, and none
                            // of its children are touched.
                            var config = db.HistoryPlatformCarInfoConfigs.FirstOrDefault(p => p.Id == model.HistoryPlatformCarConfigInfoId);
                            if (config != null)
                            {
                                // Only rows named by Ids on the model are removed; history rows of
                                // this header that the model does not list are never looked up.
                                // Each FirstOrDefault runs its own query, so cost grows with the
                                // size of the tree.
                                model.PlatformSystemInfos.ForEach(s =>
                                {
                                    s.PlatformSystemInerTypeInfos.ForEach(inerType =>
                                    {
                                        // These are the same three Types as when adding; for other
                                        // Types only the inner type row itself is removed.
                                        switch (inerType.Type)
                                        {
                                            case InrgroupType.Document:
                                                inerType.PlatformSystemDocmentInfos.ForEach(doc =>
                                                {
                                                    var docment = db.HistoryPlatformSystemDocments.FirstOrDefault(d => d.Id == doc.HistoryPlatformSystemDocmentInfoId);
                                                    db.HistoryPlatformSystemDocments.Remove(docment);
                                                });
                                                break;
                                            case InrgroupType.Device:
                                                inerType.PlatformSystemDeviceInfos.ForEach(dev =>
                                                {
                                                    var device = db.HistoryPlatformSystemDevices.FirstOrDefault(d => d.Id == dev.HistoryPlatformSystemDeviceInfoId);
                                                    db.HistoryPlatformSystemDevices.Remove(device);
                                                });
                                                break;
                                            case InrgroupType.SoftWare:
                                                inerType.PlatformSystemSoftWareInfos.ForEach(soft =>
                                                {
                                                    var softWare = db.HistoryPlatformSystemSoftWares.FirstOrDefault(ps => ps.Id == soft.HistoryPlatformSystemSoftWareInfoId);
                                                    db.HistoryPlatformSystemSoftWares.Remove(softWare);
                                                });
                                                break;
                                        }
                                        // The inner type is queued for removal after its children,
                                        // and the system after its inner types.
                                        var type = db.HistoryPlatformSystemInerTypes.FirstOrDefault(t => t.Id == inerType.HistoryPlatformSystemInerTypeInfoId);
                                        db.HistoryPlatformSystemInerTypes.Remove(type);
                                    });
                                    var system = db.HistoryPlatformProductionSystemInfoes.FirstOrDefault(ps => ps.Id == s.HistoryPlatformSystemInfoId);
                                    db.HistoryPlatformProductionSystemInfoes.Remove(system);
                                });
                                // Within a group, software, documents, equipment and parameters
                                // are queued before the group row, and the header is queued last
                                // of all.
                                model.PlatformConfigGorupInfos.ForEach(g =>
                                {
                                    g.SoftWareInfos.ForEach(s =>
                                    {
                                        var softWare = db.HistoryPlatformSoftWares.FirstOrDefault(ps => ps.Id == s.HistoryPlatformSoftWareInfoId);
                                        db.HistoryPlatformSoftWares.Remove(softWare);
                                    });
                                    g.DocmentInfos.ForEach(d =>
                                    {
                                        var docment = db.HistoryPlatformDocments.FirstOrDefault(pd => pd.Id == d.HistoryPlatformDocmentInfoId);
                                        db.HistoryPlatformDocments.Remove(docment);
                                    });
                                    g.PlatformEquipmentInfos.ForEach(e =>
                                    {
                                        var equipment = db.HistoryPlatformEquipments.FirstOrDefault(pe => pe.Id == e.HistoryPlatformEquipmentInfoId);
                                        db.HistoryPlatformEquipments.Remove(equipment);
                                    });
                                    g.PlatformParameterInfos.ForEach(p =>
                                    {
                                        var parameter = db.HistoryPlatformParameters.FirstOrDefault(pp => pp.Id == p.HistoryPlatformParameterInfoId);
                                        db.HistoryPlatformParameters.Remove(parameter);
                                    });
                                    var group = db.HistoryPlatformConfigGroups.FirstOrDefault(pg => pg.Id == g.HistoryPlatformConfigGroupInfoId);
                                    db.HistoryPlatformConfigGroups.Remove(group);
                                });
                                db.HistoryPlatformCarInfoConfigs.Remove(config);
                            }
                        });
                        // As in the add method, this is true whenever SaveChanges returns without
                        // throwing.
                        bool result = db.SaveChanges() >= 0;
                        transactionScope.Complete();
                        return result;
                    }
                }
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// 根据条件分页获取车辆配置历史记录
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="model">查询条件</param>
        /// <param name="totle">out参数 总条数</param>
        /// <returns>车辆配置信息的值</returns>
        public IEnumerable<PlatformCarConfigInfo> GetHistoryPlatformConfigsByPage(int pageIndex, int pageSize, PlatformCarConfigInfo model, out int totle)
        {
            // Exceptions are rethrown unchanged to the caller.
            try
            {
                using (var dc = new SYLEROCarManagerEntities())
                {
                    // Each history header is joined to its car record on PlatformCarInfoId.
                    // Because this is an inner join, headers with no matching car record are left
                    // out.
                    var query = from c in dc.HistoryPlatformCarInfoConfigs
                                join p in dc.PlatformCarInfoes on c.PlatformCarInfoId equals p.Id
                                select new { c, p };


                    // This base condition is the query that each optional filter below is added
                    // to.
                    query = query.Where(cp => cp.c.Id > 0);
                    // A criterion is applied only when it is set: strings must be non-empty, and
                    // FactoryId and TypId must be above zero. Matches use exact equality. Name,
                    // FactoryName, FactoryId, Abbreviation, Model and TypId are compared on the
                    // car record; Bogie and CarNo are compared on the history header.
                    if (!string.IsNullOrEmpty(model.Name))
                        query = query.Where(cp => cp.p.Name == model.Name);
                    if (!string.IsNullOrEmpty(model.FactoryName))
                        query = query.Where(cp => cp.p.FactoryName == model.FactoryName);
                    if (model.FactoryId != null && model.FactoryId > 0)
                        query = query.Where(cp => cp.p.FactoryId == model.FactoryId);
                    if (!string.IsNullOrEmpty(model.Abbreviation))
                        query = query.Where(cp => cp.p.Abbreviation == model.Abbreviation);
                    if (!string.IsNullOrEmpty(model.Bogie))
                        query = query.Where(cp => cp.c.Bogie == model.Bogie);
                    if (!string.IsNullOrEmpty(model.CarNo))
                        query = query.Where(cp => cp.c.CarNo == model.CarNo);
                    if (!string.IsNullOrEmpty(model.Model))
                        query = query.Where(cp => cp.p.Model == model.Model);
                    if (model.TypId != null && model.TypId > 0)
                        query = query.Where(cp => cp.p.TypId == model.TypId);
                    // The total is counted over the filtered query before paging, so it reports
                    // all matches rather than the size of one page.
                    totle = query.Count();
                    var results = new List<PlatformCarConfigInfo>();
                    // Higher history Ids come first. pageIndex starts at 1: pageIndex 3 with
                    // pageSize 20 skips 40 rows and takes rows 41 to 60. ToList runs the query
                    // before conversion, so ConverToPlatformCarConfigInfo runs in memory on each
                    // joined pair.
                    query.OrderByDescending(cp => cp.c.Id).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList().ForEach(
                        p =>
                        {
                            results.Add(ConverToPlatformCarConfigInfo(p.c, p.p));
                        });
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
