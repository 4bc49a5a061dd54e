/*
 * Maps plan data between the stored history snapshot entities and the in-memory plan, task and
 * platform models, in both directions. The methods that read history rows turn missing nullable
 * ids into 0 and turn missing or 1900-01-01 dates into DateTime.MinValue. The methods that write
 * history rows do the reverse, storing DateTime.MinValue as 1 January of year 0x76c, which is
 * 1900, so a date that goes out and comes back keeps its meaning. The methods keep no shared state
 * and each call builds a new object. Only the task converter needs anything more than the model:
 * the caller must also pass the staff and plan lists used to look up display names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService : IPlanService
    {
        /// <summary>
        /// Builds a repair equipment view from a history change row. Every missing nullable id
        /// becomes 0. FK_Id and PlatSystemId both come from PlatformSystemId, and RepairOrderId is
        /// always 0 because the history row has none to give. Operation is read with .Value, so a
        /// row whose Operation is null throws InvalidOperationException instead of falling back to
        /// a default.
        /// </summary>
        private RepairEquipmentInfo ConverToRepairEquipmentInfo(HistoryPlanChangeEquipment model)
        {
            return new RepairEquipmentInfo
            {
                ObjId = model.DeviceId.HasValue ? model.DeviceId.Value : 0,
                Id = model.Id,
                InerTypeId = model.InerTypeId.HasValue ? model.InerTypeId.Value : 0,
                NewSerialNumber = model.NewSerialNumber,
                OldSerialNumber = model.OldSerialNumber,
                Operation = (OperationType)model.Operation.Value,
                FK_Id = model.PlatformSystemId.HasValue ? model.PlatformSystemId.Value : 0,
                GroupId = model.HistoryGroupId.HasValue ? model.HistoryGroupId.Value : 0,
                PlatSystemId = model.PlatformSystemId.HasValue ? model.PlatformSystemId.Value : 0,
                RepairOrderId = 0,
                StaffId = model.StaffId.HasValue ? model.StaffId.Value : 0,
                Type = model.Type.HasValue ? (EquipemtType)model.Type.Value : 0,
                MainParameter = model.MainParameter,
                NewModel = model.NewModel,
                NewName = model.NewName,
                NewNo = model.NewNo,
                NewObjId = model.NewDeviceId.HasValue ? model.NewDeviceId.Value : 0,
                OldBrand = model.OldBran,
                OldeName = model.OldName,
                OldeNo = model.OldNo,
                OldModel = model.OldModel,
                PlanTaskId = model.planTaskId.HasValue ? model.planTaskId.Value : 0,
                NewBrand = model.NewBran

            };
        }

        /// <summary>
        /// Reads a history inspection item back into the shared view model. HistoryId takes the
        /// history row's own Id, while Id takes the live item id it was copied from (0 if missing).
        /// This lets callers tell snapshot rows apart from live rows.
        /// </summary>
        private YearlySpectionItemInfo ConverToYearlySpectionItemInfo( HistoryPlanYearlyInspectionItem model)
        {
            return new YearlySpectionItemInfo
            {
                Content = model.Content,
                GroupId = model.GroupId.HasValue ? model.GroupId.Value : 0,
                ItemName = model.Name,
                Remark = model.Remark,
                HistoryId = model.Id,
                Id = model.PlanYearlyInspectionItemId.HasValue ? model.PlanYearlyInspectionItemId.Value : 0
            };
        }
        /// <summary>
        /// Turns a history task row into a task view and resolves two display names from the lists
        /// the caller passes in. Neither list may be null, because FirstOrDefault on a null list
        /// throws ArgumentNullException.
        /// </summary>
        private PlanTaskInfo ConverToPlanTaskInfo(HistoryPlanTask model,List<SYLERO.CarManager.ServiceHost.Entity.StaffInfo> staffInfos, List<SYLERO.CarManager.ServiceHost.Entity.PlanInfo> planinfos)
        {
            // When AssignPersonId is null, the lifted comparison is false for every staff entry.
            // staffInfo is then null and AssignPersonName below falls back to "".
            ServiceHost.Entity.StaffInfo staffInfo = staffInfos.FirstOrDefault(s => s.Id == model.AssignPersonId);

            SYLERO.CarManager.ServiceHost.Entity.PlanInfo planInfo = planinfos.FirstOrDefault(p => p.Id == model.PlanId);
            return new PlanTaskInfo
            {
                AssignDate = (model.AssignDate == null || model.AssignDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.AssignDate.Value,
                AssignPersonId = model.AssignPersonId == null ? 0 : model.AssignPersonId.Value,
                ChargerId = model.ChargerId == null ? 0 : model.ChargerId.Value,
                ChargerName = model.ChargerName,
                Describe = model.Describe,
                EndDate = (model.EndDate == null || model.EndDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.EndDate.Value,
                Extend = model.Extend == null ? 0 : model.Extend.Value,
                ExtendEx = model.ExtendEx,
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize == null ? 0 : model.FileSize.Value,
                IsChangeTask = model.IsChangeTask == 1 ? true : false,
                IsDelete = model.IsDelete == 1 ? true : false,
                Name = model.Name,
                PlanEndDate = (model.PlanEndDate == null || model.PlanEndDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.PlanEndDate.Value,
                PlanStartDate = (model.PlanStartDate == null || model.PlanStartDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.PlanStartDate.Value,
                PlanId = model.PlanId == null ? 0 : model.PlanId.Value,
                RejectReason = model.RejectReason,
                Status = (ProductStatusEnum)model.Status.Value,
                StartData = (model.StartData == null || model.StartData == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.StartData.Value,
                Id = model.PlanTaskId == null ? 0 : model.PlanTaskId.Value,
                AssignPersonName = staffInfo == null ? "" : staffInfo.Name,
                PlanName = planInfo == null ? "" : planInfo.Name,
                HistoryId = model.Id
            };
        }
        /// <summary>
        /// Overload for a live inspection item. It sets Id from the item itself and leaves
        /// HistoryId at its default, which distinguishes it from the history overload above.
        /// </summary>
        private YearlySpectionItemInfo ConverToYearlySpectionItemInfo(PlanYearlyInspectionItem model)
        {
            return new YearlySpectionItemInfo
            {
                Content = model.Content,
                GroupId = model.GroupId.HasValue ? model.GroupId.Value : 0,
                ItemName = model.Name,
                Remark=model.Remark,
                Id = model.Id
            };
        }

        /// <summary>
        /// Builds a group view from a live plan group. IsHistory is false and
        /// HistoryPlatformConfigGroupInfoId is 0 because no snapshot row is involved. The Name
        /// comes from TypeName and PlatformCarConfigId comes from PlatformGroupId. Type is read
        /// with .Value, so a group without a type throws.
        /// </summary>
        private PlanGroupInfo ConverToPlatformConfigGroupInfo(PlanGroup model)
        {
            return new PlanGroupInfo
            {
                Extend = (model.Extend.HasValue ? model.Extend.Value : 0),
                ExtendEx = (model.ExtendEx),
                Id = model.Id,
                PlanId = model.PlanId.HasValue ? model.PlanId.Value : 0,
                Type = ((PlatGroupType)(model.Type.Value)),
                Name = (model.TypeName),
                HistoryPlatformConfigGroupInfoId = 0,
                IsHistory = false,
                PlatformCarConfigId = (model.PlatformGroupId.HasValue ? model.PlatformGroupId.Value : 0)

            };
        }

        /// <summary>
        /// Snapshots a plan into a history row. Every scalar is wrapped as a nullable and the
        /// source Id becomes PlanId, which links the snapshot back to its live plan. The history
        /// row's own Id is left unset. Unset dates, meaning DateTime.MinValue, are stored as
        /// 1900-01-01; for example, an empty ApproveDate is saved as 1 January 1900.
        /// </summary>
        private HistoryPlanInfo ConverToHistoryPlanInfo(ResPlanInfo model)
        {
            return new HistoryPlanInfo
            {
                AplicationId = new int?(model.AplicationId),
                ApplicationDate = new DateTime?((model.ApplicationDate == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.ApplicationDate),
                ApproveDate = new DateTime?((model.ApproveDate == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.ApproveDate),
                ApproveId = new int?(model.ApproveId),
                EstimateWorkload = new int?(model.EstimateWorkload),
                Name = model.Name,
                No = model.No,
                PlanId = new int?(model.Id),
                PlatformCarConfigId = new int?(model.PlatformCarConfigId),
                ProjectId = new int?(model.ProjectId),
                Status = new int?((int)model.Status),
                Type = new int?((int)model.Type),
                Extend = new int?(model.Extend),
                ExtendEx = model.ExtendEx,
                ApplyKnotRemark = model.ApplyKnotRemark,
                KnotRebackReason = model.KnotRebackReason,
                RebackReason = model.RebackReason,
                EndTime = new DateTime?((model.EndTime == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.EndTime),
                PlanEndTime = new DateTime?((model.PlanEndTime == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.PlanEndTime),
                PlanStartTime = new DateTime?((model.PlanStartTime == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.PlanStartTime)
            };
        }
        /// <summary>
        /// Snapshots a production system link. HistoryPlanId is filled from the source's
        /// PlatformCarConfigId, and the source Id is kept as PlanProductionSystemId.
        /// </summary>
        private HistoryPlanProductionSystem ConverToHistoryPlanProductionSystem(PlatformSystemInfo model)
        {
            return new HistoryPlanProductionSystem
            {
                HistoryPlanId = new int?(model.PlatformCarConfigId),
                PlatformSystemId = new int?(model.ProductionSystemId),
                Extend = new int?(model.Extend),
                No = model.No,
                PlanProductionSystemId = new int?(model.Id)
            };
        }

        /// <summary>
        /// Unlike most writers here, this one sets the history row's own Id as well as
        /// PlanSystemInerTypeId, and both receive model.Id.
        /// </summary>
        private HistoryPlanSystemInerType CoverToHistoryPlanSystemInerType(PlatformSystemInerTypeInfo model)
        {
            return new HistoryPlanSystemInerType
            {
                Id = model.Id,
                Type = new int?((int)model.Type),
                TypeName = model.TypeName,
                Extend = new int?(model.Extend),
                ExtendEx = model.ExtendEx,
                PlanSystemInerTypeId = new int?(model.Id)
            };
        }

        /// <summary>
        /// Extend and ExtendEx are copied as they stand, without nullable wrapping.
        /// PlatSystemDocmentId comes from ProductionDocmentId, and the source Id is kept as
        /// PlanSystemDocmentId.
        /// </summary>
        private HistoryPlanSystemDocment ConverToHistoryPlanSystemDocment(PlatformSystemDocmentInfo model)
        {
            return new HistoryPlanSystemDocment
            {
                DocmentId = new int?(model.DocmmentId),
                InerTypeId = new int?(model.InerTypeId),
                PlatSystemDocmentId = new int?(model.ProductionDocmentId),
                PlanSystemDocmentId = new int?(model.Id),
                Extend = model.Extend,
                ExtendEx = model.ExtendEx
            };
        }

        /// <summary>
        /// The history row's Id is taken from HistoryPlatformSystemDeviceInfoId, so a device that
        /// already carries a history id keeps it in the snapshot. The source Id goes to
        /// PlanSystemDeviceId.
        /// </summary>
        private HistoryPlanSystemDevice CoverToHistoryPlanSystemDevice(PlatformSystemDeviceInfo model)
        {
            return new HistoryPlanSystemDevice
            {
                DeviceId = new int?(model.DeviceId),
                PlanSystemDeviceId = new int?(model.Id),
                No = model.No,
                Num = new int?(model.Num),
                PlanSystemId = new int?(model.PlatformSystemId),
                InnerTypeId = new int?(model.InnerTypeId),
                Id = model.HistoryPlatformSystemDeviceInfoId
            };
        }

        /// <summary>
        /// Only the ids are snapshotted here; no name, number or extend fields are copied.
        /// </summary>
        private HistoryPlanSystemSoftWare CoverToHistoryPlanSystemSoftWare(PlatformSystemSoftWareInfo model)
        {
            return new HistoryPlanSystemSoftWare
            {
                PlatSystemSoftWareId = new int?(model.ProductionSoftWareId),
                InerTypeId = new int?(model.InerTypeId),
                SoftWareId = new int?(model.SoftWareId),
                PlanSystemSoftWareId = new int?(model.Id)
            };
        }

        /// <summary>
        /// The view's Name is stored as TypeName and its Id as PlanGroupId.
        /// ConverToPlatformConfigGroupInfo reads these two fields the same way, but from a live
        /// PlanGroup, not from this history type.
        /// </summary>
        private HistoryPlanGroup ConverToHistoryPlanGroup(PlatformConfigGroupInfo model)
        {
            return new HistoryPlanGroup
            {
                Extend = new int?(model.Extend),
                ExtendEx = model.ExtendEx,
                Type = new int?((int)model.Type),
                TypeName = model.Name,
                PlanGroupId = new int?(model.Id)
            };
        }

        /// <summary>
        /// SetDate follows the same rule as the other dates: DateTime.MinValue is stored as
        /// 1900-01-01.
        /// </summary>
        private HistoryPlanParameter ConverToHistoryPlanParameter(PlatformParameterInfo model)
        {
            return new HistoryPlanParameter
            {
                DefineStaffId = new int?(model.DefineStaffId),
                EquipmentName = model.EquipmentName,
                EquipmentNo = model.EquipmentNo,
                ItemName = model.ItemName,
                ItemValue = model.ItemValue,
                ProductionSystemName = model.ProductionSystemName,
                ProductionSystemNo = model.ProductionSystemNo,
                Remark = model.Remark,
                SetDate = new DateTime?((model.SetDate == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.SetDate),
                PlanParameterId = new int?(model.Id)
            };
        }

        private HistoryPlanSoftWare ConverToHistoryPlanSoftWare(PlatformSoftWareInfo model)
        {
            return new HistoryPlanSoftWare
            {
                SoftWareId = new int?(model.SoftWareId),
                PlanSoftWareId = new int?(model.Id)
            };
        }

        /// <summary>
        /// IsDelete and FileSize are copied as they stand. The source Id is kept as PlanDocmentId.
        /// </summary>
        private HistoryPlanDocment ConverToHistoryPlanDocment(PlatformDocmentInfo model)
        {
            return new HistoryPlanDocment
            {
                DocmentId = new int?(model.DocmentId),
                PlanDocmentId = new int?(model.Id),
                FileIcon = model.FileIcon,
                FileSize = model.FileSize,
                FTPPath = model.FTPPath,
                Name = model.Name,
                Remark = model.Remark,
                IsDelete = model.IsDelete
            };
        }

        /// <summary>
        /// Position takes the source's Postion field. An unset ServiceTime is stored as 1900-01-01.
        /// </summary>
        private HistoryPlanEquipMent ConverToHistoryPlanEquipMent(PlatformEquipmentInfo model)
        {
            return new HistoryPlanEquipMent
            {
                DeviceId = new int?(model.DeviceId),
                MainParameter = model.MainParameter,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                SerialNumber = model.SerialNumber,
                Extend = new int?(model.Extend),
                ExtendEx = model.ExtendEx,
                PlanEquipMentId = new int?(model.Id),
                Position = model.Postion,
                ServiceTime = new DateTime?((model.ServiceTime == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.ServiceTime)
            };
        }

        /// <summary>
        /// Reverse of the history overload of ConverToYearlySpectionItemInfo: the view's Id becomes
        /// PlanYearlyInspectionItemId. The view's HistoryId is not written, so the history row's
        /// own key is left unset.
        /// </summary>
        private HistoryPlanYearlyInspectionItem ConverToHistoryPlanYearlyInspectionItem( YearlySpectionItemInfo model)
        {
            return new HistoryPlanYearlyInspectionItem
            {
                Content = model.Content,
                GroupId = new int?(model.GroupId),
                Name = model.ItemName,
                PlanYearlyInspectionItemId = new int?(model.Id),
                Remark = model.Remark
            };
        }

        /// <summary>
        /// Snapshots a task for history. ConverToPlanTaskInfo reverses it, turning the 1900-01-01
        /// dates back into DateTime.MinValue and 1 back into true. The display names
        /// AssignPersonName and PlanName are not stored; they are looked up again from the staff
        /// and plan lists when the task is read back.
        /// </summary>
        private HistoryPlanTask ConverToHistoryPlanTask(PlanTaskInfo model)
        {
            return new HistoryPlanTask
            {
                AssignDate = new DateTime?((model.AssignDate == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.AssignDate),
                AssignPersonId = new int?(model.AssignPersonId),
                ChargerId = new int?(model.ChargerId),
                ChargerName = (model.ChargerName == null) ? "" : model.ChargerName,
                Describe = model.Describe,
                EndDate = new DateTime?((model.EndDate == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.EndDate),
                Extend = new int?(model.Extend),
                ExtendEx = model.ExtendEx,
                FileIcon = (model.FileIcon == null) ? new byte[0] : model.FileIcon,
                FileName = (model.FileName == null) ? "" : model.FileName,
                FilePath = (model.FilePath == null) ? "" : model.FilePath,
                FileSize = new double?(model.FileSize),
                IsChangeTask = new int?(model.IsChangeTask ? 1 : 0),
                Name = model.Name,
                PlanEndDate = new DateTime?((model.PlanEndDate == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.PlanEndDate),
                PlanStartDate = new DateTime?((model.PlanStartDate == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.PlanStartDate),
                PlanId = new int?(model.PlanId),
                PlanTaskId = new int?(model.Id),
                RejectReason = (model.RejectReason == null) ? "" : model.RejectReason,
                StartData = new DateTime?((model.StartData == DateTime.MinValue) ? new DateTime(0x76c, 1, 1) : model.StartData),
                Status = new int?((int)model.Status),
                IsDelete = new int?(0),
                Address=model.Address
            };
        }
    }
}
