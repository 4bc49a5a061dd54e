/*
 * Saves an edited repair-platform car configuration and all of its child rows in one transaction,
 * then removes or flags the stored rows that the edit no longer contains. The method first updates
 * the header row and snapshots the subsystems and configuration groups already stored for it,
 * together with each group's software, document, equipment and parameter rows. It then walks the
 * incoming model and updates the stored row whose Id equals each item's History…Id, or inserts a
 * new row when there is none. Finally it compares every snapshot row with the incoming items on
 * content fields, and soft-deletes or removes each row that nothing matches. The whole method
 * returns -1 when the configuration is not found and returns model.Id on success.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class RepairPlatformCarInfoConfigService : IRepairPlatformCarInfoConfigService
    {
        #region 更新历史机组配置表数据

        /// <summary>
        /// 更新历史机组配置表数据
        /// </summary>
        /// <param name="model">数据</param>
        /// <returns></returns>
        public int ModifyRepairPlatformCarInfoConfigInfo(RepairPlatformCarInfoConfigInfo model)
        {
            try
            {
                // One context is used for every query, insert and removal, so all of the changes
                // below belong to the same unit of work and are disposed together when the method
                // exits.
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Each SaveChanges call inside this scope commits only when Complete runs at
                    // the end. Any early return or exception leaves the scope uncompleted, so the
                    // changes written so far are rolled back when it is disposed.
                    using (TransactionScope transa = new TransactionScope())
                    {
                        // The configuration is looked up by its primary key. Every child row below
                        // is tied to this row through carConfig.Id, which equals model.Id.
                        var carConfig = db.RepairPlatformCarInfoConfigs.FirstOrDefault(p => p.Id == model.Id);

                        if (carConfig == null)
                        {
                            // -1 tells the caller that no configuration has this Id. Nothing has
                            // been written yet, and the uncompleted scope is disposed on return.
                            return -1;
                        }

                        carConfig.Bogie = model.Bogie;
                        carConfig.CarNo = model.CarNo;
                        carConfig.Extend = model.Extend;
                        carConfig.ExtendEx = model.ExtendEx;
                        // DateTime.MinValue is stored as 1900-01-01. For example, an incoming
                        // 0001-01-01 is saved as 1900-01-01, while any other date is copied
                        // unchanged.
                        carConfig.LastYearlyInspectionDate = model.LastYearlyInspectionDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LastYearlyInspectionDate;
                        carConfig.MaximumSpeed = model.MaximumSpeed;
                        carConfig.PlatformCarInfoId = model.PlatformCarInfoId;
                        carConfig.TectonicSpeed = model.TectonicSpeed;
                        // The production date follows the same MinValue-to-1900-01-01 rule as the
                        // inspection date.
                        carConfig.DateOfProduction = model.DateOfProduction == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DateOfProduction;
                        carConfig.CustomerInfoId = model.CustomerInfoId;
                        carConfig.RebackReason = model.RebackReason;

                        int result = 0;

                        //后续需要删除的数据，比较记录及删除
                        List<PlatformConfigGroupInfo> oldPlatformConfigGroupInfos = new List<PlatformConfigGroupInfo>();
                        // The old-prefixed lists are filled below with the incoming info objects
                        // from model, not with stored rows. The cleanup passes search them to
                        // decide whether a stored row is still wanted.
                        List<PlatformSystemInfo> oldPlatformSystemInfos = new List<PlatformSystemInfo>();
                        List<PlatformSoftWareInfo> oldPlatformSoftWareInfos = new List<PlatformSoftWareInfo>();
                        List<PlatformDocmentInfo> oldPlatformDocmentInfos = new List<PlatformDocmentInfo>();
                        List<PlatformEquipmentInfo> oldPlatformEquipmentInfos = new List<PlatformEquipmentInfo>();
                        List<PlatformParameterInfo> oldPlatformParameterInfos = new List<PlatformParameterInfo>();
                        List<PlatformSystemInerTypeInfo> oldPlatformSystemInerTypeInfos = new List<PlatformSystemInerTypeInfo>();
                        List<PlatformSystemDeviceInfo> allPlatformSystemDeviceInfos = new List<PlatformSystemDeviceInfo>();
                        List<PlatformSystemDocmentInfo> allPlatformSystemDocmentInfos = new List<PlatformSystemDocmentInfo>();
                        List<PlatformSystemSoftWareInfo> allPlatformSystemSoftWareInfos = new List<PlatformSystemSoftWareInfo>();

                        // The all-prefixed lists of Repair entities hold rows read from the store
                        // before any insert in this call. Rows inserted further down are therefore
                        // never candidates for removal.
                        List<RepairPlatformConfigGroup> allPlatformConfigGroups = new List<RepairPlatformConfigGroup>();
                        List<RepairPlatformProductionSystemInfo> allPlatformProductionSystemInfoes = new List<RepairPlatformProductionSystemInfo>();

                        List<RepairPlatformSoftWare> allPlatformSoftWare = new List<RepairPlatformSoftWare>();
                        List<RepairPlatformDocment> allPlatformDocment = new List<RepairPlatformDocment>();
                        List<RepairPlatformEquipment> allPlatformEquipment = new List<RepairPlatformEquipment>();
                        List<RepairPlatformParameter> allPlatformParameter = new List<RepairPlatformParameter>();
                        List<RepairPlatformSystemInerType> allPlatformSystemInerTypes = new List<RepairPlatformSystemInerType>();
                        List<RepairPlatformSystemDevice> allPlatformSystemDevices = new List<RepairPlatformSystemDevice>();
                        List<RepairPlatformSystemDocment> allPlatformSystemDocments = new List<RepairPlatformSystemDocment>();
                        List<RepairPlatformSystemSoftWare> allPlatformSystemSoftWares = new List<RepairPlatformSystemSoftWare>();

                        //子系统
                        allPlatformProductionSystemInfoes = db.RepairPlatformProductionSystemInfoes.Where(s => s.PlatformConfigInfoId == carConfig.Id).ToList();
                        allPlatformSystemInerTypes.ForEach(s => oldPlatformSystemInerTypeInfos.Add(CoverToPlatformSystemInerTypeInfo(s)));

                        //机组零件表
                        allPlatformConfigGroups = db.RepairPlatformConfigGroups.Where(g => g.PlatformCarConfigId == carConfig.Id).ToList();
                        // Each stored group runs its own queries for its software, document,
                        // equipment and parameter rows, and the results are appended to the
                        // snapshot lists. Three groups therefore mean twelve child queries.
                        allPlatformConfigGroups.ForEach(g =>
                        {
                            allPlatformSoftWare.AddRange(db.RepairPlatformSoftWares.Where(s => s.PlatformConfigGorupId == g.Id));
                            allPlatformDocment.AddRange(db.RepairPlatformDocments.Where(d => d.PlatformConfigGorupId == g.Id));
                            allPlatformEquipment.AddRange(db.RepairPlatformEquipments.Where(e => e.PlatformConfigGorupId == g.Id));
                            allPlatformParameter.AddRange(db.RepairPlatformParameters.Where(p => p.PlatformConfigGorupId == g.Id));
                        });
                        // This call writes the header field changes before any child is processed.
                        // It stays inside the transaction scope, so it can still be rolled back.
                        result = db.SaveChanges();

                        // 保存子系统数据
                        foreach (var systemInfo in model.PlatformSystemInfos)
                        {
                            // Every incoming subsystem is recorded so that the subsystem cleanup
                            // pass can tell which stored subsystems are still referenced.
                            oldPlatformSystemInfos.Add(systemInfo);
                            // An incoming subsystem is tied to a stored row only through
                            // HistoryPlatformSystemInfoId. A value that matches no stored Id sends
                            // the item down the insert branch.
                            var system = db.RepairPlatformProductionSystemInfoes.FirstOrDefault(s => s.Id == systemInfo.HistoryPlatformSystemInfoId);
                            if (system == null)
                            {
                                var performanceSystem = ConverToRepairPlatformProductionSystemInfo(systemInfo);
                                performanceSystem.PlatformConfigInfoId = carConfig.Id;
                                // A missing install date (null) and a MinValue install date are
                                // both stored as 1900-01-01, in line with the header dates above.
                                if (performanceSystem.InStallDate == null || performanceSystem.InStallDate == DateTime.MinValue)
                                {
                                    performanceSystem.InStallDate = new DateTime(1900, 1, 1);
                                }
                                db.RepairPlatformProductionSystemInfoes.Add(performanceSystem);
                                // The new subsystem is saved at once, so the row is stored before
                                // its Id is given to the new inner-type rows below as
                                // PlatformProductSystemId.
                                result = db.SaveChanges();
                                system = performanceSystem;
                            }
                            else
                            {
                                // model.Id equals carConfig.Id here, because the configuration was
                                // found by that key. The update also keeps the stored subsystem
                                // attached to this configuration.
                                system.PlatformConfigInfoId = model.Id;
                                system.ProductionSystemId = systemInfo.ProductionSystemId;
                                system.SystemId = systemInfo.SystemId;
                                system.No = systemInfo.No;
                                // PlatformProductionSystemInfoId keeps the Id of the incoming item
                                // in the stored subsystem row.
                                system.PlatformProductionSystemInfoId = systemInfo.Id;
                            }

                            // The incoming inner types are appended to the same list that the
                            // inner-type comparison reads.
                            oldPlatformSystemInerTypeInfos.AddRange(systemInfo.PlatformSystemInerTypeInfos);
                            systemInfo.PlatformSystemInerTypeInfos.ForEach(p =>
                            {
                                // Inner types are matched on HistoryPlatformSystemInerTypeInfoId
                                // in the same way as subsystems, with an insert when no stored row
                                // has that Id.
                                var systemIner = db.RepairPlatformSystemInerTypes.FirstOrDefault(s => s.Id == p.HistoryPlatformSystemInerTypeInfoId);
                                if (systemIner == null)
                                {
                                    var performanceInerType = CoverToRepairPlatformSystemInerType(p);
                                    // A new inner type is attached to the subsystem resolved
                                    // above, whether that subsystem was just inserted or already
                                    // existed. The row is written by the final SaveChanges.
                                    performanceInerType.PlatformProductSystemId = system.Id;
                                    db.RepairPlatformSystemInerTypes.Add(performanceInerType);
                                }
                                else
                                {
                                    systemIner.CarConfigGorupId = p.CarConfigGorupId;
                                    systemIner.CarConfigGorupInerTypeId = p.CarConfigGorupInerTypeId;
                                    systemIner.CarInerTypeId = p.CarInerTypeId;
                                    systemIner.InerName = p.InerName;
                                    systemIner.InerSystemId = p.InerSystemId;
                                    systemIner.No = p.No;
                                }
                            });
                        }

                        // 保存机组件数据
                        foreach (var groupInfo in model.PlatformConfigGorupInfos)
                        {
                            // Every incoming group is recorded so that the group cleanup pass can
                            // compare stored groups against it.
                            oldPlatformConfigGroupInfos.Add(groupInfo);
                            // A group is matched on HistoryPlatformConfigGroupInfoId. When no
                            // stored row has that Id, a new group is created for this
                            // configuration.
                            var configGroup = db.RepairPlatformConfigGroups.FirstOrDefault(g => g.Id == groupInfo.HistoryPlatformConfigGroupInfoId);
                            if (configGroup == null)
                            {
                                var performanceGroup = ConverToRepairPlatformConfigGroup(groupInfo);
                                performanceGroup.PlatformCarConfigId = carConfig.Id;
                                db.RepairPlatformConfigGroups.Add(performanceGroup);
                                // The new group is saved immediately, so that it is stored before
                                // its Id is assigned to the new equipment, document, parameter and
                                // software rows below. The returned count is not kept.
                                db.SaveChanges();
                                configGroup = performanceGroup;
                            }
                            else
                            {
                                configGroup.Extend = groupInfo.Extend;
                                configGroup.ExtendEx = groupInfo.ExtendEx;
                                configGroup.TypeName = groupInfo.Name;
                                // The stored Type is an int, so the incoming Type is cast. The
                                // group cleanup pass casts the same way when it compares.
                                configGroup.Type = (int)groupInfo.Type;
                                // PlatformConfigGroupId keeps the Id of the incoming group in the
                                // stored history row.
                                configGroup.PlatformConfigGroupId = groupInfo.Id;
                            }

                            //零件
                            foreach (var equipmentInfo in groupInfo.PlatformEquipmentInfos)
                            {
                                // Every incoming equipment item is recorded for the equipment
                                // cleanup comparison, whether it is inserted or updated.
                                oldPlatformEquipmentInfos.Add(equipmentInfo);
                                var equipment = db.RepairPlatformEquipments.FirstOrDefault(e => e.Id == equipmentInfo.HistoryPlatformEquipmentInfoId);
                                if (equipment == null)
                                {
                                    var performanceEquipment = ConverToRepairPlatformEquipment(equipmentInfo);
                                    // A new equipment row is attached to configGroup.Id, the group
                                    // resolved or inserted in this iteration.
                                    performanceEquipment.PlatformConfigGorupId = configGroup.Id;
                                    db.RepairPlatformEquipments.Add(performanceEquipment);
                                }
                                else
                                {
                                    equipment.DeviceId = equipmentInfo.DeviceId;
                                    equipment.Extend = equipmentInfo.Extend;
                                    equipment.ExtendEx = equipmentInfo.ExtendEx;
                                    equipment.MainParameter = equipmentInfo.MainParameter;
                                    equipment.Model = equipmentInfo.Model;
                                    equipment.Name = equipmentInfo.Name;
                                    equipment.No = equipmentInfo.No;
                                    // An existing equipment row takes its group link from
                                    // equipmentInfo.PlatformConfigGorupId, not from
                                    // configGroup.Id. The cleanup pass compares the stored row's
                                    // group link with this same incoming value.
                                    equipment.PlatformConfigGorupId = equipmentInfo.PlatformConfigGorupId;
                                    equipment.SerialNumber = equipmentInfo.SerialNumber;
                                    equipment.PlatformEquipmentId = equipmentInfo.Id;
                                    equipment.ServiceTime = equipmentInfo.ServiceTime;
                                    equipment.Position = equipmentInfo.Postion;
                                }
                            }

                            //文档
                            foreach (var docmentInfo in groupInfo.DocmentInfos)
                            {
                                // Every incoming document is recorded for the document cleanup
                                // comparison.
                                oldPlatformDocmentInfos.Add(docmentInfo);
                                var docment = db.RepairPlatformDocments.FirstOrDefault(d => d.Id == docmentInfo.HistoryPlatformDocmentInfoId);
                                if (docment == null)
                                {
                                    var performanceDocment = ConverToRepairPlatformDocment(docmentInfo);
                                    // A new document row is attached to the group resolved in this
                                    // iteration.
                                    performanceDocment.PlatformConfigGorupId = configGroup.Id;
                                    db.RepairPlatformDocments.Add(performanceDocment);
                                }
                                else
                                {
                                    docment.DocmentId = docmentInfo.DocmentId;
                                    // An existing document keeps the group link carried by the
                                    // incoming item, as the equipment update does.
                                    docment.PlatformConfigGorupId = docmentInfo.PlatformConfigGorupId;
                                    docment.FileIcon = docmentInfo.FileIcon;
                                    // The incoming Name is stored as FileName and FTPPath as
                                    // FilePath. The document cleanup pass compares the same pairs
                                    // of fields.
                                    docment.FileName = docmentInfo.Name;
                                    docment.FilePath = docmentInfo.FTPPath;
                                    docment.FileSize = docmentInfo.FileSize;
                                    docment.Extend = docmentInfo.Extend;
                                    docment.ExtendEx = docmentInfo.ExtendEx;
                                    docment.PlatformDocmentId = docmentInfo.Id;
                                }
                            }

                            //参数
                            foreach (var parameInfo in groupInfo.PlatformParameterInfos)
                            {
                                // Every incoming parameter is recorded for the parameter cleanup
                                // comparison.
                                oldPlatformParameterInfos.Add(parameInfo);
                                var parameter = db.RepairPlatformParameters.FirstOrDefault(p => p.Id == parameInfo.HistoryPlatformParameterInfoId);
                                if (parameter == null)
                                {
                                    var performanceParameter = ConverToRepairPlatformParameter(parameInfo);
                                    // A new parameter row is attached to the group resolved in
                                    // this iteration.
                                    performanceParameter.PlatformConfigGorupId = configGroup.Id;
                                    db.RepairPlatformParameters.Add(performanceParameter);
                                }
                                else
                                {
                                    parameter.DefineStaffId = parameInfo.DefineStaffId;
                                    parameter.EquipmentName = parameInfo.EquipmentName;
                                    parameter.EquipmentNo = parameInfo.EquipmentNo;
                                    parameter.ItemName = parameInfo.ItemName;
                                    parameter.ItemValue = parameInfo.ItemValue;
                                    // The incoming property is spelled PlatformConfigGroupId,
                                    // while the stored one is PlatformConfigGorupId. The cleanup
                                    // pass pairs these same two properties.
                                    parameter.PlatformConfigGorupId = parameInfo.PlatformConfigGroupId;
                                    parameter.ProductionSystemName = parameInfo.ProductionSystemName;
                                    parameter.ProductionSystemNo = parameInfo.ProductionSystemNo;
                                    parameter.Remark = parameInfo.Remark;
                                    // A MinValue set date is stored as 1900-01-01; the parameter
                                    // cleanup pass maps the incoming date the same way to compare.
                                    parameter.SetDate = parameInfo.SetDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : parameInfo.SetDate;
                                    parameter.FileIcon = parameInfo.FileIcon;
                                    parameter.FileName = parameInfo.FileName;
                                    parameter.FilePath = parameInfo.FilePath;
                                    parameter.FileSize = parameInfo.FileSize;
                                    parameter.PlatformParameterId = parameInfo.Id;
                                }
                            }

                            //软件
                            foreach (var softwareInfo in groupInfo.SoftWareInfos)
                            {
                                // Every incoming software item is recorded for the software
                                // cleanup comparison.
                                oldPlatformSoftWareInfos.Add(softwareInfo);
                                var software = db.RepairPlatformSoftWares.FirstOrDefault(s => s.Id == softwareInfo.HistoryPlatformSoftWareInfoId);
                                if (software == null)
                                {
                                    var performanceSoftWare = ConverToRepairPlatformSoftWare(softwareInfo);
                                    // A new software row is attached to the group resolved in this
                                    // iteration.
                                    performanceSoftWare.PlatformConfigGorupId = configGroup.Id;
                                    db.RepairPlatformSoftWares.Add(performanceSoftWare);
                                }
                                else
                                {
                                    software.PlatformConfigGorupId = softwareInfo.PlatformConfigGorupId;
                                    software.SoftWareId = softwareInfo.SoftWareId;
                                    software.FileIcon = softwareInfo.FileIcon;
                                    // Name is stored as FileName and FTPPath as FilePath, the
                                    // pairs that the software cleanup pass compares.
                                    software.FileName = softwareInfo.Name;
                                    software.FilePath = softwareInfo.FTPPath;
                                    software.FileSize = softwareInfo.FileSize;
                                    software.Extend = softwareInfo.Extend;
                                    software.ExtendEx = softwareInfo.ExtendEx;
                                    software.PlatformSoftWareId = softwareInfo.Id;
                                }
                            }
                        }

                        //系统器件数据
                        foreach (var dev in allPlatformSystemDevices)
                        {
                            if (allPlatformSystemDeviceInfos.FirstOrDefault(p => p.ParentId == dev.ParentId && p.No == dev.No && p.Name == dev.Name && p.Model == dev.Model && p.SerialNumber == dev.SerialNumber && p.ConfigGroupId == dev.ConfigGroupId && p.PlatformCarInfoId == dev.PlatformCarInfoId && p.OrderNumber == dev.OrderNumber) == null)
                            {
                                var device = db.RepairPlatformSystemDevices.FirstOrDefault(d => d.Id == dev.Id);
                                if (device != null)
                                {
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        device.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformSystemDevices.Remove(device);
                                    }
                                }
                            }
                        }

                        //系统文档
                        foreach (var doc in allPlatformSystemDocments)
                        {
                            if (allPlatformSystemDocmentInfos.FirstOrDefault(p => p.ParentId == doc.ParentId && p.No == doc.No && p.DocmentName == doc.DocmentName && p.DocNumber == doc.DocNumber && p.ConfigGroupId == doc.ConfigGroupId && p.PlatformCarInfoId == doc.PlatformCarInfoId && p.OrderNumber == doc.OrderNumber) == null)
                            {
                                var document = db.RepairPlatformSystemDocments.FirstOrDefault(d => d.Id == doc.Id);
                                if (document != null)
                                {
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        document.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformSystemDocments.Remove(document);
                                    }
                                }
                            }
                        }

                        //系统软件
                        foreach (var soft in allPlatformSystemSoftWares)
                        {
                            if (allPlatformSystemSoftWareInfos.FirstOrDefault(p => p.ParentId == soft.ParentId && p.No == soft.No && p.SoftWareName == soft.SoftWareName && p.DocNumber == soft.DocNumber && p.ConfigGroupId == soft.ConfigGroupId && p.PlatformCarInfoId == soft.PlatformCarInfoId && p.OrderNumber == soft.OrderNumber) == null)
                            {
                                var software = db.RepairPlatformSystemSoftWares.FirstOrDefault(d => d.Id == soft.Id);
                                if (software != null)
                                {
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        software.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformSystemSoftWares.Remove(software);
                                    }
                                }
                            }
                        }

                        //系统内部类型
                        foreach (var inerType in allPlatformSystemInerTypes)
                        {
                            if (oldPlatformSystemInerTypeInfos.FirstOrDefault(p => p.ConfigGroupId == inerType.ConfigGroupId && p.CarConfigGorupId == inerType.CarConfigGorupId && p.CarConfigGorupInerTypeId == inerType.CarConfigGorupInerTypeId && p.CarConfigGorupInerTypeId == inerType.CarConfigGorupInerTypeId && p.CarInerTypeId == inerType.CarInerTypeId && p.InerName == inerType.InerName && p.InerSystemId == inerType.InerSystemId && p.No == inerType.No && p.OrderNumber == inerType.OrderNumber && p.PlatformCarInfoId == inerType.PlatformCarInfoId && p.ProductionSystemId == inerType.ProductionSystemId) == null)
                            {
                                var inerType1 = db.RepairPlatformSystemInerTypes.FirstOrDefault(d => d.Id == inerType.Id);
                                if (inerType1 != null)
                                {
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        inerType1.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformSystemInerTypes.Remove(inerType1);
                                    }
                                }
                            }
                        }

                        //子系统
                        foreach (var system in allPlatformProductionSystemInfoes)
                        {
                            // Subsystems are matched on the stored row's Id, as in the save loop
                            // above.
                            if (oldPlatformSystemInfos.FirstOrDefault(s => s.HistoryPlatformSystemInfoId == system.Id) == null)
                            {
                                // The stored subsystem is read again by Id, and it is flagged or
                                // removed only if that lookup still finds it.
                                var carSystem = db.RepairPlatformProductionSystemInfoes.FirstOrDefault(d => d.Id == system.Id);
                                if (carSystem != null)
                                {
                                    // A status of 2 or more keeps the row and sets IsDelete to 1;
                                    // a lower status removes it from the store. For example,
                                    // CurrentStatus 2 flags the row, while CurrentStatus 1 deletes
                                    // it. Every cleanup pass below applies the same rule.
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        carSystem.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformProductionSystemInfoes.Remove(carSystem);
                                    }
                                }
                            }
                        }

                        //软件包
                        foreach (var softwareInfos in allPlatformSoftWare)
                        {
                            // Stored software is matched on content, not on Id: group link,
                            // SoftWareId, name, icon, Extend, ExtendEx, path and size. If an
                            // incoming item differs from a stored row in only its FileSize, that
                            // row has no match and is flagged or removed.
                            if (oldPlatformSoftWareInfos.FirstOrDefault(
                                    s => s.PlatformConfigGorupId == softwareInfos.PlatformConfigGorupId && s.SoftWareId == softwareInfos.SoftWareId &&
                                         s.Name == softwareInfos.FileName && s.FileIcon == softwareInfos.FileIcon &&
                                         s.Extend == softwareInfos.Extend && s.ExtendEx == softwareInfos.ExtendEx &&
                                         s.FTPPath == softwareInfos.FilePath && s.FileSize == softwareInfos.FileSize) == null)
                            {
                                // The row is looked up again by its Id before it is flagged or
                                // removed.
                                var performaceSoftWares = db.RepairPlatformSoftWares.FirstOrDefault(d => d.Id == softwareInfos.Id);
                                if (performaceSoftWares != null)
                                {
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        performaceSoftWares.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformSoftWares.Remove(performaceSoftWares);
                                    }
                                }
                            }
                        }

                        //文档包
                        foreach (var docments in allPlatformDocment)
                        {
                            // A document is matched on group link, DocmentId, name, icon, path and
                            // size. Unlike software, Extend and ExtendEx are not compared, so a
                            // change to those fields alone does not drop the row.
                            if (oldPlatformDocmentInfos.FirstOrDefault(
                                    s => s.PlatformConfigGorupId == docments.PlatformConfigGorupId && s.DocmentId == docments.DocmentId &&
                                         s.Name == docments.FileName && s.FileIcon == docments.FileIcon &&
                                         s.FTPPath == docments.FilePath && s.FileSize == docments.FileSize) == null)
                            {
                                var performaceSoftWares = db.RepairPlatformDocments.FirstOrDefault(d => d.Id == docments.Id);
                                if (performaceSoftWares != null)
                                {
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        performaceSoftWares.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformDocments.Remove(performaceSoftWares);
                                    }
                                }
                            }
                        }

                        //零件包
                        foreach (var equipment in allPlatformEquipment)
                        {
                            // A piece of equipment survives only if some incoming item equals it
                            // in every listed field, including the incoming Postion against the
                            // stored Position and the ServiceTime.
                            if (oldPlatformEquipmentInfos.FirstOrDefault(
                                    s => s.PlatformConfigGorupId == equipment.PlatformConfigGorupId && s.DeviceId == equipment.DeviceId &&
                                         s.Extend == equipment.Extend && s.ExtendEx == equipment.ExtendEx && s.Model == equipment.Model &&
                                         s.MainParameter == equipment.MainParameter && s.Name == equipment.Name && s.No == equipment.No && s.Postion == equipment.Position &&
                                         s.SerialNumber == equipment.SerialNumber && s.ServiceTime == equipment.ServiceTime) == null)
                            {
                                // The equipment row is looked up again by Id, then flagged or
                                // removed according to the configuration's status.
                                var performaceSoftWares = db.RepairPlatformEquipments.FirstOrDefault(d => d.Id == equipment.Id);
                                if (performaceSoftWares != null)
                                {
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        performaceSoftWares.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformEquipments.Remove(performaceSoftWares);
                                    }
                                }
                            }
                        }

                        //参数包
                        foreach (var parameter in allPlatformParameter)
                        {
                            // Before comparing, the incoming SetDate is mapped the same way as
                            // when it is saved. For example, an incoming MinValue date is compared
                            // as 1900-01-01 and so matches a stored 1900-01-01.
                            if (oldPlatformParameterInfos.FirstOrDefault(
                                    s => s.PlatformConfigGroupId == parameter.PlatformConfigGorupId && s.DefineStaffId == parameter.DefineStaffId &&
                                         s.EquipmentName == parameter.EquipmentName && s.EquipmentNo == parameter.EquipmentNo && s.ItemName == parameter.ItemName &&
                                         s.ItemValue == parameter.ItemValue && s.ProductionSystemName == parameter.ProductionSystemName &&
                                         s.ProductionSystemNo == parameter.ProductionSystemNo && s.Remark == parameter.Remark &&
                                         (s.SetDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.SetDate) == parameter.SetDate && s.FileIcon == parameter.FileIcon && s.FileName == parameter.FileName &&
                                         s.FilePath == parameter.FilePath && s.FileSize == parameter.FileSize) == null)
                            {
                                // The parameter row is looked up again by Id, then flagged or
                                // removed according to the configuration's status.
                                var performaceSoftWares = db.RepairPlatformParameters.FirstOrDefault(d => d.Id == parameter.Id);
                                if (performaceSoftWares != null)
                                {
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        performaceSoftWares.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformParameters.Remove(performaceSoftWares);
                                    }
                                }
                            }
                        }

                        //机组件数据
                        foreach (var groupInfo in allPlatformConfigGroups)
                        {
                            // Groups are handled after all of their child rows. A stored group is
                            // matched on the incoming PlatformCarConfigId, Extend, ExtendEx, Name
                            // against TypeName, OrderNumber and Type cast to int, and never on its
                            // Id.
                            if (oldPlatformConfigGroupInfos.FirstOrDefault(g => g.PlatformCarConfigId == groupInfo.PlatformCarConfigId
                                                                                && g.Extend == groupInfo.Extend
                                                                                && g.ExtendEx == groupInfo.ExtendEx
                                                                                && g.Name == groupInfo.TypeName
                                                                                && g.OrderNumber == groupInfo.OrderNumber
                                                                                && (int)g.Type == groupInfo.Type) == null)
                            {
                                // The group is looked up again by Id, then flagged or removed
                                // according to the configuration's status.
                                var performanceGroup = db.RepairPlatformConfigGroups.FirstOrDefault(g => g.Id == groupInfo.Id);
                                if (performanceGroup != null)
                                {
                                    if (carConfig.CurrentStatus >= 2)
                                    {
                                        performanceGroup.IsDelete = 1;
                                    }
                                    else
                                    {
                                        db.RepairPlatformConfigGroups.Remove(performanceGroup);
                                    }
                                }
                            }
                        }

                        // This call writes every pending insert, update, IsDelete flag and removal
                        // queued since the previous saves.
                        result = db.SaveChanges();
                        // Complete commits every SaveChanges made inside the scope, including the
                        // earlier ones for the header, new subsystems and new groups. Without it,
                        // all of them are rolled back.
                        transa.Complete();
                        // Success is reported as the configuration Id, so callers tell it apart
                        // from the -1 returned when the configuration is not found.
                        return model.Id;
                    }
                }
            }
            catch
            {
                // The exception is rethrown unchanged. Complete has not run, so disposing the
                // scope rolls back every save made in this call.
                throw;
            }
        }
        #endregion
    }
}
