/*
 * Private converters that turn repair-platform history records into the Platform*Info models the
 * service returns. Each one copies the record's own Id into the History…Id field and its
 * Platform…Id reference into Id. Companion records (system, device, document, software) are looked
 * up by the caller and passed in, and may be null. When they are null, the fields they would fill
 * fall back to empty text, 0 or DateTime.MinValue. The converters keep no shared state and never
 * call one another, so they can be used in any order.
 */
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Entity;
namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class RepairPlatformCarInfoConfigService :IRepairPlatformCarInfoConfigService
    {
        /// <summary>
        /// Builds a system view from three sources: the history row supplies install and identity
        /// data, productionSystem supplies the production status, and system supplies name, number,
        /// type, factory and definer. Names are found by matching ids in the staff, factory and
        /// type lists the caller loaded. A missing match leaves the name empty rather than failing.
        /// </summary>
        private PlatformSystemInfo ConverToPlatformSystemInfo(RepairPlatformProductionSystemInfo model,ProductionSystem productionSystem,SystemInfo system, List<StaffInfo> staffInfos, List<FactoryInfo> factorys, List<SystemType> systemTypes)
        {
            // With no system the lookup searches for Id 0, so the name is filled only if a list
            // holds an entry with that id.
            var definePerson = staffInfos.FirstOrDefault(s=>s.Id==(system==null?0:system.DefinePersonId));
            var factory = factorys.FirstOrDefault(s => s.Id == (system==null?0:system.FactoryId));
            // The type name is resolved only when a system exists; otherwise systemType stays null
            // and TypeName becomes "".
            SystemType systemType = null;
            if (system!=null)
            {
                var typeId = system == null ? 0 : system.TypeId;
                systemType = systemTypes.FirstOrDefault(t => t.Id == typeId);
            }
            // Dates stored as 1900-01-01 are treated like null: an InStallDate of 1900-01-01
            // yields DateTime.MinValue. ProductStatus has three outcomes. With no production
            // system it is 0. With a production system whose status is null it is the fixed value
            // 16777215 cast to ProductStatusEnum. Otherwise it is the stored status cast directly.
            var sys = new PlatformSystemInfo
            {
                 DefinePersonId=system==null||system.DefinePersonId==null?0:(int)system.DefinePersonId,
                 DefinePersonName=definePerson==null?"":definePerson.Name,
                 FactoryId=system==null?0:system.FactoryId,
                 FactoryName=factory==null?"":factory.FactoryName,
                 HistoryPlatformSystemInfoId=model.Id,
                 InstallDate=model.InStallDate==null||model.InStallDate==new DateTime(1900,1,1)?DateTime.MinValue:(DateTime)model.InStallDate,
                 InstallPersonId=model.InStallPersonId==null?0:(int)model.InStallPersonId,
                 InstallPersonName=model.InstallPersonName,
                 No=model.No,
                 PlatformCarConfigId=model.PlatformConfigInfoId==null?0:(int)model.PlatformConfigInfoId,
                 ProductionSystemId=productionSystem==null?0:productionSystem.Id,
                 ProductStatus=productionSystem!=null?(productionSystem.ProductStatus==null? (ProductStatusEnum)16777215 : (ProductStatusEnum)productionSystem.ProductStatus) : (ProductStatusEnum)0,
                 SystemId=system==null?0:system.Id,
                 SystemName=system==null?"":system.Name,
                 SystemNo=system==null?"":system.No,
                 TypeId=system==null?0:system.TypeId,
                 TypeName=systemType==null?"":systemType.TypeName,
                 Id=model.PlatformProductionSystemInfoId==null?0:(int)model.PlatformProductionSystemInfoId,
            };
            return sys;
        }

        /// <summary>
        /// Maps an inner-type row of a platform system. The single PlatformProductSystemId value
        /// fills both PlatformSystemInfoId and platSystemId, so the two always match. Unlike the
        /// other ids it has no null fallback and is cast directly.
        /// </summary>
        private PlatformSystemInerTypeInfo CoverToPlatformSystemInerTypeInfo(RepairPlatformSystemInerType model) 
        {

            // The cast to InrgroupType is not range-checked; C# allows any underlying number, so
            // an unknown stored value becomes an unnamed enum value instead of an error.
            PlatformSystemInerTypeInfo info = new PlatformSystemInerTypeInfo
            {
                 HistoryPlatformSystemInerTypeInfoId=model.Id,
                 PlatformSystemInfoId= (int)model.PlatformProductSystemId,
                 platSystemId=(int)model.PlatformProductSystemId,
                 Type=(InrgroupType)model.Type,
                 TypeName =model.TypeName,
                 Id=model.PlatformSystemInerTypeId==null?0:(int)model.PlatformSystemInerTypeId,
            };

            return info;
        }

        /// <summary>
        /// Device fields fall back to empty text or 0 when dev is null.
        /// </summary>
        private PlatformSystemDeviceInfo CoverToPlatformSystemDeviceInfo(RepairPlatformSystemDevice model, DeviceInfo dev) 
        {
             // Only the device-side fields depend on dev. Nullable numbers from the history row
             // (InnerTypeId, Num, PlatformSystemId, ProductionDeviceId) collapse to 0; for example
             // a null Num gives 0. No is copied unchanged.
             PlatformSystemDeviceInfo devinfo = new PlatformSystemDeviceInfo 
             {
                 DeviceId=dev==null?0:dev.Id,
                 DeviceModel=dev==null?"":dev.Model,
                 DeviceName=dev==null?"":dev.Name,
                 Brand= dev == null ? "" : dev.Brand,
                 DeviceNo=dev==null?"":dev.No,
                 HistoryPlatformSystemDeviceInfoId=model.Id,
                 InnerTypeId=model.InnerTypeId==null?0:(int)model.InnerTypeId,
                 Num=model.Num==null?0:(int)model.Num,
                 PlatformSystemId=model.PlatformSystemId==null?0:(int)model.PlatformSystemId,
                 Unit=dev==null?"":dev.Unit,
                 ProductionDeviceId=model.ProductionDeviceId==null?0:(int)model.ProductionDeviceId,
                 No=model.No,
                 Id=model.PlatformSystemDeviceId==null?0:(int)model.PlatformSystemDeviceId,

             };
             return devinfo;
        }

        /// <summary>
        /// Combines a document link row with its document record. The link row supplies ids, Extend
        /// and IsDelete; the document supplies file data. InerTypeId is cast without a null
        /// fallback.
        /// </summary>
        private PlatformSystemDocmentInfo CoverToPlatformSystemDocmentInfo(RepairPlatformSystemDocment model, DocmentInfo doc) 
        {

            // FileIcon falls back to an empty byte array, not null, so callers can read its length
            // without a null check. FileSize, StaffId and UpTime are guarded twice: a missing
            // document and a null value on a present document both yield 0 or DateTime.MinValue.
            PlatformSystemDocmentInfo info = new PlatformSystemDocmentInfo
            {
                DocmmentId=doc==null?0:doc.Id,
                HistoryPlatformSystemDocmentInfoId=model.Id,
                FileIcon=doc==null?new byte[0]:doc.FileIcon,
                FileSize=doc==null?0:doc.FileSize==null?0:doc.FileSize,
                FTPPath=doc==null?"":doc.FTPPath,
                InerTypeId=(int)model.InerTypeId,
                Name=doc==null?"":doc.Name,
                Remark=doc==null?"":doc.Remark,
                TypeId=doc==null?0:doc.TypeId,
                StaffId = doc == null ? 0 : doc.StaffId==null?0:doc.StaffId,
                Extend = model.Extend==null ? 0 : model.Extend,
                Id=model.PlatformSystemDocmentId==null?0:(int)model.PlatformSystemDocmentId,
                IsDelete = model.IsDelete==null?0:model.IsDelete,
                ProductionDocmentId=model.ProductionDocmentId==null?0:(int)model.ProductionDocmentId,
                UpTime=doc==null?DateTime.MinValue:doc.UpTime==null?DateTime.MinValue:doc.UpTime
            };

            return info;
        }

        /// <summary>
        /// Same pattern as the document converter, but for software. Here InerTypeId does get a
        /// null-to-0 fallback, and OperaTime and StaffId are read from soft with no inner null
        /// check.
        /// </summary>
        private PlatformSystemSoftWareInfo CoverToPlatformSystemSoftWareInfo(RepairPlatformSystemSoftWare model,SoftWareInfo soft)
        {
          PlatformSystemSoftWareInfo info = new PlatformSystemSoftWareInfo
            {
                 Describe=soft==null?"":soft.Describe,
                 FileIcon=soft==null?new byte[0]:soft.FileIcon,
                 FileSize=soft==null?0:soft.FileSize==null?0:(int)soft.FileSize,
                 FTPPath=soft==null?"":soft.FTPPath,
                 HistoryPlatformSystemSoftWareInfoId=model.Id,
                 InerTypeId = model.InerTypeId == null ? 0 : (int)model.InerTypeId,
                 Name=soft==null?"":soft.Name,
                 SoftWareId =soft==null?0:soft.Id,
                 Version=soft==null?"":soft.Version,
                 TypeId=soft==null? 0 : soft.TypeId,
                 Extend = (model.Extend== null ? 0 : (int)model.Extend),
                 IsDelete = (model.IsDelete == null ? 0 : (int)model.IsDelete),
                 OperaTime = soft == null ? DateTime.MinValue : soft.OperaTime,
                 StaffId = soft == null ? 0 : soft.StaffId,
                 ProductionSoftWareId = model.ProductionSoftWareId==null?0:(int)model.ProductionSoftWareId,
                 Id = model.PlatformSystemSoftWareId == null ? 0 : (int)model.PlatformSystemSoftWareId,
            };       
       
            return info;        
        }

        /// <summary>
        /// Maps a configuration group using only the history row; the group's Name is taken from
        /// the row's TypeName. Type is cast to PlatGroupType without validation.
        /// </summary>
        private PlatformConfigGroupInfo ConverToPlatformConfigGroupInfo(RepairPlatformConfigGroup model) 
        {
            PlatformConfigGroupInfo info = new PlatformConfigGroupInfo 
            {
                Extend=model.Extend==null?0:(int)model.Extend,
                ExtendEx=model.ExtendEx,
                HistoryPlatformConfigGroupInfoId=model.Id,
                PlatformCarConfigId=model.PlatformCarConfigId==null?0:(int)model.PlatformCarConfigId,
                Type=(PlatGroupType)model.Type,
                Name=model.TypeName,
                Id = model.PlatformConfigGroupId==null ?0:(int)model.PlatformConfigGroupId,
            };

            return info;
        }

        /// <summary>
        /// Maps an equipment row using only its own fields. Position is copied into the Postion
        /// property.
        /// </summary>
        private  PlatformEquipmentInfo ConverToPlatformEquipmentInfo(RepairPlatformEquipment model) 
        {
            PlatformEquipmentInfo info = new PlatformEquipmentInfo
            {
                 DeviceId = model.DeviceId == null ? 0 : (int)model.DeviceId,
                 HistoryPlatformEquipmentInfoId = model.Id,
                 MainParameter=model.MainParameter,
                 Model=model.Model,
                 Name=model.Name,
                 No=model.No,
                 PlatformConfigGorupId=(int)(model.PlatformConfigGorupId==null?0:model.PlatformConfigGorupId),
                 SerialNumber=model.SerialNumber,
                 Extend=model.Extend==null?0:(int)model.Extend,
                 ExtendEx=model.ExtendEx,
                 Id=(int)(model.PlatformEquipmentId==null?0:model.PlatformEquipmentId),
                 Postion=model.Position,
                 ServiceTime=model.ServiceTime==null||model.ServiceTime==new DateTime(1900,1,1)?new DateTime(1970,1,1):(DateTime)model.ServiceTime
            };

            return info;
        }

        /// <summary>
        /// When doc is null, the file fields (icon, size, path, name) come from copies held on the
        /// history row itself, so a deleted or missing document still shows its file. Descriptive
        /// fields (remark, staff, type, upload time) fall back to "" or 0 or DateTime.MinValue.
        /// IsHistory is set to false here whatever the row holds.
        /// </summary>
        private PlatformDocmentInfo ConverToPlatformDocmentInfo(RepairPlatformDocment model, DocmentInfo doc) 
        {
            PlatformDocmentInfo info = new PlatformDocmentInfo
            {
                HistoryPlatformDocmentInfoId = model.Id,
                PlatformConfigGorupId=model.PlatformConfigGorupId==null?0:(int)model.PlatformConfigGorupId,
                DocmentId=(int)(model.DocmentId==null?0:model.DocmentId),
                 FileIcon=doc==null?model.FileIcon:doc.FileIcon,
                 FileSize=doc==null?model.FileSize==null?0:model.FileSize:doc.FileSize,
                 FTPPath=doc==null?model.FilePath:doc.FTPPath,
                 IsDelete=(int)(model.IsDelete==null?0:model.IsDelete),
                 IsHistory=false,
                 Name=doc==null?model.FileName:doc.Name,
                 Remark=doc==null?"":doc.Remark,
                 StaffId=doc==null?0:doc.StaffId,
                 StaffName=doc==null?"":doc.StaffName,
                 TypeId=doc==null?0:doc.TypeId,
                 TypeName=doc==null?"":doc.TypeName,
                 UpTime=doc==null?DateTime.MinValue:doc.UpTime,
                 Id=(int)(model.PlatformDocmentId==null?0:model.PlatformDocmentId),
            };
            return info;
        }

        /// <summary>
        /// File data (name, path, size, icon, version, describe) always comes from the history row,
        /// even when soft is present. soft supplies only contact, staff, type, operation time and
        /// maintainer details. Example: with soft null, Name is still model.FileName and Phone is
        /// "".
        /// </summary>
        private PlatformSoftWareInfo ConverToPlatformSoftWareInfo(RepairPlatformSoftWare model, SoftWareInfo soft) 
        {
           PlatformSoftWareInfo info = new PlatformSoftWareInfo
            {
                 HistoryPlatformSoftWareInfoId=model.Id,
                 PlatformConfigGorupId=model.PlatformConfigGorupId==null?0:(int)model.PlatformConfigGorupId,
                 SoftWareId=model.SoftWareId==null?0:(int)model.SoftWareId,
                 Describe=model.Describe,
                 Extend=(int)(model.Extend==null?0:model.Extend),
                 ExtendEx=model.ExtendEx,
                 FileIcon=model.FileIcon,
                 FileSize=model.FileSize==null?0:model.FileSize,
                 FTPPath=model.FilePath,
                 IsDelete=(int)(model.IsDelete==null?0:model.IsDelete),
                 IsHistory=false,
                 MobilePhone=soft==null?"":soft.MobilePhone,
                 Name=model.FileName,
                 Phone=soft==null?"":soft.Phone,
                 StaffId=soft==null?0:soft.StaffId,
                 TypeId=soft==null?0:soft.TypeId,
                 Version=model.Version,
                 OperaTime=soft==null?DateTime.MinValue:soft.OperaTime,
                 Maintenancer=soft==null?"":soft.Maintenancer,
                 Id=(int)(model.PlatformSoftWareId==null?0:model.PlatformSoftWareId)
             };      
            
            return info;     
        }

        /// <summary>
        /// Maps a parameter row with no companion lookup. All values come from the row, so nothing
        /// here depends on what the caller loads.
        /// </summary>
        private PlatformParameterInfo ConverToPlatformParameterInfo(RepairPlatformParameter model) 
        {
            PlatformParameterInfo info = new PlatformParameterInfo 
            {
                 DefineStaffId=(int)(model.DefineStaffId==null?0:model.DefineStaffId),
                 EquipmentName=model.EquipmentName,
                 EquipmentNo=model.EquipmentNo,
                 Id=(int)(model.PlatformParameterId==null?0:model.PlatformParameterId),
                 ItemName=model.ItemName,
                 ItemValue=model.ItemValue,
                 ProductionSystemName=model.ProductionSystemName,
                 ProductionSystemNo=model.ProductionSystemNo,
                 PlatformConfigGroupId=(int)(model.PlatformConfigGorupId==null?0:model.PlatformConfigGorupId),
                 Remark=model.Remark,
                 SetDate=model.SetDate==null||model.SetDate==new DateTime(1900,1,1)?DateTime.MinValue:(DateTime)model.SetDate,
                 FileIcon=model.FileIcon==null?new byte[0]:model.FileIcon,
                 FileName=model.FileName,
                 FilePath=model.FilePath,
                 FileSize=(double)(model.FileSize==null?0:(int)model.FileSize),
                 IsHistory=false,
                 HistoryPlatformParameterInfoId=model.Id
            };
           

            return info;
        }

    }
}
