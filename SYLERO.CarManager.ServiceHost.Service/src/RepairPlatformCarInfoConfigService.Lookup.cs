/*
 * Loads the repair-platform configuration stored for one repair order or task id and one
 * configuration type, and builds it into a nested result. The config row and its platform car info
 * come first, then its production systems with their inner types and each inner type's non-deleted
 * devices, documents and software, then its config groups with their equipment, documents,
 * software and parameters. IsHave only tests whether such a config row exists. Each method opens
 * its own entity context and disposes it on return, and they share only the converters and
 * _systemService of the partial class.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class RepairPlatformCarInfoConfigService : IRepairPlatformCarInfoConfigService
    {
        /// <summary>
        /// Returns null when no config matches. Otherwise it returns the first match, even if
        /// several rows share the same id and type.
        /// </summary>
        public RepairPlatformCarInfoConfigInfo GetRepairPlatformCarInfoConfigInfo(int repairOrderOrTaskId, RepairPlatformCarInfoConfigType type)
        {
            try
            {
                using (var entity = new SYLEROCarManagerEntities())
                {
                    // The inner join drops any config whose PlatformCarInfoId matches no
                    // PlatformCarInfo row, so such a config reads as absent. The enum is cast to
                    // int to compare with the stored column.
                    var query = entity.RepairPlatformCarInfoConfigs.Join(entity.PlatformCarInfoes, c => c.PlatformCarInfoId, p => p.Id, (c, p) => new { c, p })
                    .Where(cp => cp.c.RepairOrderOrTaskId == repairOrderOrTaskId && cp.c.Type == (int)type).FirstOrDefault();
                    if (query == null) return null;
                    // The converter gets the full staff and customer tables as in-memory lists to
                    // resolve ids against.
                    var result = ConverToRepairPlatformCarInfoConfigInfo(query.c, query.p, entity.StaffInfoes.ToList(), entity.CustomerInfoes.ToList());
                    var staffs = entity.StaffInfoes.ToList();
                    // These lookup lists are loaded once and reused for every production system in
                    // the loop below.
                    var facts = entity.FactoryInfoes.ToList();
                    var types = entity.SystemTypes.ToList();
                    // The query is deferred and runs when the foreach enumerates it, so the nested
                    // queries are issued per system row on the same context.
                    var systems = entity.RepairPlatformProductionSystemInfoes.Where(s => s.PlatformConfigInfoId == query.c.Id);
                    foreach (var item in systems)
                    {
                        var system = entity.ProductionSystems.Where(p => p.Id == item.ProductionSystemId).FirstOrDefault();
                        var cs = entity.SystemInfoes.Where(s => s.Id == item.SystemId).FirstOrDefault();
                        var SystemInfo  = ConverToPlatformSystemInfo(item, system, cs, staffs, facts, types);
                        // The converter's SystemInfo is replaced by the full record from the
                        // system service, looked up by the matched SystemInfo id.
                        SystemInfo.SystemInfo = _systemService.GetSystemInfoById(cs.Id);
                        var inerTypes = entity.RepairPlatformSystemInerTypes.Where(t => t.PlatformProductSystemId == item.Id);
                        foreach (var inertype in inerTypes)
                        {
                            var inerTypeInfo = CoverToPlatformSystemInerTypeInfo(inertype);
                            // Link rows flagged IsDelete 1 are skipped. The join also drops links
                            // whose DeviceId has no DeviceInfo row; documents and software below
                            // follow the same rule.
                            var devices = entity.RepairPlatformSystemDevices.Join(entity.DeviceInfoes, pd => pd.DeviceId, d => d.Id, (pd, d) => new { pd, d })
                                .Where(e => e.pd.InnerTypeId == inertype.Id && e.pd.IsDelete != 1);
                            foreach (var device in devices)
                            {
                                inerTypeInfo.PlatformSystemDeviceInfos.Add(CoverToPlatformSystemDeviceInfo(device.pd, device.d));
                            }
                            var docments = entity.RepairPlatformSystemDocments.Join(entity.DocmentInfoes, pd => pd.DocmentId, d => d.Id, (pd, d) => new { pd, d })
                                .Where(e => e.pd.InerTypeId == inertype.Id && e.pd.IsDelete != 1);
                            foreach (var docment in docments)
                            {
                                inerTypeInfo.PlatformSystemDocmentInfos.Add(CoverToPlatformSystemDocmentInfo(docment.pd, docment.d));
                            }
                            var softwares = entity.RepairPlatformSystemSoftWares.Join(entity.SoftWareInfoes, pd => pd.SoftWareId, d => d.Id, (pd, d) => new { pd, d })
                                .Where(e => e.pd.InerTypeId == inertype.Id && e.pd.IsDelete != 1);
                            foreach (var software in softwares)
                            {
                                inerTypeInfo.PlatformSystemSoftWareInfos.Add(CoverToPlatformSystemSoftWareInfo(software.pd, software.d));
                            }
                            // The inner type is attached only after its device, document and
                            // software lists are filled.
                            SystemInfo.PlatformSystemInerTypeInfos.Add(inerTypeInfo);
                        }
                        result.PlatformSystemInfos.Add(SystemInfo);
                    }
                    // Groups, and the equipment, documents, software and parameters under them,
                    // are not filtered on any delete flag, unlike the system links above.
                    var groups = entity.RepairPlatformConfigGroups.Where(g => g.PlatformCarConfigId == query.c.Id);
                    foreach (var group in groups)
                    {
                        var groupInfo = ConverToPlatformConfigGroupInfo(group);
                        var equipments = entity.RepairPlatformEquipments.Where(e => e.PlatformConfigGorupId == group.Id);
                        foreach (var equipment in equipments)
                        {
                            groupInfo.PlatformEquipmentInfos.Add(ConverToPlatformEquipmentInfo(equipment));
                        }
                        var docments = entity.RepairPlatformDocments.Where(d => d.PlatformConfigGorupId == group.Id);
                        foreach (var docment in docments)
                        {
                            // FirstOrDefault yields null when DocmentId matches no DocmentInfo,
                            // and that null is passed to the converter unchanged; software below
                            // works the same way.
                            var docmentInfo = entity.DocmentInfoes.Where(d => d.Id == docment.DocmentId).FirstOrDefault();
                            groupInfo.DocmentInfos.Add(ConverToPlatformDocmentInfo(docment, docmentInfo));
                        }
                        var softwares = entity.RepairPlatformSoftWares.Where(s => s.PlatformConfigGorupId == group.Id);
                        foreach (var software in softwares)
                        {
                            var softwareInfo = entity.SoftWareInfoes.Where(s => s.Id == software.SoftWareId).FirstOrDefault();
                            groupInfo.SoftWareInfos.Add(ConverToPlatformSoftWareInfo(software, softwareInfo));
                        }
                        var parameters = entity.RepairPlatformParameters.Where(p => p.PlatformConfigGorupId == group.Id);
                        foreach (var parameter in parameters)
                        {
                            groupInfo.PlatformParameterInfos.Add(ConverToPlatformParameterInfo(parameter));
                        }
                        result.PlatformConfigGorupInfos.Add(groupInfo);
                    }
                    return result;
                }
            }
            catch
            {
                // A bare throw rethrows the original exception with its stack trace, so callers
                // see any database or conversion failure as-is.
                throw;
            }
        }

        public bool IsHave(int repairOrderOrTaskId, RepairPlatformCarInfoConfigType type) 
        {
            try 
            {
                using (var entity = new SYLEROCarManagerEntities()) 
                {
                    // Uses the same id and type filter as the lookup but without the car info
                    // join, so it returns true even for a config whose platform car info is
                    // missing.
                    return entity.RepairPlatformCarInfoConfigs.Where(c => c.RepairOrderOrTaskId == repairOrderOrTaskId && c.Type == (int)type).FirstOrDefault() != null;
                }
            }
            catch 
            {
                throw;
            }
        }
    }
}
