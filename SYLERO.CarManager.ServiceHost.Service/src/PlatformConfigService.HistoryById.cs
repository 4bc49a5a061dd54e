/*
 * Loads one historical platform car configuration by its history record Id and builds it into a
 * PlatformCarConfigInfo tree. A single entity context serves the whole build. The root history
 * config is joined to its car. Then come its production systems, each with inner types that are
 * filled with documents, software or devices by type. Last come its configuration groups, with
 * their equipment, documents, software and parameters. Each child's link field copies the Id of
 * the parent model as its converter produced it. Queries are deferred, so every nested query runs
 * once per outer row as the loops enumerate.
 */
namespace SYLERO.CarManager.ServiceHost.Service
{
    using System;
    using System.Linq;
    using SYLERO.CarManager.ServiceHost.Entity;
    using SYLERO.CarManager.ServiceHost.Model;
    using SYLERO.CarManager.ServiceHost.IService;

    public partial class PlatformConfigService : IPlatformConfigService
    {
        /// <summary>
        /// 根据Id获取历史车辆配置信息
        /// </summary>
        public PlatformCarConfigInfo GetHistoryPlatformCarConfigInfoById(int Id)
        {
            try
            {
                // The context must outlive all nested enumerations below. It is disposed when the
                // block exits, by return or by exception.
                using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
                {
                    // This is an inner join on the nullable PlatformCarInfoId, and casting p.Id to
                    // int? lets the key types match. A history config whose car id is null or
                    // points to no car is dropped, so the method returns null for it just as for
                    // an unknown Id.
                    var query = entity.HistoryPlatformCarInfoConfigs.Join(entity.PlatformCarInfoes, c => c.PlatformCarInfoId, p => (int?)p.Id,
                               (c, p) => new { c = c, p = p }).FirstOrDefault(cp => cp.c.Id == Id);//获取指定Id的配置
                    // A missing config or car yields null rather than an exception, so callers
                    // must check the result.
                    if (query == null)
                    {
                        return null;
                    }
                    //装载到车辆配置类
                    PlatformCarConfigInfo platformCarConfigInfo = ConverToPlatformCarConfigInfo(query.c, query.p);
                    //装载到车辆系统类
                    var platformSystemInfo = entity.HistoryPlatformProductionSystemInfoes.Join(entity.SystemInfoes, pls => pls.SystemId, ps => (int?)ps.Id,
                        (pls, ps) => new { pls = pls, ps = ps }).Where(e => e.pls.HistoryPlatformConfigInfoId == query.c.Id);
                    // Systems are matched by the history config's own Id. The join with
                    // SystemInfoes drops rows whose SystemId is null or has no match.
                    foreach (var item in platformSystemInfo)
                    {
                        // An empty ProductionSystem is supplied as the middle argument, so any
                        // fields the converter reads from it carry their default values.
                        PlatformSystemInfo systemInfo = ConverToPlatformSystemInfo(item.pls, new ProductionSystem(), item.ps);
                        systemInfo.PlatformCarConfigId = platformCarConfigInfo.Id;
                        //装载到车辆系统组装类
                        var platformSystemInerType = entity.HistoryPlatformSystemInerTypes.Where(t => t.HistoryPlatformProductSystemId == item.pls.Id);
                        // Inner types are queried separately for each system row.
                        foreach (var type in platformSystemInerType)
                        {
                            PlatformSystemInerTypeInfo sInerTypeInfo = CoverToPlatformSystemInerTypeInfo(type);
                            sInerTypeInfo.PlatformSystemInfoId = systemInfo.Id;
                            // Type decides which single child list is filled. A type matching none
                            // of the three cases is still attached below, with empty child lists.
                            switch (sInerTypeInfo.Type)
                            {
                                case InrgroupType.Docment:

                                    // Document links join DocmentInfoes on DocmentId, so links
                                    // with a null or dangling DocmentId are skipped here.
                                    var platformSystemDocmentInfos = entity.HistoryPlatformSystemDocments.Join(entity.DocmentInfoes,
                                        pd => pd.DocmentId, d => (int?)d.Id, (pd, d) => new { pd = pd, d = d }).Where(e => e.pd.HistoryInerTypeId == type.Id);
                                    foreach (var systemDocmentInfo in platformSystemDocmentInfos)
                                    {
                                        PlatformSystemDocmentInfo docmentInfo = CoverToPlatformSystemDocmentInfo(systemDocmentInfo.pd, systemDocmentInfo.d);
                                        docmentInfo.InerTypeId = sInerTypeInfo.Id;
                                        sInerTypeInfo.PlatformSystemDocmentInfos.Add(docmentInfo);
                                    }
                                    break;
                                case InrgroupType.SoftWare:
                                    var platformSystemSoftWareInfos = entity.HistoryPlatformSystemSoftWares.Join(entity.SoftWareInfoes,
                                        ps => ps.SoftWareId, s => (int?)s.Id, (ps, s) => new { ps = ps, s = s }).Where(e => e.ps.HistoryInerTypeId == type.Id);
                                    foreach (var systemSoftWareInfo in platformSystemSoftWareInfos)
                                    {
                                        PlatformSystemSoftWareInfo softWareInfo = CoverToPlatformSystemSoftWareInfo(systemSoftWareInfo.ps, systemSoftWareInfo.s);
                                        softWareInfo.InerTypeId = sInerTypeInfo.Id;
                                        sInerTypeInfo.PlatformSystemSoftWareInfos.Add(softWareInfo);
                                    }
                                    break;
                                case InrgroupType.Device:
                                    // Device rows filter on HistoryInnerTypeId and set InnerTypeId
                                    // (double n), unlike the document and software branches.
                                    var platformSystemDeviceInfos = entity.HistoryPlatformSystemDevices.Join(entity.DeviceInfoes,
                                        pd => pd.DeviceId, d => (int?)d.Id, (pd, d) => new { pd = pd, d = d }).Where(e => e.pd.HistoryInnerTypeId == type.Id);
                                    foreach (var systemDeviceInfo in platformSystemDeviceInfos)
                                    {
                                        PlatformSystemDeviceInfo deviceInfo = CoverToPlatformSystemDeviceInfo(systemDeviceInfo.pd, systemDeviceInfo.d);
                                        deviceInfo.InnerTypeId = sInerTypeInfo.Id;
                                        sInerTypeInfo.PlatformSystemDeviceInfos.Add(deviceInfo);
                                    }
                                    break;
                            }
                            systemInfo.PlatformSystemInerTypeInfos.Add(sInerTypeInfo);
                        }
                        platformCarConfigInfo.PlatformSystemInfos.Add(systemInfo);
                    }

                    //装载到车辆配置组类
                    var platformConfigGroups = entity.HistoryPlatformConfigGroups.Where(g => g.HistoryPlatformCarConfigId == query.c.Id);
                    // Groups hang off the same history config Id. Each group issues four further
                    // queries: equipment, documents, software and parameters.
                    foreach (var item in platformConfigGroups)
                    {
                        //装载到车辆配置组类
                        PlatformConfigGroupInfo platformConfigGroupInfo = ConverToPlatformConfigGroupInfo(item);
                        //装载到车辆配置组装备类
                        var platformEquipment = entity.HistoryPlatformEquipments.Where(e => e.HistoryPlatformConfigGorupId == item.Id);
                        foreach (var equ in platformEquipment)
                        {
                            PlatformEquipmentInfo equipmentInfo = ConverToPlatformEquipmentInfo(equ);
                            equipmentInfo.PlatformConfigGorupId = platformConfigGroupInfo.Id;
                            platformConfigGroupInfo.PlatformEquipmentInfos.Add(equipmentInfo);
                        }
                        //装载到车辆配置组文档类
                        var platformDocment = entity.HistoryPlatformDocments.Where(e => e.HistoryPlatformConfigGorupId == item.Id);
                        foreach (var doc in platformDocment)
                        {
                            // Unlike the system branch, group documents are looked up one at a
                            // time instead of joined. A link with no matching DocmentInfo is kept,
                            // and null is passed to the converter.
                            var docInfo = entity.DocmentInfoes.FirstOrDefault(e => e.Id == doc.DocmentId);
                            PlatformDocmentInfo DocmentInfo = ConverToPlatformDocmentInfo(doc, docInfo);
                            DocmentInfo.PlatformConfigGorupId = platformConfigGroupInfo.Id;
                            platformConfigGroupInfo.DocmentInfos.Add(DocmentInfo);
                        }
                        //装载到软件信息表
                        var platformSoft = entity.HistoryPlatformSoftWares.Where(e => e.HistoryPlatformConfigGorupId == item.Id);
                        foreach (var soft in platformSoft)
                        {
                            // This uses the same per-row lookup as group documents: softInfo may
                            // be null, and the row is still added.
                            var softInfo = entity.SoftWareInfoes.FirstOrDefault(e => e.Id == soft.SoftWareId);
                            PlatformSoftWareInfo softWareInfo = ConverToPlatformSoftWareInfo(soft, softInfo);
                            softWareInfo.PlatformConfigGorupId = platformConfigGroupInfo.Id;
                            platformConfigGroupInfo.SoftWareInfos.Add(softWareInfo);
                        }
                        //装载到车辆配置安全性参数类
                        var platformParem = entity.HistoryPlatformParameters.Where(e => e.HistoryPlatformConfigGorupId == item.Id);
                        foreach (var parem in platformParem)
                        {
                            PlatformParameterInfo ParemInfo = ConverToPlatformParameterInfo(parem);
                            ParemInfo.PlatformConfigGroupId = platformConfigGroupInfo.Id;
                            platformConfigGroupInfo.PlatformParameterInfos.Add(ParemInfo);
                        }
                        platformCarConfigInfo.PlatformConfigGorupInfos.Add(platformConfigGroupInfo);
                    }
                    // Every list has been filled from materialised rows before the using block
                    // ends and the context is disposed.
                    return platformCarConfigInfo;
                }
            }
            catch
            {
                // throw; rethrows with the original stack trace, so callers see the data-access
                // exception unchanged. The context has already been disposed by then.
                throw;
            }
        }
    }
}
