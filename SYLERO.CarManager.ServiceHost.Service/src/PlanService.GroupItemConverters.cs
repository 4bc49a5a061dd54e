/*
 * Converts plan group items between the client-facing Model classes and the stored Entity rows, in
 * four pairs: software, documents, equipment and replacement equipment records. Each
 * Entity-to-Model converter has a live overload, and software, documents and equipment also have a
 * history overload. The history overload sets IsHistory, puts the live row id into Id and puts the
 * history row's own key into the matching History...Id field. Reading software and documents also
 * merges in a catalog row (SoftWareInfo, DocmentInfo), and reading software also uses a type list;
 * missing values become empty strings or zeros. On the way out, nullable entity fields become 0,
 * empty strings or DateTime.MinValue, and the methods share no state, so they can be called in any
 * order.
 */
namespace SYLERO.CarManager.ServiceHost.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SYLERO.CarManager.ServiceHost.IService;

    public partial class PlanService : IPlanService
    {
        #region PlanSoftWareInfo

        /// <summary>
        /// Builds a new entity from a client software model for writing, and the model's
        /// PlatformConfigGorupId becomes PlanGorupId. IsDelete is not set in this initializer, so
        /// it keeps whatever value the entity's constructor gives it.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Entity.PlanSoftWare ConverToPlanSoftWare(SYLERO.CarManager.ServiceHost.Model.PlatformSoftWareInfo model)
        {
            // Id is copied as given, so a model built by the history overload below carries the
            // live row's id here, not the history row's own key.
            return new SYLERO.CarManager.ServiceHost.Entity.PlanSoftWare()
            {
                Describe = model.Describe,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize,
                FTPPath = model.FTPPath,
                Id = model.Id,
                Name = model.Name,
                PlanGorupId = model.PlatformConfigGorupId,
                SoftWareId = model.SoftWareId,
                Version = model.Version,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
            };
        }

        /// <summary>
        /// Builds the live software view from a plan row, its catalog entry soft (which may be
        /// null) and softWareTypes, which must not be null because FirstOrDefault is called on it.
        /// Describe, phone fields, StaffId, TypeId, Maintenancer and OperaTime come from soft, not
        /// from the plan row. When soft is null they become "", 0 or DateTime.MinValue.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Model.PlatformSoftWareInfo ConverToPlatformSoftWareInfo(SYLERO.CarManager.ServiceHost.Entity.PlanSoftWare model, SYLERO.CarManager.ServiceHost.Entity.SoftWareInfo soft, List<SYLERO.CarManager.ServiceHost.Entity.SoftWareType> softWareTypes)
        {
            // A missing catalog entry and a null TypeId both fall back to 0, so the lookup below
            // then matches only a type whose Id is 0, if the list holds one.
            var typeId = soft != null && soft.TypeId.HasValue ? soft.TypeId.Value : 0;
            // FirstOrDefault yields null when no type matches, and TypeName then becomes an empty
            // string. For example, soft.TypeId = 5 with types 1 to 4 in the list gives TypeName
            // "".
            var type = softWareTypes.FirstOrDefault(s => s.Id == typeId);
            // IsHistory false and HistoryPlatformSoftWareInfoId 0 mark a live row, and the history
            // overload sets the opposite values.
            return new SYLERO.CarManager.ServiceHost.Model.PlatformSoftWareInfo()
            {
                Id = model.Id,
                PlatformConfigGorupId = model.PlanGorupId == null ? 0 : model.PlanGorupId.Value,
                SoftWareId = model.SoftWareId == null ? 0 : model.SoftWareId.Value,
                IsHistory = false,
                HistoryPlatformSoftWareInfoId = 0,
                Describe = soft == null ? "" : soft.Describe,
                Extend = model.Extend == null ? 0 : model.Extend,
                ExtendEx = model.ExtendEx,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize == null ? 0 : model.FileSize,
                FTPPath = model.FTPPath,
                IsDelete = model.IsDelete == null ? 0 : model.IsDelete,
                MobilePhone = soft == null ? "" : soft.MobilePhone,
                Name = model.Name,
                Phone = soft == null ? "" : soft.Phone,
                StaffId = soft == null ? 0 : soft.StaffId,
                TypeId = soft == null ? 0 : soft.TypeId,
                Version = model.Version,
                TypeName = type == null ? "" : type.TypeName,

                Maintenancer = soft == null ? "" : soft.Maintenancer,
                OperaTime = soft == null ? DateTime.MinValue : ((soft.OperaTime == null) ? DateTime.MinValue : soft.OperaTime.Value),
            };
        }

        /// <summary>
        /// History counterpart of the overload above, with the same merge of soft and
        /// softWareTypes, but the group comes from HistoryPlanGorupId and the two ids swap roles.
        /// Id gets the PlanSoftWareId recorded on the history row (0 if null), and
        /// HistoryPlatformSoftWareInfoId gets the history row's own Id. A caller therefore tells a
        /// history view from a live one by IsHistory, not by Id.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Model.PlatformSoftWareInfo ConverToPlatformSoftWareInfo(SYLERO.CarManager.ServiceHost.Entity.HistoryPlanSoftWare model, SYLERO.CarManager.ServiceHost.Entity.SoftWareInfo soft, List<SYLERO.CarManager.ServiceHost.Entity.SoftWareType> softWareTypes)
        {
            var typeId = soft != null && soft.TypeId.HasValue ? soft.TypeId.Value : 0;
            var type = softWareTypes.FirstOrDefault(s => s.Id == typeId);
            return new SYLERO.CarManager.ServiceHost.Model.PlatformSoftWareInfo()
            {
                Id = model.PlanSoftWareId == null ? 0 : model.PlanSoftWareId.Value,
                PlatformConfigGorupId = model.HistoryPlanGorupId == null ? 0 : model.HistoryPlanGorupId.Value,
                SoftWareId = model.SoftWareId == null ? 0 : model.SoftWareId.Value,
                IsHistory = true,
                HistoryPlatformSoftWareInfoId = model.Id,
                Describe = soft == null ? "" : soft.Describe,
                Extend = model.Extend == null ? 0 : model.Extend,
                ExtendEx = model.ExtendEx,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize == null ? 0 : model.FileSize,
                FTPPath = model.FTPPath,
                IsDelete = model.IsDelete == null ? 0 : model.IsDelete,
                MobilePhone = soft == null ? "" : soft.MobilePhone,
                Name = model.Name,
                Phone = soft == null ? "" : soft.Phone,
                StaffId = soft == null ? 0 : soft.StaffId,
                TypeId = soft == null ? 0 : soft.TypeId,
                Version = model.Version,
                Maintenancer = soft == null ? "" : soft.Maintenancer,
                OperaTime = soft == null ? DateTime.MinValue : ((soft.OperaTime == null) ? DateTime.MinValue : soft.OperaTime.Value),
                TypeName = type == null ? "" : type.TypeName,
            };
        }


        #endregion

        #region PlanDocment

        /// <summary>
        /// Builds a document entity for writing, and PlatformConfigGorupId becomes PlanGroupId,
        /// spelled with "Group" here unlike the software entity's PlanGorupId. Remark is taken from
        /// the model, while both readers below take Remark from the DocmentInfo catalog row
        /// instead.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Entity.PlanDocment ConverToPlanDocment(SYLERO.CarManager.ServiceHost.Model.PlatformDocmentInfo model)
        {
            return new SYLERO.CarManager.ServiceHost.Entity.PlanDocment()
            {
                DocmentId = model.DocmentId,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize,
                FTPPath = model.FTPPath,
                Id = model.Id,
                Name = model.Name,
                PlanGroupId = model.PlatformConfigGorupId,
                Remark = model.Remark,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
            };
        }

        /// <summary>
        /// Builds the live document view from a plan row and its catalog row doc, which may be
        /// null. Remark, staff and type fields and UpTime come from doc, and without it they become
        /// "", 0 or DateTime.MinValue. Unlike software, TypeName is read directly from doc, so no
        /// type list is needed.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Model.PlatformDocmentInfo ConverToPlatformDocmentInfo(SYLERO.CarManager.ServiceHost.Entity.PlanDocment model, SYLERO.CarManager.ServiceHost.Entity.DocmentInfo doc)
        {
            return new SYLERO.CarManager.ServiceHost.Model.PlatformDocmentInfo()
            {
                Id = model.Id,
                PlatformConfigGorupId = model.PlanGroupId == null ? 0 : model.PlanGroupId.Value,
                DocmentId = model.DocmentId == null ? 0 : model.DocmentId.Value,
                IsHistory = false,
                HistoryPlatformDocmentInfoId = 0,
                Extend = model.Extend == null ? 0 : model.Extend,
                ExtendEx = model.ExtendEx,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize == null ? 0 : model.FileSize,
                FTPPath = model.FTPPath,
                IsDelete = model.IsDelete == null ? 0 : model.IsDelete,
                Name = model.Name,
                Remark = doc == null ? "" : doc.Remark,
                StaffId = doc == null ? 0 : doc.StaffId,
                StaffName = doc == null ? "" : doc.StaffName,
                TypeId = doc == null ? 0 : doc.TypeId,
                TypeName = doc == null ? "" : doc.TypeName,
                UpTime = doc == null ? DateTime.MinValue : doc.UpTime,
            };
        }
        /// <summary>
        /// History counterpart: Id gets PlanDocmentId (0 if null), HistoryPlatformDocmentInfoId
        /// gets the history row's own Id, IsHistory is true and the group comes from
        /// HistoryPlanGroupId. Catalog fields are merged from doc exactly as in the live overload.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Model.PlatformDocmentInfo ConverToPlatformDocmentInfo(SYLERO.CarManager.ServiceHost.Entity.HistoryPlanDocment model, SYLERO.CarManager.ServiceHost.Entity.DocmentInfo doc)
        {
            return new SYLERO.CarManager.ServiceHost.Model.PlatformDocmentInfo()
            {
                Id = model.PlanDocmentId == null ? 0 : model.PlanDocmentId.Value,
                PlatformConfigGorupId = model.HistoryPlanGroupId == null ? 0 : model.HistoryPlanGroupId.Value,
                DocmentId = model.DocmentId == null ? 0 : model.DocmentId.Value,
                IsHistory = true,
                HistoryPlatformDocmentInfoId = model.Id,
                Extend = model.Extend == null ? 0 : model.Extend,
                ExtendEx = model.ExtendEx,
                FileIcon = model.FileIcon,
                FileSize = model.FileSize == null ? 0 : model.FileSize,
                FTPPath = model.FTPPath,
                IsDelete = model.IsDelete == null ? 0 : model.IsDelete,
                Name = model.Name,
                Remark = doc == null ? "" : doc.Remark,
                StaffId = doc == null ? 0 : doc.StaffId,
                StaffName = doc == null ? "" : doc.StaffName,
                TypeId = doc == null ? 0 : doc.TypeId,
                TypeName = doc == null ? "" : doc.TypeName,
                UpTime = doc == null ? DateTime.MinValue : doc.UpTime,
            };
        }

        #endregion

        #region PlanEquipMent

        /// <summary>
        /// Builds an equipment entity for writing. The model's Postion maps to the entity's
        /// Position, and PlatformConfigGorupId maps to PlanGroupId.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Entity.PlanEquipMent ConverToPlanEquipMent(SYLERO.CarManager.ServiceHost.Model.PlatformEquipmentInfo model)
        {
            // A ServiceTime equal to DateTime.MinValue, which the model uses for no date, is
            // stored as 1 January 1900 instead, so the entity never holds MinValue. Any other date
            // passes through unchanged. For example, an unset ServiceTime is stored as 1900-01-01,
            // and both readers below turn it back into MinValue.
            return new SYLERO.CarManager.ServiceHost.Entity.PlanEquipMent()
            {
                DeviceId = model.DeviceId,
                Id = model.Id,
                MainParameter = model.MainParameter,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                PlanGroupId = model.PlatformConfigGorupId,
                Position = model.Postion,
                SerialNumber = model.SerialNumber,
                ServiceTime = model.ServiceTime == DateTime.MinValue ? new DateTime(1900,1,1) : model.ServiceTime,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
            };
        }

        /// <summary>
        /// Builds the live equipment view, and no catalog row is involved, so every field comes
        /// from the plan row. Nullable DeviceId, PlanGroupId and Extend become 0, and IsHistory
        /// false with HistoryPlatformEquipmentInfoId 0 marks a live row.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Model.PlatformEquipmentInfo ConverToPlatformEquipmentInfo(SYLERO.CarManager.ServiceHost.Entity.PlanEquipMent model)
        {
            // ServiceTime reverses the write mapping: null and 1900-01-01 both read back as
            // DateTime.MinValue, and any other stored date is used as is. A real service date of 1
            // January 1900 therefore reads back the same as no date.
            return new SYLERO.CarManager.ServiceHost.Model.PlatformEquipmentInfo()
            {
                DeviceId = model.DeviceId == null ? 0 : model.DeviceId.Value,
                Id = model.Id,
                MainParameter = model.MainParameter,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                PlatformConfigGorupId = model.PlanGroupId == null ? 0 : model.PlanGroupId.Value,
                SerialNumber = model.SerialNumber,
                Extend = model.Extend == null ? 0 : model.Extend.Value,
                ExtendEx = model.ExtendEx,
                HistoryPlatformEquipmentInfoId = 0,
                IsHistory = false,
                Postion = model.Position,
                ServiceTime = model.ServiceTime == null ? DateTime.MinValue : model.ServiceTime.Value == new DateTime(1900,1,1) ? DateTime.MinValue: model.ServiceTime.Value,
            };
        }

        /// <summary>
        /// History counterpart: Id gets PlanEquipMentId (0 if null), HistoryPlatformEquipmentInfoId
        /// gets the history row's own Id, and the group comes from HistoryPlanGroupId. ServiceTime
        /// uses the same mapping of null and 1900-01-01 to MinValue.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Model.PlatformEquipmentInfo ConverToPlatformEquipmentInfo(SYLERO.CarManager.ServiceHost.Entity.HistoryPlanEquipMent model)
        {
            return new SYLERO.CarManager.ServiceHost.Model.PlatformEquipmentInfo()
            {
                DeviceId = model.DeviceId == null ? 0 : model.DeviceId.Value,
                Id = model.PlanEquipMentId == null ? 0 : model.PlanEquipMentId.Value,
                MainParameter = model.MainParameter,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                PlatformConfigGorupId = model.HistoryPlanGroupId == null ? 0 : model.HistoryPlanGroupId.Value,
                SerialNumber = model.SerialNumber,
                Extend = model.Extend == null ? 0 : model.Extend.Value,
                ExtendEx = model.ExtendEx,
                IsHistory = true,
                HistoryPlatformEquipmentInfoId = model.Id,
                Postion = model.Position,
                ServiceTime = model.ServiceTime == null ? DateTime.MinValue : model.ServiceTime.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.ServiceTime.Value,
            };
        }

        #endregion

        #region 计划外


        /// <summary>
        /// Builds a replacement record entity from a repair model, casting the Operation and Type
        /// enums to their int values. Several fields change names: RepairOrderId becomes PlanId,
        /// FK_Id becomes PlatDeviceId, NewObjId becomes NewDeviceId, OldeName and OldeNo become
        /// OldName and OldNo, and OldBrand and NewBrand become OldBran and NewBran.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Entity.PlanChangeEquipment ConverToPlanChangeEquipment(SYLERO.CarManager.ServiceHost.Model.RepairEquipmentInfo model)
        {
            // ObjId is written to both DeviceId and PlatformSystemId, and the model's PlatSystemId
            // is not read. After a round trip through ConverToRepairEquipmentInfo, PlatSystemId
            // therefore comes back equal to ObjId. For example, ObjId 12 with PlatSystemId 30 is
            // stored as DeviceId 12 and PlatformSystemId 12, and reads back as ObjId 12 and
            // PlatSystemId 12.
            return new SYLERO.CarManager.ServiceHost.Entity.PlanChangeEquipment()
            {
                DeviceId = model.ObjId,
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                NewSerialNumber = model.NewSerialNumber,  
                OldSerialNumber = model.OldSerialNumber,
                Operation =(int) model.Operation,
                PlatformSystemId = model.ObjId,
                PlanId = model.RepairOrderId,
                GroupId = model.GroupId,
                MainParameter = model.MainParameter,
                NewModel = model.NewModel,
                NewName = model.NewName,
                NewNo = model.NewNo,
                OldModel = model.OldModel,
                OldName = model.OldeName,
                OldNo = model.OldeNo,
                PlatDeviceId =  model.FK_Id ,
                StaffId = model.StaffId,
                Type =  (int)model.Type,
                planTaskId = model.PlanTaskId,
                OldBran = model.OldBrand,
                NewBran = model.NewBrand,
                NewDeviceId = model.NewObjId 
            };
        }

        /// <summary>
        /// Turns a stored replacement row back into the client model. Nullable ids and Type default
        /// to 0. PlatDeviceId fills FK_Id, PlatformSystemId fills PlatSystemId, and DeviceId fills ObjId.
        /// Operation is unwrapped with .Value and no null default, so a row with a null Operation
        /// throws InvalidOperationException here.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Model.RepairEquipmentInfo ConverToRepairEquipmentInfo(SYLERO.CarManager.ServiceHost.Entity.PlanChangeEquipment model)
        {
            // The renames of the write converter are undone field by field: PlanId returns as
            // RepairOrderId, NewDeviceId as NewObjId, OldName and OldNo as OldeName and OldeNo,
            // the Bran fields as Brand, and planTaskId as PlanTaskId. For example, a row with
            // planTaskId null and NewDeviceId 7 yields PlanTaskId 0 and NewObjId 7.
            return new SYLERO.CarManager.ServiceHost.Model.RepairEquipmentInfo()
            {
                ObjId = model.DeviceId == null ? 0 : model.DeviceId.Value,
                Id = model.Id,
                InerTypeId = model.InerTypeId == null ? 0 : model.InerTypeId.Value,
                NewSerialNumber = model.NewSerialNumber,
                OldSerialNumber = model.OldSerialNumber,
                Operation = (Model.Enum.OperationType)(model.Operation.Value),
                FK_Id = model.PlatDeviceId == null ? 0 : model.PlatDeviceId.Value,
                RepairOrderId = model.PlanId == null ? 0 : model.PlanId.Value,
                GroupId = model.GroupId == null ? 0 : model.GroupId.Value,
                PlatSystemId = model.PlatformSystemId == null ? 0 : model.PlatformSystemId.Value,
                StaffId = model.StaffId == null ? 0 : model.StaffId.Value,
                Type = (Model.Enum.EquipemtType)(model.Type == null ? 0 : model.Type.Value),
                NewBrand = model.NewBran,
                MainParameter = model.MainParameter,
                NewModel = model.NewModel,
                NewName = model.NewName,
                NewNo = model.NewNo,
                NewObjId = model.NewDeviceId == null ? 0 : model.NewDeviceId.Value,
                OldBrand = model.OldBran,
                OldeName = model.OldName,
                OldeNo = model.OldNo,
                OldModel = model.OldModel,
                PlanTaskId =model.planTaskId==null?0:model.planTaskId.Value,
            };
        }

        #endregion
    }
}
