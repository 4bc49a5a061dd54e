/*
 * Updates one stored platform car configuration and its two child trees, production systems and
 * configuration groups, within one database context and one transaction, so the whole edit is
 * committed together or not at all. It first copies the scalar fields onto the stored row. It then
 * loads every existing system and group of the car, with their children, into lists. Next it walks
 * the incoming model, updating rows whose Id is found and inserting the rest, and records each
 * incoming item in a matching keep list. Finally, each loaded row whose Id is missing from its
 * keep list is either flagged deleted or removed, depending on the car's status and the isHistory
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity; 
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlatformConfigService : IPlatformConfigService
    {
        /// <summary>
        /// 修改平台配置
        /// </summary>
        public bool ModifyPlatformConfig(PlatformCarConfigInfo model, bool isHistory=false)
        {
            // Returns false only when no stored configuration has model.Id. In every other case it
            // returns true once the last save finishes without an exception. The isHistory
            // argument is read only in the cleanup phase at the end.
            try
            {
                // All entities read here stay tracked by this context. Assigning their properties
                // is enough for the next SaveChanges to write them, and no explicit update call is
                // needed.
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Several SaveChanges calls happen inside this scope, and none of them is
                    // committed until Complete runs. With the default TransactionScope settings
                    // the isolation level is Serializable, so the rows read here stay locked until
                    // the scope ends.
                    using (System.Transactions.TransactionScope tran = new System.Transactions.TransactionScope())
                    {
                        // The car row is matched on its primary key. Every later child link to the
                        // car uses carConfig.Id, which equals model.Id.
                        var carConfig = db.PlatformCarInfoConfigs.FirstOrDefault(p => p.Id == model.Id);
                        // Leaving here skips Complete, so the disposed scope commits nothing.
                        // Nothing has been changed yet at this point anyway.
                        if (carConfig == null) return false;
                        carConfig.Bogie = model.Bogie;
                        carConfig.CarNo = model.CarNo;
                        carConfig.Extend = model.Extend;
                        carConfig.ExtendEx = model.ExtendEx;
                        // An unset date arrives as DateTime.MinValue and is stored as 1 January
                        // 1900 instead. For example, 0001-01-01 becomes 1900-01-01, while
                        // 2015-06-30 is kept as it is. DateOfProduction below follows the same
                        // rule.
                        carConfig.LastYearlyInspectionDate = model.LastYearlyInspectionDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LastYearlyInspectionDate;
                       
                        carConfig.MaximumSpeed = (double)model.MaximumSpeed;
                        carConfig.PlatformCarInfoId = model.PlatformCarInfoId;
                        carConfig.TectonicSpeed = (double)model.TectonicSpeed;
                        carConfig.DateOfProduction = model.DateOfProduction == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DateOfProduction;
                        carConfig.CustomerInfoId = model.CustomerInfoId;
                        carConfig.RebackReason = model.RebackReason;
                        // These "Info" lists collect every incoming model item, including those
                        // flagged IsDelete. They act as keep lists during cleanup: a loaded row
                        // survives only if its Id appears in the matching list.
                        List<PlatformConfigGroupInfo> allGroupInfo = new List<PlatformConfigGroupInfo>();
                        List<ProductionSystemInfo> allSystemInfo = new List<ProductionSystemInfo>();
                        List<PlatformSoftWareInfo> allSoftWareInfo = new List<PlatformSoftWareInfo>();
                        List<PlatformDocmentInfo> allDocmentInfo = new List<PlatformDocmentInfo>();
                        List<PlatformEquipmentInfo> allEquipmentInfo = new List<PlatformEquipmentInfo>();
                        List<PlatformParameterInfo> allParameterInfo = new List<PlatformParameterInfo>();
                        List<PlatformSystemInerTypeInfo> allPlatformSystemInerTypeInfo = new List<PlatformSystemInerTypeInfo>();
                        List<PlatformSystemDeviceInfo> allPlatformSystemDeviceInfos = new List<PlatformSystemDeviceInfo>();
                        List<PlatformSystemDocmentInfo> allPlatformSystemDocmentInfos = new List<PlatformSystemDocmentInfo>();
                        List<PlatformSystemSoftWareInfo> allPlatformSystemSoftWareInfos = new List<PlatformSystemSoftWareInfo>();

                        // These lists hold the stored entities as they were before any insert in
                        // this call. Rows added later in the method are never in them, so cleanup
                        // cannot touch anything this call creates.
                        List<PlatformConfigGroup> oldGroups = new List<PlatformConfigGroup>();
                        List<PlatformProductionSystemInfo> oldSystem = new List<PlatformProductionSystemInfo>();
                        List<PlatformSoftWare> allPlatformSoftWare = new List<PlatformSoftWare>();
                        List<PlatformDocment> allPlatformDocment = new List<PlatformDocment>();
                        List<PlatformEquipment> allPlatformEquipment = new List<PlatformEquipment>();
                        List<PlatformParameter> allPlatformParameter = new List<PlatformParameter>();
                        List<PlatformSystemInerType> allPlatformSystemInerTypes = new List<PlatformSystemInerType>();
                        List<PlatformSystemDevice> allPlatformSystemDevices = new List<PlatformSystemDevice>();
                        List<PlatformSystemDocment> allPlatformSystemDocments = new List<PlatformSystemDocment>();
                        List<PlatformSystemSoftWare> allPlatformSystemSoftWares = new List<PlatformSystemSoftWare>();
                        //获取原来车辆所有的系统和旧数据
                        oldSystem = db.PlatformProductionSystemInfoes.Where(s => s.PlatformConfigInfoId == carConfig.Id).ToList();
                        // Each old system costs four queries, one per child table. AddRange runs
                        // each query at once, so the lists hold tracked entities that later
                        // assignments modify in place.
                        oldSystem.ForEach(a =>
                        {
                            allPlatformSystemInerTypes.AddRange(db.PlatformSystemInerTypes.Where(t => t.ProductiveSystemId == a.Id));
                            allPlatformSystemDevices.AddRange(db.PlatformSystemDevices.Where(t => t.ProductiveSystemId == a.Id));
                            allPlatformSystemDocments.AddRange(db.PlatformSystemDocments.Where(t => t.ProductiveSystemId == a.Id));
                            allPlatformSystemSoftWares.AddRange(db.PlatformSystemSoftWares.Where(t => t.ProductiveSystemId == a.Id));
                        });
                        //获取所有配置组和配置组里面的软件,文档,设备,参数
                        oldGroups = db.PlatformConfigGroups.Where(g => g.PlatformCarConfigId == carConfig.Id).ToList();
                        // The same pattern is used for configuration groups: four queries per old
                        // group collect its software, documents, equipment and parameters.
                        oldGroups.ForEach(a =>
                        {
                            allPlatformSoftWare.AddRange(db.PlatformSoftWares.Where(s => s.PlatformConfigGorupId == a.Id));
                            allPlatformDocment.AddRange(db.PlatformDocments.Where(s => s.PlatformConfigGorupId == a.Id));
                            allPlatformEquipment.AddRange(db.PlatformEquipments.Where(s => s.PlatformConfigGorupId == a.Id));
                            allPlatformParameter.AddRange(db.PlatformParameters.Where(s => s.PlatformConfigGorupId == a.Id));
                        });
                        // This writes only the scalar changes made to carConfig above. The value
                        // stored in result is overwritten later, so it does not affect what the
                        // method returns.
                        bool result = db.SaveChanges() > 0;
                       
                        //保存新的数据
                        foreach (var systemInfo in model.PlatformSystemInfos)
                        {
                            // The system is recorded as kept before it is looked up. An incoming
                            // system therefore always protects its stored row from the cleanup of
                            // systems.
                            allSystemInfo.Add(systemInfo);
                            // The lookup searches the whole table by Id and is not limited to this
                            // car's old systems. A matching row found elsewhere is taken over by
                            // setting its PlatformConfigInfoId to this car.
                            var system = db.PlatformProductionSystemInfoes.FirstOrDefault(s => s.Id == systemInfo.Id);
                            //如果为空添加,否则修改
                            if (system == null)
                            {
                                var newPs = ConverToPlatformProductionSystemInfo(systemInfo);
                                newPs.PlatformConfigInfoId = carConfig.Id;
                                 // A new system's install date that is null or MinValue is stored
                                 // as 1 January 1900. This follows the same rule as the car's own
                                 // dates.
                                 if ( newPs.InStallDate == null  || 
                                    newPs.InStallDate == DateTime.MinValue) 
                                     newPs.InStallDate = new DateTime(1900, 1, 1);
                                db.PlatformProductionSystemInfoes.Add(newPs);
                                // The system is saved at once so that its generated key is present
                                // in system.Id. The inner types, devices, documents and software
                                // added below for this system need that key.
                                result = db.SaveChanges() > 0;
                                system = newPs;
                            }
                            else
                            {
                                // model.Id equals carConfig.Id here, because carConfig was found
                                // by that Id.
                                system.PlatformConfigInfoId = model.Id;
                                system.ProductionSystemId = systemInfo.ProductionSystemId;
                                system.SystemId = systemInfo.SystemId;
                                system.No = systemInfo.No;
                            }
                            //保存系统类型/文档/设备/参数
                            allPlatformSystemInerTypeInfo.AddRange(systemInfo.PlatformSystemInerTypeInfos);
                            systemInfo.PlatformSystemInerTypeInfos.ForEach(t =>
                            {
                                if (t.IsDelete == 1) return;
                                // The match is made only against the preloaded inner types of this
                                // car's old systems, not against the database. An incoming Id that
                                // belongs to another car's row therefore leads to a new row being
                                // added.
                                var type = allPlatformSystemInerTypes.FirstOrDefault(ts => ts.Id == t.Id);
                                
                                if (type == null)
                                {
                                    var newType = CoverToPlatformSystemInerType(t);
                                    // Inner types that sit directly under a system take
                                    // PlatformSystemDeviceInfoId from the model. Those nested
                                    // under a device, handled below, are linked through
                                    // PlatformSystemDeviceId to the saved device instead.
                                    newType.ProductiveSystemId = system.Id;
                                    newType.PlatformSystemDeviceInfoId = t.PlatformSystemDeviceInfoId;
                                    db.PlatformSystemInerTypes.Add(newType);
                                    
                                }
                                else
                                {
                                    type.UsedStaffId = t.UsedStaffId;
                                    type.Extend = t.Extend;
                                    type.ExtendEx = t.ExtendEx;
                                    type.InerType = t.InerType;
                                    type.ProductiveSystemId = system.Id;
                                    type.UsedDepartmentId = t.UsedDepartmentId;
                                    type.UsedStaffId = t.UsedStaffId;
                                    type.PlatformSystemDeviceInfoId = t.PlatformSystemDeviceInfoId;
                                }
                            });
                            // Device infos, including those flagged IsDelete, are kept in the same
                            // way as inner types. A flagged device's stored row is left as it is.
                            allPlatformSystemDeviceInfos.AddRange(systemInfo.PlatformSystemDviceInfos);
                            foreach (var device in systemInfo.PlatformSystemDviceInfos)
                            {
                                

                                if (device.IsDelete == 1) continue;
                                // A device is matched against the preloaded devices of this car's
                                // old systems. An unmatched device is inserted and saved at once.
                                var dev = allPlatformSystemDevices.FirstOrDefault(ts => ts.Id == device.Id);
                                
                                if (dev == null)
                                {
                                    var newDev = CoverToPlatformSystemDevice(device);
                                    newDev.ProductiveSystemId = system.Id;
                                    db.PlatformSystemDevices.Add(newDev);
                                    // Saved at once so the inner types below can take the new device's Id.
                                    db.SaveChanges();
                                    dev = newDev;
                                }
                                else
                                {
                                    dev.Name = device.Name;
                                    dev.Note = device.Note;
                                    dev.PlatformDeviceId = device.PlatformDeviceId;
                                    dev.ProductiveSystemId = system.Id;
                                    dev.Extend = device.Extend;
                                    dev.ExtendEx = device.ExtendEx;
                                }
                                // The inner types nested in a device join the same keep list and
                                // the same lookup list as the system-level ones. A row loaded
                                // under one system can therefore be updated from either place.
                                allPlatformSystemInerTypeInfo.AddRange(device.PlatformSystemInerTypeInfos);
                                device.PlatformSystemInerTypeInfos.ForEach(t =>
                                {
                                    if (t.IsDelete == 1) return;
                                    var type = allPlatformSystemInerTypes.FirstOrDefault(ts => ts.Id == t.Id);
                                    
                                    if (type == null)
                                    {
                                        var newType = CoverToPlatformSystemInerType(t);
                                        newType.ProductiveSystemId = system.Id;
                                        // dev.Id is always a stored key here. It is either the Id
                                        // of an existing device or the Id generated by the save
                                        // just above for a new one.
                                        newType.PlatformSystemDeviceId = dev.Id;
                                        db.PlatformSystemInerTypes.Add(newType);
                                    }
                                    else
                                    {
                                        type.UsedStaffId = t.UsedStaffId;
                                        type.Extend = t.Extend;
                                        type.ExtendEx = t.ExtendEx;
                                        type.InerType = t.InerType;

                                        type.ProductiveSystemId = system.Id;
                                        // An existing inner type is re-pointed to the current
                                        // system and device. This moves it if the model lists it
                                        // under a different parent than before.
                                        type.PlatformSystemDeviceId = dev.Id;
                                        type.UsedDepartmentId = t.UsedDepartmentId;
                                        type.UsedStaffId = t.UsedStaffId;
                                    }
                                });
                            }
                            // System documents follow the same rules as devices: all are kept,
                            // flagged items are skipped, and matching is against the preloaded
                            // list. New rows are added without an immediate save.
                            allPlatformSystemDocmentInfos.AddRange(systemInfo.PlatformDocmentInfos);
                            foreach (var docment in systemInfo.PlatformDocmentInfos)
                            {
                                if (docment.IsDelete == 1) continue;
                                var doc = allPlatformSystemDocments.FirstOrDefault(ts => ts.Id == docment.Id);
                                
                                if (doc == null)
                                {
                                    var newDoc = ConverToPlatformSystemDocment(docment);
                                    newDoc.ProductiveSystemId = system.Id;
                                    db.PlatformSystemDocments.Add(newDoc);
                                    
                                }
                                else
                                {
                                    // The stored DocmentId is taken from the model's DocmmentId
                                    // property.
                                    doc.DocmentId = docment.DocmmentId;
                                    doc.ProductiveSystemId = system.Id;
                                    doc.Extend = docment.Extend;
                                    doc.ExtendEx = docment.ExtendEx;
                                }
                            } 
                            // System software follows the same keep, skip and match rules as
                            // system documents.
                            allPlatformSystemSoftWareInfos.AddRange(systemInfo.PlatformSoftWareInfos);
                            foreach (var swInfo in systemInfo.PlatformSoftWareInfos)
                            {
                                if (swInfo.IsDelete == 1) continue;
                                var soft = allPlatformSystemSoftWares.FirstOrDefault(ts => ts.Id == swInfo.Id);
                                
                                if (soft == null)
                                {
                                 
                                    var newSoft = CoverToPlatformSystemSoftWare(swInfo);
                                    newSoft.ProductiveSystemId = system.Id;
                                    db.PlatformSystemSoftWares.Add(newSoft);
                                }
                                else
                                {
                                    soft.ProductiveSystemId = system.Id;
                                    soft.SoftWareId = swInfo.SoftWareId;
                                    soft.Extend = swInfo.Extend;
                                    soft.ExtendEx = swInfo.ExtendEx;
                                }
                            }
                        }
                        // Configuration groups are matched across the whole table by Id, in the
                        // same way as systems. A new group is saved immediately, so gp.Id is a
                        // real key before its children are attached.
                        foreach (var group in model.PlatformConfigGorupInfos)
                        {
                            allGroupInfo.Add(group);
                            var gp = db.PlatformConfigGroups.FirstOrDefault(g => g.Id == group.Id);
                            
                            if (gp == null)
                            {
                                var newGp = ConverToPlatformConfigGroupInfo(group);
                                newGp.PlatformCarConfigId = carConfig.Id;
                                db.PlatformConfigGroups.Add(newGp);
                                db.SaveChanges();
                                gp = newGp;
                            }
                            else
                            {
                                gp.Extend = group.Extend;
                                gp.ExtendEx = group.ExtendEx;
                                // The stored TypeName comes from the model's Name, and Type is
                                // stored as an int.
                                gp.TypeName = group.Name;
                                gp.Type = (int)group.Type;
                            }
                            // Unlike the children of a system, group children have no IsDelete
                            // check. Each incoming item is either updated or inserted, and it is
                            // always kept.
                            foreach (var eqInfo in group.PlatformEquipmentInfos)
                            {
                                
                                allEquipmentInfo.Add(eqInfo);
                                // Equipment is matched by Id against the whole table rather than a
                                // preloaded list. An existing row is moved under this group by
                                // setting PlatformConfigGorupId.
                                var eq = db.PlatformEquipments.FirstOrDefault(e => e.Id == eqInfo.Id);
                                
                                if (eq == null)
                                {
                                    var newEq = ConverToPlatformEquipment(eqInfo);
                                    newEq.PlatformConfigGorupId = gp.Id;
                                    db.PlatformEquipments.Add(newEq);
                                }
                                else
                                {
                                    eq.DeviceId = eqInfo.DeviceId;
                                    eq.Extend = eqInfo.Extend;
                                    eq.ExtendEx = eqInfo.ExtendEx;
                                    eq.MainParameter = eqInfo.MainParameter;
                                    eq.Model = eqInfo.Model;
                                    eq.Name = eqInfo.Name;
                                    eq.No = eqInfo.No;
                                    eq.PlatformConfigGorupId = gp.Id;
                                    eq.SerialNumber = eqInfo.SerialNumber;
                                }
                            }
                            foreach (var dcInfo in group.DocmentInfos)
                            {
                               
                                allDocmentInfo.Add(dcInfo);
                                var dc = db.PlatformDocments.FirstOrDefault(d => d.Id == dcInfo.Id);
                                
                                if (dc == null)
                                {
                                    var newDc = ConverToPlatformDocment(dcInfo);
                                    newDc.PlatformConfigGorupId = gp.Id;
                                    db.PlatformDocments.Add(newDc);
                                }
                                else
                                {
                                    dc.DocmentId = dcInfo.DocmentId;
                                    dc.PlatformConfigGorupId = gp.Id;
                                    dc.FileIcon = dcInfo.FileIcon;
                                    // The stored file name comes from the model's Name, and the
                                    // stored path comes from FTPPath.
                                    dc.FileName = dcInfo.Name;
                                    dc.FilePath = dcInfo.FTPPath;
                                    dc.FileSize = dcInfo.FileSize;
                                    dc.Extend = dcInfo.Extend;
                                    dc.ExtendEx = dcInfo.ExtendEx;
                                }
                            }
                            foreach (var paraInfo in group.PlatformParameterInfos)
                            {
                                
                                allParameterInfo.Add(paraInfo);
                                var para = db.PlatformParameters.FirstOrDefault(p => p.Id == paraInfo.Id);
                                
                                if (para == null)
                                {
                                    var newPara = ConverToPlatformParameter(paraInfo);
                                    newPara.PlatformConfigGorupId = gp.Id;
                                    db.PlatformParameters.Add(newPara);
                                }
                                else
                                {
                                    para.DefineStaffId = paraInfo.DefineStaffId;
                                    para.EquipmentName = paraInfo.EquipmentName;
                                    para.EquipmentNo = paraInfo.EquipmentNo;
                                    para.ItemName = paraInfo.ItemName;
                                    para.ItemValue = paraInfo.ItemValue;
                                    para.PlatformConfigGorupId = gp.Id;
                                    para.ProductionSystemName = paraInfo.ProductionSystemName;
                                    para.ProductionSystemNo = paraInfo.ProductionSystemNo;
                                    para.Remark = paraInfo.Remark;
                                    // On this update path an unset SetDate (MinValue) is stored as
                                    // 1 January 1900.
                                    para.SetDate = paraInfo.SetDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : paraInfo.SetDate;
                                    para.FileIcon = paraInfo.FileIcon;
                                    para.FileName = paraInfo.FileName;
                                    para.FilePath = paraInfo.FilePath;
                                    para.FileSize = paraInfo.FileSize;
                                }
                            }
                            foreach (var swInfo in group.SoftWareInfos)
                            {
                                allSoftWareInfo.Add(swInfo);
                                var sw = db.PlatformSoftWares.FirstOrDefault(s => s.Id == swInfo.Id);
                                
                                if (sw == null)
                                {
                                    var newSw = ConverToPlatformSoftWare(swInfo);
                                    newSw.PlatformConfigGorupId = gp.Id;
                                    db.PlatformSoftWares.Add(newSw);
                                }
                                else
                                {
                                    sw.PlatformConfigGorupId = gp.Id;
                                    sw.SoftWareId = swInfo.SoftWareId;
                                    sw.FileIcon = swInfo.FileIcon;
                                    // As with group documents, the stored file name comes from
                                    // Name and the stored path comes from FTPPath.
                                    sw.FileName = swInfo.Name;
                                    sw.FilePath = swInfo.FTPPath;
                                    sw.FileSize = swInfo.FileSize;
                                    sw.Extend = swInfo.Extend;
                                    sw.ExtendEx = swInfo.ExtendEx;
                                }
                            }
                        }
                        //清理旧数据,先清理层次少,然后清理最大层次  
                        //设备表

                        foreach (var dev in allPlatformSystemDevices)
                        {
                            // A loaded device whose Id is absent from every incoming device list
                            // was dropped from the model and is cleaned up.
                            var tind = allPlatformSystemDeviceInfos.FirstOrDefault(d => d.Id == dev.Id);
                            
                            if (tind == null)
                            {
                                // The query returns the instance this context already tracks. The
                                // null check skips a row that no longer exists.
                                var systemSoftWare = db.PlatformSystemDevices.FirstOrDefault(d => d.Id == dev.Id);
                                if (systemSoftWare != null)
                                {
                                    // A dropped row is flagged IsDelete = 1 only when the car's
                                    // CurrentStatus is 2 or more and isHistory is false. Otherwise
                                    // it is removed. For example, status 3 with isHistory false
                                    // keeps the row flagged, status 3 with isHistory true removes
                                    // it, and status 1 removes it.
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformSystemDevices.Remove(systemSoftWare);
                                }
                            }
                        }
                        //文档表
                        foreach (var item in allPlatformSystemDocments)
                        {
                            // System documents apply the same keep-list test and the same
                            // flag-or-remove rule as devices.
                            var tind = allPlatformSystemDocmentInfos.FirstOrDefault(d => d.Id == item.Id);
                            
                            if (tind == null)
                            {
                                var systemSoftWare = db.PlatformSystemDocments.FirstOrDefault(d => d.Id == item.Id);
                                if (systemSoftWare != null)
                                {
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformSystemDocments.Remove(systemSoftWare);
                                }
                            }
                        }
                        //系统软件表
                        foreach (var item in allPlatformSystemSoftWares)
                        {
                            // System software applies the same keep-list test and the same
                            // flag-or-remove rule.
                            var tind = allPlatformSystemSoftWareInfos.FirstOrDefault(d => d.Id == item.Id);
                            
                            if (tind == null)
                            {
                                var systemSoftWare = db.PlatformSystemSoftWares.FirstOrDefault(d => d.Id == item.Id);
                                if (systemSoftWare != null)
                                {
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformSystemSoftWares.Remove(systemSoftWare);
                                }
                            }
                        }
                        //系统类型
                        foreach (var item in allPlatformSystemInerTypes)
                        {
                            // This covers inner types under systems and inner types under devices
                            // together, because both were loaded into one list and both fed one
                            // keep list.
                            var tind = allPlatformSystemInerTypeInfo.FirstOrDefault(d => d.Id == item.Id);
                            
                            if (tind == null)
                            {
                                var systemSoftWare = db.PlatformSystemInerTypes.FirstOrDefault(d => d.Id == item.Id);
                                if (systemSoftWare != null)
                                {
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformSystemInerTypes.Remove(systemSoftWare);
                                }
                            }
                        }
                        //清理车辆系统
                        foreach (var item in oldSystem)
                        {
                            // A system dropped from the model is flagged or removed. Its children
                            // are handled only by their own loops above, according to their own
                            // keep lists.
                            var tind = allSystemInfo.FirstOrDefault(d => d.Id == item.Id);
                            
                            if (tind == null)
                            {
                                var systemSoftWare = db.PlatformProductionSystemInfoes.FirstOrDefault(d => d.Id == item.Id);
                                if (systemSoftWare != null)
                                {
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformProductionSystemInfoes.Remove(systemSoftWare);
                                }
                            }
                        }
                        //清理软件
                        foreach (var item in allPlatformSoftWare)
                        {
                            // Group software applies the same keep-list test and the same
                            // flag-or-remove rule.
                            var tind = allSoftWareInfo.FirstOrDefault(d => d.Id == item.Id);
                            
                            if (tind == null)
                            {
                                var systemSoftWare = db.PlatformSoftWares.FirstOrDefault(d => d.Id == item.Id);
                                if (systemSoftWare != null)
                                {
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformSoftWares.Remove(systemSoftWare);
                                }
                            }
                        }
                        //清理文档
                        foreach (var item in allPlatformDocment)
                        {
                            // Group documents apply the same keep-list test and the same
                            // flag-or-remove rule.
                            var tind = allDocmentInfo.FirstOrDefault(d => d.Id == item.Id);
                            
                            if (tind == null)
                            {
                                var systemSoftWare = db.PlatformDocments.FirstOrDefault(d => d.Id == item.Id);
                                if (systemSoftWare != null)
                                {
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformDocments.Remove(systemSoftWare);
                                }
                            }
                        }
                        //清理设备
                        foreach (var item in allPlatformEquipment)
                        {
                            // Group equipment applies the same keep-list test and the same
                            // flag-or-remove rule.
                            var tind = allEquipmentInfo.FirstOrDefault(d => d.Id == item.Id);
                            
                            if (tind == null)
                            {
                                var systemSoftWare = db.PlatformEquipments.FirstOrDefault(d => d.Id == item.Id);
                                if (systemSoftWare != null)
                                {
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformEquipments.Remove(systemSoftWare);
                                }
                            }
                        }
                        //清理参数
                        foreach (var item in allPlatformParameter)
                        {
                            // Group parameters apply the same keep-list test and the same
                            // flag-or-remove rule.
                            var tind = allParameterInfo.FirstOrDefault(d => d.Id == item.Id);
                            
                            if (tind == null)
                            {
                                var systemSoftWare = db.PlatformParameters.FirstOrDefault(d => d.Id == item.Id);
                                if (systemSoftWare != null)
                                {
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformParameters.Remove(systemSoftWare);
                                }
                            }
                        }
                        //清理配置组
                        foreach (var item in oldGroups)
                        {
                            // Groups are cleaned last, after all of their child lists have been
                            // handled.
                            var tind = allGroupInfo.FirstOrDefault(d => d.Id == item.Id);
                            
                            if (tind == null)
                            {
                                var systemSoftWare = db.PlatformConfigGroups.FirstOrDefault(d => d.Id == item.Id);
                                if (systemSoftWare != null)
                                {
                                    if (carConfig.CurrentStatus >= 2 && !isHistory)
                                        systemSoftWare.IsDelete = 1;
                                    else
                                        db.PlatformConfigGroups.Remove(systemSoftWare);
                                }
                            }
                        }
                        // This save writes all pending updates, inserts, flags and removals. Since
                        // a count is never negative, the comparison with zero makes result true
                        // whenever the save does not throw.
                        result = db.SaveChanges() >= 0;
                        // Complete must run before the scope is disposed, or every save made above
                        // is rolled back. An exception thrown earlier skips this call.
                        tran.Complete();
                        return result;
                    }
                }
            }
            catch
            {
                // The exception is rethrown with its stack trace intact. The using blocks dispose
                // the scope without Complete, so no change is committed.
                throw;
            }
        }
    }
}
