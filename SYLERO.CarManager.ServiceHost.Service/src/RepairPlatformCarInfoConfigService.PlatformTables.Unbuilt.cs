/*
 * Copies platform configuration models into repair-platform rows through db, adding rows that are
 * missing. For systems and config groups it also refreshes rows that already exist. The system
 * overload handles rows top-down: first the repair system row, then each of its sub-types, then
 * the documents, devices or software under a sub-type, because each child stores the Id of the row
 * above it. A new parent is saved at once so that its Id is filled in before children copy it. The
 * group overload follows the same find-or-create pattern for a config group and its four item
 * lists, but it only adds missing items. AddToPlatformTables reads back, per group, the rows of
 * the four item tables that point at that group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Data.Entity.Validation;
using SYLERO.CarManager.ServiceHost.IService;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 平台索引配置文件的服务
    /// </summary>
    public partial class RepairPlatformCarInfoConfigService : IRepairPlatformCarInfoConfigService
    {
        #region 配置ConfigGroup中多个表数据表
        /// <summary>
        /// 根据传入的平台组索引配置Info将所有的表(skw,doc,equt,para)数据到RepairPlatformSoftWare等对应的在线编辑表中.
        /// </summary>
        public void AddToPlatformTables(List<SYLERO.CarManager.ServiceHost.Entity.RepairPlatformConfigGroup> data)
        {
            // There is one list per item table, and each group's matching rows are appended to it,
            // so a group that appears twice in data has its rows gathered twice.
            var allPlatformSoftWare = new List<SYLERO.CarManager.ServiceHost.Entity.RepairPlatformSoftWare>();
            var allPlatformDocment = new List<SYLERO.CarManager.ServiceHost.Entity.RepairPlatformDocment>();
            var allPlatformEquipment = new List<RepairPlatformEquipment>();
            var allPlatformParameter = new List<SYLERO.CarManager.ServiceHost.Entity.RepairPlatformParameter>();

            // Four queries run per group, each matching PlatformConfigGorupId, the column that the
            // group overload of CoverToPlatformTables fills with the group's Id.
            data.ForEach(g =>
            {
                //repairplatformconfiggroup组索引中的配置项
                allPlatformSoftWare.AddRange(db.RepairPlatformSoftWares.Where(s => s.PlatformConfigGorupId == g.Id));
                allPlatformDocment.AddRange(db.RepairPlatformDocments.Where(d => d.PlatformConfigGorupId == g.Id));
                allPlatformEquipment.AddRange(db.RepairPlatformEquipments.Where(e => e.PlatformConfigGorupId == g.Id));
                allPlatformParameter.AddRange(db.RepairPlatformParameters.Where(p => p.PlatformConfigGorupId == g.Id));
            });
        }
        #endregion
        #region CoverToPlatform...

        /// <summary>
       /// 根据传入的PlatSysInfo生成RepairPlatform对应的设备系统实例
       /// 并将对应的相关配置项加入到与对应的配置项表中(skw,doc,dby,...)
       /// </summary>
       /// <param name="systemInfo">不能必null</param>
        private void CoverToPlatformTables(SYLERO.CarManager.ServiceHost.Model.PlatformSystemInfo systemInfo)
        {
            // An existing row is matched by HistoryPlatformSystemInfoId, which holds the source
            // model's Id, not by the row's own key, so calling this again with the same systemInfo
            // updates that row instead of adding a second one.
            var system = db.RepairPlatformProductionSystemInfos.FirstOrDefault(p => p.HistoryPlatformSystemInfoId == systemInfo.Id);
            if (system == null)
            {
                // The new row is saved at once so that system.Id holds its stored value before
                // sub-types copy it into PlatformProductSystemId; result keeps the count that
                // SaveChanges returns.
                system = cna.CoverToRepairPlatformProductionSystemInfo(systemInfo);
                db.RepairPlatformProductionSystemInfos.Add(system);
                result = db.SaveChanges();
            }
            else
            {
                // For an existing row, every listed field is overwritten from the model, and these
                // edits are only tracked here.
                system.HistoryPlatformSystemInfoId = systemInfo.Id;
                system.Name = systemInfo.Name;
                system.ProductionId = systemInfo.ProductionId;
                system.SystemId = systemInfo.SystemId;
                system.Type = systemInfo.Type;
                system.Undeletable = systemInfo.Undeletable;
            }
            // Only new systems and sub-types are saved inside this method. All other adds and in-place edits
            // stay pending in the context until it is saved again.
            systemInfo.PlatformSystemInerTypeInfos.ForEach(pt =>
                {
                    // Sub-types are matched the same way, by the history id that equals pt.Id.
                    var inerType = db.RepairPlatformSystemInerTypes.FirstOrDefault(t => t.HistoryPlatformSystemInerTypeInfoId == pt.Id);
                    if (inerType == null)
                    {
                        inerType = cna.CoverToRepairPlatformSystemInerType(pt);
                        inerType.PlatformProductSystemId = system.Id;
                        db.RepairPlatformSystemInerTypes.Add(inerType);
                        // Saving here gives inerType.Id its stored value, which each document,
                        // device or software row below takes as its owner.
                        result = db.SaveChanges();
                    }
                    else
                    {
                        // The owner is taken from the repair system row found above.
                        inerType.PlatformProductSystemId = system.Id;
                        inerType.Type = (int)pt.Type;
                        inerType.TypeName = pt.TypeName;
                        // On this path PlatformSystemInerTypeId receives pt.Id, the same value the
                        // lookup matched against HistoryPlatformSystemInerTypeInfoId.
                        inerType.PlatformSystemInerTypeId = pt.Id;
                    }
                    // Only the child list that matches pt.Type is copied, and a sub-type of any
                    // other InrgroupType gets no children here; for example, a pt whose Type is
                    // Device copies PlatformSystemDeviceInfos and ignores its document and
                    // software lists.
                    switch (pt.Type)
                    {
                        /*文档*/
                        case InrgroupType.Document:
                            // The source infos are appended to allPlatformSystemDocmentInfos
                            // before they are converted.
                            allPlatformSystemDocmentInfos.AddRange(pt.PlatformSystemDocmentInfos);
                            pt.PlatformSystemDocmentInfos.ForEach(doc =>
                                {
                                    // Unlike the system and sub-type lookups, a document is
                                    // matched by the repair row's own Id equal to the info's
                                    // HistoryPlatformSystemDocmentInfoId.
                                    var docment = db.RepairPlatformSystemDocments.FirstOrDefault(d => d.Id == doc.HistoryPlatformSystemDocmentInfoId);
                                    if (docment == null)
                                    {
                                        docment = cna.ConverToRepairPlatformSystemDocment(doc);
                                        // inerType.Id is cast to int for the owner column, and the
                                        // new document is added but not saved in this method.
                                        docment.InerTypeId = (int)inerType.Id;
                                        db.RepairPlatformSystemDocments.Add(docment);
                                    }
                                    else {                                       
                                        // In the update branch, as for a new copy, the owner is
                                        // the Id of the sub-type row handled above.
                                        docment.InerTypeId = (int)inerType.Id;
                                        docment.ProductionDocmentId = doc.ProductionDocmentId;
                                        docment.DocmentId = doc.DocmmentId;
                                        docment.PlatformSystemDocmentId = doc.Id;
                                    }
                                });
                            break;
                        /*设备器件的显示*/
                        case InrgroupType.Device:
                            // Device infos are collected in allPlatformSystemDeviceInfos before
                            // they are converted.
                            allPlatformSystemDeviceInfos.AddRange(pt.PlatformSystemDeviceInfos);
                            pt.PlatformSystemDeviceInfos.ForEach(dev =>
                            {
                                // As with documents, the row is found by its own Id equal to the
                                // info's history id.
                                var device = db.RepairPlatformSystemDevices.FirstOrDefault(d => d.Id == dev.HistoryPlatformSystemDeviceInfoId);
                                if (device == null)
                                {
                                    device = cna.CoverToRepairPlatformSystemDevice(dev);
                                    device.InnerTypeId = (int)inerType.Id;
                                    // The new device is only added to the context; it is written
                                    // when the context is next saved.
                                    db.RepairPlatformSystemDevices.Add(device);
                                }
                                else
                                {
                                    device.InnerTypeId = (int)inerType.Id;
                                    device.ProductionDeviceId = (int)(dev.ProductionDeviceId);
                                    device.DeviceId = dev.DeviceId;
                                    // At run time dev must be a ProductionDeviceInfo, because this
                                    // cast throws InvalidCastException for any other type.
                                    device.No = ((ProductionDeviceInfo)dev).No;
                                    device.PlatformSystemDeviceId = (int)dev.Id;
                                }
                            });
                            break;
                        /*软件显示*/
                        case InrgroupType.SoftWare:
                            // Software infos are collected in allPlatformSystemSoftWareInfos
                            // before they are converted.
                            allPlatformSystemSoftWareInfos.AddRange(pt.PlatformSystemSoftWareInfos);
                            pt.PlatformSystemSoftWareInfos.ForEach(soft =>
                            {
                                // Software rows use the same lookup, the row's Id against
                                // HistoryPlatformSystemSoftWareInfoId.
                                var software = db.RepairPlatformSystemSoftWares.FirstOrDefault(d => d.Id == soft.HistoryPlatformSystemSoftWareInfoId);
                                if (software == null)
                                {
                                    software = cna.CoverToRepairPlatformSystemSoftWare(soft);
                                    software.InerTypeId = (int)inerType.Id;
                                    // The new software row stays pending in the context, like new
                                    // documents and devices.
                                    db.RepairPlatformSystemSoftWares.Add(software);
                                }
                                else
                                {
                                    software.InerTypeId = (int)inerType.Id;
                                    software.ProductionSoftWareId = (int)(soft.ProductionSoftWareId);
                                    software.SoftWareId = soft.SoftWareId;
                                    software.PlatformSystemSoftWareId = (int)soft.Id;
                                }
                            });
                            break;
                    }
                });
        }
        /// <summary>
        /// 根据传入的platformGroupinfo生成RepairPlatformConfigGroup数据表对应的实体
        /// 并将对应的相关配置项加入到与对应的配置项表中(skw,doc,dby,...)
        /// </summary>
        private void CoverToPlatformTables(SYLERO.CarManager.ServiceHost.Model.PlatformConfigGroupInfo groupinfo)
        {
            //生成组索引实体
            var group = db.RepairPlatformConfigGroups.FirstOrDefault(s => s.HistoryPlatformConfigGroupInfoId == groupinfo.Id);
            // The group uses the same find-or-create pattern as systems, and a new group is saved
            // at once so that group.Id is set before the item rows copy it into
            // PlatformConfigGorupId.
            if (group == null)
            {
                group = cna.CoverToRepairPlatformConfigGroup(groupinfo);
                db.RepairPlatformConfigGroups.Add(group);
                result = db.SaveChanges();
            }
            else
            {
                // For an existing group only the name is refreshed, and the change is only
                // tracked.
                group.HistoryPlatformConfigGroupInfoId = groupinfo.Id;
                group.Name = groupinfo.Name;
            }
            #region [.]
            //生成软件配置项实体
            foreach (var softwareInfo in groupinfo.PlatformSoftWareInfos)
            {
                // Items are keyed by their history id, and an item already present is left as it
                // is, so changed fields in softwareInfo do not reach an existing row.
                var rs = db.RepairPlatformSoftWares.FirstOrDefault(p => p.HistoryPlatformSoftWareInfoId == softwareInfo.Id);
                if (rs == null)
                {
                    rs = cna.CoverToRepairPlatformSoftWare(softwareInfo);
                    rs.PlatformConfigGorupId = group.Id;
                    // New items are added but not saved, and the same holds for the three loops
                    // below.
                    db.RepairPlatformSoftWares.Add(rs);
                }
            }
            //生成文档配置项实体
            foreach (var docmentInfo in groupinfo.PlatformDocmentInfos)
            {
                // Documents use the same rule: only an info with no row whose
                // HistoryPlatformDocmentInfoId matches gets a new row.
                var rd = db.RepairPlatformDocments.FirstOrDefault(d => d.HistoryPlatformDocmentInfoId == docmentInfo.Id);
                if (rd == null)
                {
                    rd = cna.CoverToRepairPlatformDocment(docmentInfo);
                    rd.PlatformConfigGorupId = group.Id;
                    db.RepairPlatformDocments.Add(rd);
                }
            }
            //生成设备配置实体
            foreach (var equipmentInfo in groupinfo.PlatformEquipmentInfos)
            {
                // Equipment infos are matched on HistoryPlatformEquipmentInfoId, and missing ones
                // are attached to this group.
                var re = db.RepairPlatformEquipments.FirstOrDefault(e => e.HistoryPlatformEquipmentInfoId == equipmentInfo.Id);
                if (re == null)
                {
                    re = cna.CoverToRepairPlatformEquipment(equipmentInfo);
                    re.PlatformConfigGorupId = group.Id;
                    db.RepairPlatformEquipments.Add(re);
                }
            }
            //生成参数配置实体
            foreach (var parameInfo in groupinfo.PlatformParameterInfos)
            {
                // Parameter infos follow the same pattern, keyed by
                // HistoryPlatformParameterInfoId.
                var rpara = db.RepairPlatformParameters.FirstOrDefault(p => p.HistoryPlatformParameterInfoId == parameInfo.Id);
                if (rpara == null)
                {
                    rpara = cna.CoverToRepairPlatformParameter(parameInfo);
                    rpara.PlatformConfigGorupId = group.Id;
                    db.RepairPlatformParameters.Add(rpara);
                }
            }
            #endregion

        }

        #endregion


    }
}
