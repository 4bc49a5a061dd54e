/*
 * Writes platform configuration models into the entity context held in db and copies them into
 * history tables. Production systems are upserted with their inner types, and each inner type with
 * its document, device or software rows; config groups are upserted with their software, document,
 * equipment or parameter rows. Upserts look a row up by the model's Id and, when none is found,
 * convert the model through cover and add it; parents are saved at once so their generated Id can
 * be stamped on their children. Several methods append to class-level all… lists, and nothing here
 * clears them, so they grow across calls. SaveHistory uses its own context and writes a snapshot
 * under an existing history record, saving each parent before its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Common;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlatformConfigService : ServiceHost.IService.IPlatformConfigService
    {
        #region 设置
        /// <summary>
        /// Upserts one inner type of a system and then the child rows of the one kind its Type
        /// names. The value returned is only whether the final SaveChanges wrote rows, so an inner
        /// type inserted earlier in the call, with no child changes after it, returns false.
        /// </summary>
        bool UpdatePlatformSystemInerType_Device(PlatformProductionSystemInfo system, PlatformSystemInerTypeInfo pt)
        {
            bool result = false;
            var inerType = db.PlatformSystemInerTypes.FirstOrDefault(t => t.Id == pt.Id);
            if (inerType == null)//新增
            {
                inerType = cover.CoverToPlatformSystemInerType(pt);
                inerType.PlatformProductSystemId = system.Id;
                db.PlatformSystemInerTypes.Add(inerType);
                result = db.SaveChanges() > 0;
                // The save fills in the new row's Id, which is then used as the
                // InerTypeId/InnerTypeId of the child rows below.
            }
            else//修改
            {
                // These edits are not saved here; the SaveChanges at the end of the method writes
                // them together with the child changes.
                inerType.PlatformProductSystemId = system.Id;
                inerType.Type = (int)pt.Type;
                inerType.TypeName = pt.TypeName;
            }
            // Only the list that matches pt.Type is read; with Type 设备, for example, any documents
            // or software sent in pt are ignored. Any other Type goes straight to the final save.
            switch (pt.Type)
            {
                case InrgroupType.文档:
                    // The sent models are appended to a class-level list that is not cleared here,
                    // so repeated calls keep adding to it; AddRange throws if the sent list is
                    // null.
                    allPlatformSystemDocmentInfos.AddRange(pt.PlatformSystemDocmentInfos);

                    foreach (var doc in pt.PlatformSystemDocmentInfos)
                    {
                        // A doc whose Id matches no stored row is inserted; a matching row is
                        // moved under this inner type and takes the sent ids.
                        var docment = db.PlatformSystemDocments.FirstOrDefault(d => d.Id == doc.Id);
                        if (docment == null)
                        {
                            PlatformSystemDocment nd = cover.ConverToPlatformSystemDocment(doc);
                            nd.InerTypeId = inerType.Id;
                            db.PlatformSystemDocments.Add(nd);
                        }
                        else
                        {
                            docment.InerTypeId = inerType.Id;
                            docment.ProductionDocmentId = doc.ProductionDocmentId;
                            docment.DocmentId = doc.DocmmentId;
                        }
                    }
                    break;
                case InrgroupType.设备:
                    allPlatformSystemDeviceInfos.AddRange(pt.PlatformSystemDeviceInfos);
                    foreach (var dev in pt.PlatformSystemDeviceInfos)
                    {
                        // Same pattern as for documents, and an existing device also takes the
                        // sent No.
                        PlatformSystemDevice device = db.PlatformSystemDevices.FirstOrDefault(d => d.Id == dev.Id);
                        //new device
                        if (device == null)
                        {
                            PlatformSystemDevice nd = cover.CoverToPlatformSystemDevice(dev);
                            nd.InnerTypeId = inerType.Id;
                            db.PlatformSystemDevices.Add(nd);
                        }
                        else
                        {
                            device.InnerTypeId = inerType.Id;
                            device.ProductionDeviceId = dev.ProductionDeviceId;
                            device.DeviceId = dev.DeviceId;
                            device.No = dev.No;
                        }
                    }
                    break;
                case InrgroupType.软件:
                    allPlatformSystemSoftWareInfos.AddRange(pt.PlatformSystemSoftWareInfos);

                    foreach (var soft in pt.PlatformSystemSoftWareInfos)
                    {
                        // Same pattern for software rows, keyed by the software model's Id.
                        var software = db.PlatformSystemSoftWares.FirstOrDefault(d => d.Id == soft.Id);
                        if (software == null)
                        {
                            PlatformSystemSoftWare nd = cover.CoverToPlatformSystemSoftWare(soft);
                            nd.InerTypeId = inerType.Id;
                            db.PlatformSystemSoftWares.Add(nd);
                        }
                        else
                        {
                            software.InerTypeId = inerType.Id;
                            software.ProductionSoftWareId = soft.ProductionSoftWareId;
                            software.SoftWareId = soft.SoftWareId;
                        }
                    }
                    break;
                default:
                    break;
            }
            // Writes every pending insert and edit of this call in one save, along with any other
            // pending change on db; result is replaced by this save, not combined with the insert
            // save above.
            result = db.SaveChanges() > 0;
            return result;
        }
        /// <summary>
        /// Upserts a production system together with its inner types. On the update path the
        /// changes to SystemId and No are saved before the inner types are processed.
        /// </summary>
        bool UpdatePlatformSystem(PlatformSystemInfo systemInfo)
        {
            bool result = false;
            var system = db.PlatformProductionSystemInfoes.FirstOrDefault(s => s.Id == systemInfo.Id);
            if (system == null)
            {
                system = cover.CoverToPlatformProductionSystemInfo(systemInfo);
                db.PlatformProductionSystemInfoes.Add(system);
                // On the insert path result is only this save; the results of the inner-type
                // upserts below are not combined into it.
                result = db.SaveChanges() > 0;
                // The save fills in the new system's Id, so that the inner types below get it as
                // PlatformProductSystemId.
                //同时更新inertypes
                systemInfo.PlatformSystemInerTypeInfos.ForEach(pt => UpdatePlatformSystemInerType_Device(system, pt));
            }
            else
            {
                system.SystemId = systemInfo.SystemId;
                system.No = systemInfo.No;
                //更新
                result = db.SaveChanges() > 0;
                // On the update path result is true if the save above or any inner-type save wrote
                // rows; |= does not short-circuit, so every inner type is still processed after
                // result becomes true.
                systemInfo.PlatformSystemInerTypeInfos.ForEach(pt => result |= UpdatePlatformSystemInerType_Device(system, pt));
            }

            return result;
        }
        /// <summary>
        /// Returns the result of UpdatePlatformSystem.
        /// </summary>
        public bool PlatformSystemUpdate(PlatformSystemInfo systeminfo)
        {
            bool result = false;
            result = this.UpdatePlatformSystem(systeminfo);
            return result;
        }
        /// <summary>
        /// Upserts one group software row by Id. Only an insert is saved here and only it can
        /// return true; on update the three fields are set on the tracked row and stay pending
        /// until the next SaveChanges on db, so the row can also move to another group.
        /// </summary>
        bool UpdatePlatformSoftWare(PlatformSoftWareInfo softwareInfo)
        {
            bool result = false;
            var software = db.PlatformSoftWares.FirstOrDefault(s => s.Id == softwareInfo.Id);
            if (software == null)
            {
                software = cover.CoverToPlatformSoftWare(softwareInfo);
                db.PlatformSoftWares.Add(software);
                result = db.SaveChanges() > 0;
            }
            else
            {
                software.PlatformConfigGorupId = softwareInfo.PlatformConfigGorupId;
                software.ProductionSoftWareId = softwareInfo.ProductionSoftWareId;
                software.SoftWareId = softwareInfo.SoftWareId;
            }
            return result;
        }
        /// <summary>
        /// Same pattern as UpdatePlatformSoftWare, for a group document row.
        /// </summary>
        bool UpdatePlatformDocment(PlatformDocmentInfo docmentInfo)
        {
            bool result = false;
            var document = db.PlatformDocments.FirstOrDefault(s => s.Id == docmentInfo.Id);
            if (document == null)
            {
                document = cover.CoverToPlatformDocment(docmentInfo);
                db.PlatformDocments.Add(document);
                result = db.SaveChanges() > 0;
            }
            else
            {
                document.PlatformConfigGorupId = docmentInfo.PlatformConfigGorupId;
                document.ProductionDocmentId = docmentInfo.ProductionDocmentId;
                document.DocmentId = docmentInfo.DocmmentId;
            }
            return result;
        }
        /// <summary>
        /// Same pattern as UpdatePlatformSoftWare, for a group equipment row.
        /// </summary>
        bool UpdatePlatformEquipment(PlatformEquipmentInfo equipmentInfo)
        {
            bool result = false;
            var equipment = db.PlatformEquipments.FirstOrDefault(s => s.Id == equipmentInfo.Id);
            if (equipment == null)
            {
                equipment = cover.CoverToPlatformEquipment(equipmentInfo);
                db.PlatformEquipments.Add(equipment);
                result = db.SaveChanges() > 0;
            }
            else
            {
                equipment.PlatformConfigGorupId = equipmentInfo.PlatformConfigGorupId;
                equipment.ProductionEquipmentId = equipmentInfo.ProductionEquipmentId;
                equipment.EquipmentId = equipmentInfo.EquipmentId;
            }
            return result;
        }
        /// <summary>
        /// Same pattern as UpdatePlatformSoftWare, for a group parameter row and its two parameter
        /// values.
        /// </summary>
        bool UpdatePlatformParameter(PlatformParameterInfo parameInfo)
        {
            bool result = false;
            var parameter = db.PlatformParameters.FirstOrDefault(s => s.Id == parameInfo.Id);
            if (parameter == null)
            {
                parameter = cover.CoverPlatformParameter(parameInfo);
                db.PlatformParameters.Add(parameter);
                result = db.SaveChanges() > 0;
            }
            else
            {
                parameter.PlatformConfigGorupId = parameInfo.PlatformConfigGorupId;
                parameter.PlatformParameter1 = parameInfo.PlatformParameter1;
                parameter.PlatformParameter2 = parameInfo.PlatformParameter2;
            }
            return result;
        }    
        /// <summary>
        /// A new group fills only the child list that matches its Type. An existing group takes the
        /// sent fields and passes all four lists to their upsert methods, whatever its Type.
        /// </summary>
        bool UpdatePlatformConfigGroup(PlatformConfigGroupInfo groupinfo)
        {
            bool result = false;
            var group = db.PlatformConfigGroups.FirstOrDefault(s => s.Id == groupinfo.Id);
            if (group == null)
            {
                group = cover.CoverToPlatformConfigGroup(groupinfo);
                db.PlatformConfigGroups.Add(group);
                result = db.SaveChanges() > 0;
                // The save fills in the new group's Id, which is given to the children as their
                // PlatformConfigGorupId.
                //更新子项目
                switch (groupinfo.Type)
                {
                    case PlatGroupType.参数设置:
                        // Each child is given the new group's Id before its upsert, so a sent
                        // child whose Id already exists is moved under this new group as well.
                        groupinfo.PlatformParameterInfos.ForEach(p => { p.PlatformConfigGorupId = group.Id; UpdatePlatformParameter(p); });
                        break;
                    case PlatGroupType.装备:
                        groupinfo.PlatformEquipmentInfos.ForEach(p => { p.PlatformConfigGorupId = group.Id; UpdatePlatformEquipment(p); });
                        break;
                    case PlatGroupType.文档资料:
                        groupinfo.DocmentInfos.ForEach(p => { p.PlatformConfigGorupId = group.Id; UpdatePlatformDocment(p); });
                        break;
                    case PlatGroupType.软件包配置:
                        groupinfo.SoftWareInfos.ForEach(p => { p.PlatformConfigGorupId = group.Id; UpdatePlatformSoftWare(p); });
                        break;
                    // A group of any other Type is added with no children.
                    default:
                        break;
                }
            }
            else
            {
                // These edits are not saved here and result stays false on this path; they are
                // written by the next SaveChanges on db, such as the one run by a child insert
                // below.
                group.Extend = groupinfo.Extend;
                group.ExtendEx = groupinfo.ExtendEx;
                // The row's TypeName takes the model's Name.
                group.TypeName = groupinfo.Name;
                group.Type = (int)groupinfo.Type;
                // Children keep the PlatformConfigGorupId they were sent with. All four lists are
                // walked, so none of them may be null.
                groupinfo.SoftWareInfos.ForEach(p => UpdatePlatformSoftWare(p));
                groupinfo.DocmentInfos.ForEach(p => UpdatePlatformDocment(p));
                groupinfo.PlatformEquipmentInfos.ForEach(p => UpdatePlatformEquipment(p));
                groupinfo.PlatformParameterInfos.ForEach(p => UpdatePlatformParameter(p));
            }
            return result;
        }
        public bool PlatformConfigInfoSave(PlatformKeyFieldInfo config)
        {
            bool result = false;
            // UpdatePlatformConfigInfo runs before any group is touched, and
            // config.PlatformConfigInfo must not be null.
            this.UpdatePlatformConfigInfo();
            var info = config.PlatformConfigInfo;
            // Groups are upserted in list order, and the value each upsert returns is discarded.
            info.PlatformConfigGroupInfos.ForEach(a => UpdatePlatformConfigGroup(a));
            return result;
        }
        /// <summary>
        /// Adds this system's inner types to the class-level list, then loads the child rows for
        /// those inner types only. The list is never cleared here.
        /// </summary>
        void UpdatePlatformSystemInerType_Device(PlatformProductionSystemInfo system)
        {
            //得到inerTypes
            var inerTypes = db.PlatformSystemInerTypes.Where(t => t.PlatformProductSystemId == system.Id).ToList();
            allPlatformSystemInerTypes.AddRange(inerTypes);
            // Each inner type runs three queries, each enumerated by AddRange; a system with 2
            // inner types costs 1 + 2 × 3 = 7 round trips.
            inerTypes
                .ForEach(pt =>
                {
                    allPlatformSystemDevices.AddRange(db.PlatformSystemDevices.Where(d => d.InnerTypeId == pt.Id));
                    allPlatformSystemDocments.AddRange(db.PlatformSystemDocments.Where(d => d.InerTypeId == pt.Id));
                    allPlatformSystemSoftWares.AddRange(db.PlatformSystemSoftWares.Where(d => d.InerTypeId == pt.Id));
                }
            );
        }
        /// <summary>
        /// Appends the four kinds of child rows of one group to class-level lists. Nothing is
        /// cleared first, so calling it twice for the same group lists each of its rows twice.
        /// </summary>
        void GetAll(PlatformConfigGroup g)
        {
            allPlatformSoftWare.AddRange(db.PlatformSoftWares.Where(s => s.PlatformConfigGorupId == g.Id));
            allPlatformDocment.AddRange(db.PlatformDocments.Where(d => d.PlatformConfigGorupId == g.Id));
            allPlatformEquipment.AddRange(db.PlatformEquipments.Where(e => e.PlatformConfigGorupId == g.Id));
            allPlatformParameter.AddRange(db.PlatformParameters.Where(p => p.PlatformConfigGorupId == g.Id));
        }
        #endregion
        #region 保存历史
        DateTime GetTime()
        {
            // Local time of the server from DateTime.Now, not UTC.
            return DateTime.Now;
        }
        /// <summary>
        /// Copies a configuration snapshot into the history tables under the history record whose
        /// Id is id. The value returned is whatever the last assigned save reported: with any
        /// groups, the last group's save; with none, the last system or inner-type save; false when
        /// info has neither or the record is missing.
        /// </summary>
        bool SaveHistory(PlatformConfigInfo info, int id)
        {
            bool result = false;
            // Uses its own context, disposed at the end of the block. Inside it this local db
            // hides the class field, so nothing here reads or saves the field's pending changes.
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                var config = db.HistoryPlatformCarInfoConfigs.FirstOrDefault(c=>c.Id==id);
                // A missing history record ends the method with false before anything is added;
                // the using block still disposes the context.
                if (config == null)
                    return false;
                //sytem
                info.PlatformSystemInfos.ForEach(s =>
                {
                    HistoryPlatformProductionSystemInfo system = cover.ConverToHistoryPlatformProductionSystemInfo(s);
                    system.HistoryPlatformConfigInfoId = config.Id;
                    db.HistoryPlatformProductionSystemInfoes.Add(system);
                    // When this save writes nothing, the system's inner types are skipped.
                    result = db.SaveChanges() > 0;
                    if (result)
                    {
                        // The save filled in the new system's Id.
                        int systemId = system.Id;
                        //syteme item :inertypes
                        s.PlatformSystemInerTypeInfos.ForEach(inerType =>
                        {
                            HistoryPlatformSystemInerType htype = cover.CoverToHistoryPlatformSystemInerType(inerType);
                            htype.HistoryPlatformProductSystemId = systemId;
                            db.HistoryPlatformSystemInerTypes.Add(htype);
                            // When the type row is not written, its documents, devices or software
                            // are skipped.
                            result = db.SaveChanges() > 0;
                            if (result)
                            {
                                int typeId = htype.Id;
                                // No case matches an InrgroupType other than 文档, 设备 or 软件, so
                                // nothing is added for it. The SaveChanges below then writes
                                // nothing, and result stays true for the saved type row.
                                switch (inerType.Type)
                                {
                                    case InrgroupType.文档:
                                        inerType.PlatformSystemDocmentInfos.ForEach(pd =>
                                        {
                                            HistoryPlatformSystemDocment d = cover.ConverToHistoryPlatformSystemDocment(pd);
                                            d.HistoryInerTypeId = typeId;
                                            db.HistoryPlatformSystemDocments.Add(d);
                                        });
                                        break;
                                    case InrgroupType.设备:
                                        inerType.PlatformSystemDeviceInfos.ForEach(pd =>
                                        {
                                            HistoryPlatformSystemDevice d = cover.CoverToHistoryPlatformSystemDevice(pd);
                                            d.HistoryInnerTypeId = typeId;
                                            db.HistoryPlatformSystemDevices.Add(d);
                                        });
                                        break;
                                    case InrgroupType.软件:
                                        inerType.PlatformSystemSoftWareInfos.ForEach(ps =>
                                        {
                                            HistoryPlatformSystemSoftWare soft = cover.CoverToHistoryPlatformSystemSoftWare(ps);
                                            soft.HistoryInerTypeId = typeId;
                                            db.HistoryPlatformSystemSoftWares.Add(soft);
                                        });
                                        break;
                                }
                                // Saves the children of this one inner type; its return value is
                                // not kept, so result still reflects the type row.
                                db.SaveChanges();
                            }
                        });
                    }
                });

                // Groups are written after all systems, each saved on its own before its children
                // are added.
                info.PlatformConfigGroupInfos.ForEach(g =>
                {
                    HistoryPlatformConfigGroup group = cover.ConverToHistoryPlatformConfigGroup(g);
                    group.HistoryPlatformCarConfigId = config.Id;
                    db.HistoryPlatformConfigGroups.Add(group);
                    // Unlike the systems, this result is not checked. groupId is the Id that the
                    // save filled in.
                    result = db.SaveChanges() > 0;
                    int groupId = group.Id;
                    // The history children of each group are added here and saved after the
                    // switch.
                    switch (g.Type)
                    {
                        case Model.Enum.PlatGroupType.参数设置:
                            g.PlatformParameterInfos.ForEach(p =>
                            {
                                HistoryPlatformParameter parameter = cover.ConverToHistoryPlatformParameter(p);
                                parameter.HistoryPlatformConfigGorupId = groupId;
                                db.HistoryPlatformParameters.Add(parameter);
                            });
                            break;
                        case Model.Enum.PlatGroupType.软件包配置:
                            g.SoftWareInfos.ForEach(p =>
                            {
                                HistoryPlatformSoftWare software = cover.ConverToHistoryPlatformSoftWare(p);
                                software.HistoryPlatformConfigGorupId = groupId;
                                db.HistoryPlatformSoftWares.Add(software);
                            });
                            break;
                        case Model.Enum.PlatGroupType.文档资料:
                            g.DocmentInfos.ForEach(p =>
                            {
                                HistoryPlatformDocment document = cover.ConverToHistoryPlatformDocment(p);
                                document.HistoryPlatformConfigGorupId = groupId;
                                db.HistoryPlatformDocments.Add(document);
                            });
                            break;
                        case Model.Enum.PlatGroupType.装备:
                            g.PlatformEquipmentInfos.ForEach(p =>
                            {
                                HistoryPlatformEquipment e = cover.ConverToHistoryPlatformEquipment(p);
                                e.HistoryPlatformConfigGorupId = groupId;
                                db.HistoryPlatformEquipments.Add(e);
                            });
                            break;
                    }
                    // Saves only this group's children. A group whose Type matches none of the
                    // four cases gets none, and this return value does not change result.
                    db.SaveChanges();

                });

            }
            return result;
        }
        #endregion
    }
}
