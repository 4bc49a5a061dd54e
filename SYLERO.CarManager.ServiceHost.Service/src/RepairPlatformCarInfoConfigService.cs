/*
 * Converts a car's platform configuration between service models and repair-record entities, as
 * private helpers of a partial service class. Each Conver/Cover method from a Platform model to a
 * Repair entity copies fields one by one, putting the model's History…Id into the entity's Id and
 * the model's own Id into the entity's Platform…Id link field. Dates equal to DateTime.MinValue
 * are stored as 1900-01-01. The last method goes the other way: it turns a stored config entity
 * back into a model, maps 1900-01-01 or null back to DateTime.MinValue, and resolves staff and
 * customer names from lists passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class RepairPlatformCarInfoConfigService : IRepairPlatformCarInfoConfigService
    {


        #region 私有化类

        /// <summary>
        /// Builds the stored car-config record from the model. Unlike the child converters, Id is
        /// copied from model.Id and PlatformCarInfoConfigId from its own field, not from a History
        /// id. Type and Status enums become ints through Convert.ToInt32, and the float speeds
        /// become doubles. Each MinValue date becomes 1900-01-01; for example a RepairDate of
        /// DateTime.MinValue is saved as 1900-01-01 and later read back as MinValue by
        /// ConverToRepairPlatformCarInfoConfigInfo. Model AplictionDate maps to entity
        /// ApplicationDate.
        /// </summary>
        private RepairPlatformCarInfoConfig ConverToRepairPlatformCarInfoConfig(RepairPlatformCarInfoConfigInfo model)
        {
            var entity = new RepairPlatformCarInfoConfig
            {
                PlatformCarInfoConfigId = model.PlatformCarInfoConfigId,
                RepairApproveDate = (model.RepairApproveDate == DateTime.MinValue) ? new DateTime(1900, 01, 01) : model.RepairApproveDate,
                RepairApproveStaffId = model.RepairApproveStaffId,
                RepairDate = (model.RepairDate == DateTime.MinValue) ? new DateTime(1900, 01, 01) : model.RepairDate,
                RepairOrderOrTaskId = model.RepairOrderOrTaskId,
                Type = Convert.ToInt32(model.Type),
                RepairStaffId = model.RepairStaffId,
                Bogie = model.Bogie,
                CarNo = model.CarNo,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                LastYearlyInspectionDate = (model.LastYearlyInspectionDate == DateTime.MinValue) ? new DateTime(1900, 01, 01) : model.LastYearlyInspectionDate,
                MaximumSpeed = Convert.ToDouble(model.MaximumSpeed),
                PlatformCarInfoId = model.PlatformCarInfoId,
                TectonicSpeed = Convert.ToDouble(model.TectonicSpeed),
                DateOfProduction = (model.DateOfProduction == DateTime.MinValue) ? new DateTime(1900, 01, 01) : model.DateOfProduction,
                AplicationId = model.AplicationId,
                ApplicationDate = (model.AplictionDate == DateTime.MinValue) ? new DateTime(1900, 01, 01) : model.AplictionDate,
                ApproveId = model.ApproveId,
                ApproveDate = (model.ApproveDate == DateTime.MinValue) ? new DateTime(1900, 01, 01) : model.ApproveDate,
                Status = Convert.ToInt32(model.Status),
                CustomerInfoId = model.CustomerInfoId,
            };
            return entity;
        }

        /// <summary>
        /// Copies a production system into its repair record; Id takes HistoryPlatformSystemInfoId
        /// and PlatformProductionSystemInfoId takes model.Id. Name is read through
        /// model.SystemInfo, so SystemInfo must be non-null or a NullReferenceException is thrown.
        /// A MinValue InstallDate is stored as 1900-01-01, and PlatformCarConfigId is stored as
        /// PlatformConfigInfoId.
        /// </summary>
        private RepairPlatformProductionSystemInfo ConverToRepairPlatformProductionSystemInfo(PlatformSystemInfo model)
        {
            var entity = new RepairPlatformProductionSystemInfo
            {
                ProductionSystemId = model.ProductionSystemId,
                Id = model.HistoryPlatformSystemInfoId,
                InStallDate = model.InstallDate == DateTime.MinValue ? new DateTime(1900, 01, 01) : model.InstallDate,
                InStallPersonId = model.InstallPersonId,
                InstallPersonName = model.InstallPersonName,
                Name = model.SystemInfo.Name,
                No = model.No,
                PlatformConfigInfoId = model.PlatformCarConfigId,
                SystemId = model.SystemId,
                PlatformProductionSystemInfoId = model.Id
            };
            return entity;

        }

        /// <summary>
        /// Copies an inner type of a platform system; the Type enum is stored as its int value,
        /// platSystemId goes to PlatformProductSystemId and the model's own Id to
        /// PlatformSystemInerTypeId.
        /// </summary>
        private RepairPlatformSystemInerType CoverToRepairPlatformSystemInerType(PlatformSystemInerTypeInfo model)
        {
            var entity = new RepairPlatformSystemInerType
            {
                Id = model.HistoryPlatformSystemInerTypeInfoId,
                PlatformProductSystemId = model.platSystemId,
                Type = (int)model.Type,
                TypeName = model.TypeName,
                PlatformSystemInerTypeId = model.Id
            };
            return entity;
        }

        /// <summary>
        /// Copies a system-to-document link; the model field DocmmentId feeds the entity's
        /// DocmentId, and no date conversion is needed because the entity has no date fields.
        /// </summary>
        private RepairPlatformSystemDocment ConverToRepairPlatformSystemDocment(PlatformSystemDocmentInfo model)
        {
            var entity = new RepairPlatformSystemDocment
            {
                DocmentId = model.DocmmentId,
                Id = model.HistoryPlatformSystemDocmentInfoId,
                InerTypeId = model.InerTypeId,
                ProductionDocmentId = model.ProductionDocmentId,
                PlatformSystemDocmentId = model.Id
            };
            return entity;
        }

        /// <summary>
        /// Copies a system device line, including its No and Num values, with the same History id
        /// to Id and model Id to PlatformSystemDeviceId mapping as the other child converters.
        /// </summary>
        private RepairPlatformSystemDevice CoverToRepairPlatformSystemDevice(PlatformSystemDeviceInfo model)
        {
            var entity = new RepairPlatformSystemDevice
            {
                DeviceId = model.DeviceId,
                Id = model.HistoryPlatformSystemDeviceInfoId,
                InnerTypeId = model.InnerTypeId,
                No = model.No,
                Num = model.Num,
                PlatformSystemId = model.PlatformSystemId,
                ProductionDeviceId = model.ProductionDeviceId,
                PlatformSystemDeviceId = model.Id
            };
            return entity;
        }

        /// <summary>
        /// Copies a system software link; SoftWareId and ProductionSoftWareId are taken unchanged,
        /// and the model's Id is kept in PlatformSystemSoftWareId.
        /// </summary>
        private RepairPlatformSystemSoftWare CoverToRepairPlatformSystemSoftWare(PlatformSystemSoftWareInfo model)
        {
            var entity = new RepairPlatformSystemSoftWare
            {
                Id = model.HistoryPlatformSystemSoftWareInfoId,
                InerTypeId = model.InerTypeId,
                ProductionSoftWareId = model.ProductionSoftWareId,
                SoftWareId = model.SoftWareId,
                PlatformSystemSoftWareId = model.Id
            };
            return entity;
        }


        /// <summary>
        /// Copies a configuration group; its Type enum is stored as an int and the model's Name is
        /// stored in TypeName, not in a Name field.
        /// </summary>
        private RepairPlatformConfigGroup ConverToRepairPlatformConfigGroup(PlatformConfigGroupInfo model)
        {
            var entity = new RepairPlatformConfigGroup
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.HistoryPlatformConfigGroupInfoId,
                PlatformCarConfigId = model.PlatformCarConfigId,
                Type = (int)model.Type,
                TypeName = model.Name,
                PlatformConfigGroupId = model.Id,
            };
            return entity;
        }

        /// <summary>
        /// Copies a configured parameter with its attached file metadata. A MinValue SetDate
        /// becomes 1900-01-01, and PlatformConfigGroupId is written to the entity field spelled
        /// PlatformConfigGorupId.
        /// </summary>
        private RepairPlatformParameter ConverToRepairPlatformParameter(PlatformParameterInfo model)
        {
            var entity = new RepairPlatformParameter
            {
                DefineStaffId = model.DefineStaffId,
                EquipmentName = model.EquipmentName,
                EquipmentNo = model.EquipmentNo,
                Id = model.HistoryPlatformParameterInfoId,
                ItemName = model.ItemName,
                ItemValue = model.ItemValue,
                PlatformConfigGorupId = model.PlatformConfigGroupId,
                ProductionSystemName = model.ProductionSystemName,
                ProductionSystemNo = model.ProductionSystemNo,
                Remark = model.Remark,
                SetDate = (model.SetDate == DateTime.MinValue) ? new DateTime(1900, 01, 01) : model.SetDate,
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize,
                PlatformParameterId = model.Id
            };
            return entity;
        }
        /// <summary>
        /// Copies a software entry of a config group; the model's Name becomes FileName and FTPPath
        /// becomes FilePath, with version and description kept as they are.
        /// </summary>
        private RepairPlatformSoftWare ConverToRepairPlatformSoftWare(PlatformSoftWareInfo model)
        {
            var entity = new RepairPlatformSoftWare
            {
                Id = model.HistoryPlatformSoftWareInfoId,
                PlatformConfigGorupId = model.PlatformConfigGorupId,
                SoftWareId = model.SoftWareId,
                FileIcon = model.FileIcon,
                FileName = model.Name,
                FilePath = model.FTPPath,
                FileSize = model.FileSize,
                Version = model.Version,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Describe = model.Describe,
                PlatformSoftWareId = model.Id,
            };
            return entity;
        }

        /// <summary>
        /// Copies a document of a config group; as with software, Name goes to FileName and FTPPath
        /// to FilePath, and the model's Id is kept in PlatformDocmentId.
        /// </summary>
        private RepairPlatformDocment ConverToRepairPlatformDocment(PlatformDocmentInfo model)
        {
            var entity = new RepairPlatformDocment
            {
                Id = model.HistoryPlatformDocmentInfoId,
                DocmentId = model.DocmentId,
                PlatformConfigGorupId = model.PlatformConfigGorupId,
                FileIcon = model.FileIcon,
                FilePath = model.FTPPath,
                FileName = model.Name,
                FileSize = model.FileSize,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                PlatformDocmentId = model.Id,
            };
            return entity;
        }


        /// <summary>
        /// Copies an equipment entry of a config group; a MinValue ServiceTime becomes 1900-01-01
        /// and the model field Postion is stored as Position.
        /// </summary>
        private RepairPlatformEquipment ConverToRepairPlatformEquipment(PlatformEquipmentInfo model)
        {
            var entity = new RepairPlatformEquipment
            {
                DeviceId = model.DeviceId,
                Id = model.HistoryPlatformEquipmentInfoId,
                MainParameter = model.MainParameter,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                PlatformConfigGorupId = model.PlatformConfigGorupId,
                SerialNumber = model.SerialNumber,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                ServiceTime = model.ServiceTime == DateTime.MinValue ? new DateTime(1900, 01, 01) : model.ServiceTime,
                Position = model.Postion,
                PlatformEquipmentId = model.Id
            };
            return entity;
        }

        #endregion

        #region 私有方法
        /// <summary>
        /// Rebuilds a service model from a stored car-config record, taking Model, Name, Id, type,
        /// factory and abbreviation from car and resolving names from staffInfos and customers. car
        /// must be non-null and MaximumSpeed and TectonicSpeed must have values, since .Value is
        /// read without a check.
        /// </summary>
        private  RepairPlatformCarInfoConfigInfo ConverToRepairPlatformCarInfoConfigInfo(RepairPlatformCarInfoConfig model, PlatformCarInfo car, List<StaffInfo> staffInfos, List<CustomerInfo> customers)
        {
            // A null id is compared as 0, so a lookup finds a record only when some entry has the
            // same id, or Id 0 for a null. FirstOrDefault takes the first match when ids repeat
            // and returns null when none match, which later gives an empty name.
            var staff = staffInfos.FirstOrDefault(s => s.Id == (model.AplicationId == null ? 0 : model.AplicationId));
            var approve = staffInfos.FirstOrDefault(s => s.Id == (model.ApproveId == null ? 0 : model.ApproveId));
            var customer = customers.FirstOrDefault(c => c.Id == (model.CustomerInfoId == null ? 0 : model.CustomerInfoId));
            var repairStaff = staffInfos.FirstOrDefault(s => s.Id == (model.RepairStaffId == null ? 0 : model.RepairStaffId));
            var repairApproveStaff = staffInfos.FirstOrDefault(s => s.Id == (model.RepairApproveStaffId == null ? 0 : model.RepairApproveStaffId));

            // Each date that is null or equal to 1900-01-01 comes back as DateTime.MinValue,
            // undoing the sentinel written on save; for example an ApproveDate stored as
            // 1900-01-01 returns as MinValue. Null Status or CurrentStatus becomes
            // (ProjectStatusEnum)(-1), and the other null ids become 0. ApproveId is taken from
            // the staff record that was found, not from model.ApproveId, so it is 0 when the
            // approver is missing from staffInfos. IsHistory is always false.
            var entity = new RepairPlatformCarInfoConfigInfo
            {
                Bogie = model.Bogie,
                CarNo = model.CarNo,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                LastYearlyInspectionDate = (model.LastYearlyInspectionDate == null || model.LastYearlyInspectionDate == new DateTime(1900, 01, 01)) ? DateTime.MinValue : model.LastYearlyInspectionDate.Value,
                MaximumSpeed = (float)model.MaximumSpeed.Value,
                Model = car.Model,
                Name = car.Name,
                PlatformCarInfoId = car.Id,
                TectonicSpeed = (float)model.TectonicSpeed.Value,
                TypId = car.TypId == null ? 0 : car.TypId.Value,
                Abbreviation = car.Abbreviation,
                FactoryId = car.FactoryId,
                FactoryName = car.FactoryName,
                CurrentStatus = model.CurrentStatus == null ? (ProjectStatusEnum)(-1) : (ProjectStatusEnum)model.CurrentStatus.Value,
                IsHistory = false,
                Status = model.Status == null ? (ProjectStatusEnum)(-1) : (ProjectStatusEnum)model.Status.Value,
                DateOfProduction = (model.DateOfProduction == null || model.DateOfProduction == new DateTime(1900, 01, 01)) ? DateTime.MinValue : model.DateOfProduction.Value,
                AplicationId = model.AplicationId == null ? 0 : model.AplicationId.Value,
                AplicationName = staff == null ? "" : staff.Name,
                ApproveId = approve == null ? 0 : approve.Id,
                ApproveName = approve == null ? "" : approve.Name,
                AplictionDate = (model.ApplicationDate == null || model.ApplicationDate == new DateTime(1900, 01, 01)) ? DateTime.MinValue : model.ApplicationDate.Value,
                ApproveDate = (model.ApproveDate == null || model.ApproveDate == new DateTime(1900, 01, 01)) ? DateTime.MinValue : model.ApproveDate.Value,
                CustomerInfoId = model.CustomerInfoId == null ? 0 : model.CustomerInfoId.Value,
                CustomerName = customer == null ? "" : customer.Name,
                RebackReason = model.RebackReason,
                PlatformCarInfoConfigId = model.PlatformCarInfoConfigId == null ? 0 : model.PlatformCarInfoConfigId.Value,
                RepairApproveDate = (model.RepairApproveDate == null || model.RepairApproveDate == new DateTime(1900, 01, 01)) ? DateTime.MinValue : model.RepairApproveDate.Value,
                RepairApproveStaffId = model.RepairApproveStaffId == null ? 0 : model.RepairApproveStaffId.Value,
                RepairDate = (model.RepairDate == null || model.RepairDate == new DateTime(1900, 01, 01)) ? DateTime.MinValue : model.RepairDate.Value,
                RepairOrderOrTaskId = model.RepairOrderOrTaskId == null ? 0 : model.RepairOrderOrTaskId.Value,
                Type = model.Type == null ? 0 : (RepairPlatformCarInfoConfigType)model.Type.Value,
                RepairStaffId = model.RepairStaffId == null ? 0 : model.RepairStaffId.Value,
                RepairStaffName = repairStaff == null ? "" : repairStaff.Name,
                RepairApproveStaffName = repairApproveStaff == null ? "" : repairApproveStaff.Name,
                HistoryPlatformCarConfigId = model.HistoryPlatformCarConfigId == null ? 0 : model.HistoryPlatformCarConfigId.Value,
            };

            return entity;
        }
        #endregion
    }
}
