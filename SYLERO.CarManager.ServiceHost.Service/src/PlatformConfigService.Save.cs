/*
 * Writes a platform car configuration's production systems and configuration groups into a context
 * the caller supplies, converting each model to its entity. Each parent row is saved at once so
 * that its Id can be copied into its children as the link. SavePlatformSystem also saves again for
 * each type item, while the leaf rows (documents, devices, software, equipment and parameters) are
 * only added and stay pending until the caller saves. Both methods only insert; they never update
 * or delete.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlatformConfigService : IPlatformConfigService
    {
        /// <summary>
        /// 保存车统的生产系统及其类型项（资料、设备、软件）
        /// </summary>
        private void SavePlatformSystem(SYLEROCarManagerEntities db, PlatformSystemInfo model, int carConfigId)
        {
            var system = ConverToPlatformProductionSystemInfo(model);
            system.PlatformConfigInfoId = carConfigId;
            db.PlatformProductionSystemInfoes.Add(system);
            // Saving here gives system.Id the stored row's key, which every type row below needs.
            db.SaveChanges();
            model.PlatformSystemInerTypeInfos.ForEach(inerType =>
            {
                var type = CoverToPlatformSystemInerType(inerType);
                type.PlatformProductSystemId = system.Id;
                db.PlatformSystemInerTypes.Add(type);
                db.SaveChanges();
                // Only the child list matching the item's Type is written. The other lists on the
                // same item, and any Type outside these three cases, add nothing.
                switch (inerType.Type)
                {
                    case InrgroupType.DOCUMNET:
                        inerType.PlatformSystemDocmentInfos.ForEach(pd => { var doc = ConverToPlatformSystemDocment(pd); doc.InerTypeId = type.Id; db.PlatformSystemDocments.Add(doc); });
                        break;
                    case InrgroupType.EQUIPMENT:
                        inerType.PlatformSystemDeviceInfos.ForEach(pd => { var dev = CoverToPlatformSystemDevice(pd); dev.InnerTypeId = type.Id; db.PlatformSystemDevices.Add(dev); });
                        break;
                    case InrgroupType.SOFTWARE:
                        inerType.PlatformSystemSoftWareInfos.ForEach(ps => { var soft = CoverToPlatformSystemSoftWare(ps); soft.InerTypeId = type.Id; db.PlatformSystemSoftWares.Add(soft); });
                        break;
                }
            });
        }

        /// <summary>
        /// 保存车统的配置组及其装置、文档、参数、软件
        /// </summary>
        private void SavePlatformConfigGroup(SYLEROCarManagerEntities db, PlatformConfigGroupInfo model, int carConfigId)
        {
            var group = ConverToPlatformConfigGroupInfo(model);
            group.PlatformCarConfigId = carConfigId;
            db.PlatformConfigGroups.Add(group);
            // Saved first so group.Id can link the four child collections below, which are added
            // but left unsaved.
            db.SaveChanges();
            model.PlatformEquipmentInfos.ForEach(e => { var eq = ConverToPlatformEquipment(e); eq.PlatformConfigGorupId = group.Id; db.PlatformEquipments.Add(eq); });
            model.DocmentInfos.ForEach(d => { var doc = ConverToPlatformDocment(d); doc.PlatformConfigGorupId = group.Id; db.PlatformDocments.Add(doc); });
            model.PlatformParameterInfos.ForEach(p => { var para = ConverToPlatformParameter(p); para.PlatformConfigGorupId = group.Id; db.PlatformParameters.Add(para); });
            model.SoftWareInfos.ForEach(s => { var soft = ConverToPlatformSoftWare(s); soft.PlatformConfigGorupId = group.Id; db.PlatformSoftWares.Add(soft); });
        }
    }
}
