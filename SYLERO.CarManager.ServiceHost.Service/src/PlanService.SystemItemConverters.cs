/*
 * Converts plan records, both current rows and history rows for devices, documents, software,
 * groups and parameters, into platform-side info objects, and converts a few platform objects back
 * into plan records. Each converter is a pure mapping: it reads only its arguments, builds one new
 * object and shares no state, so call order does not matter. For devices, documents and software,
 * a catalog entry is passed beside the plan row and supplies the descriptive fields. When that
 * entry is null, those fields fall back to 0, empty strings, empty byte arrays or
 * DateTime.MinValue. Null plan fields mostly become 0, and a 1900-01-01 date on the plan side is
 * read as DateTime.MinValue.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Service;
using System;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService : IService.IPlanService
    {
    #region 私有方法
        /// <summary>
        /// 转换方法：计划生产信息实体转换成生产平台装备
        /// </summary>
        /// <param name="model">计划生产信息</param>
        /// <param name="dev">当前装备信息</param>
        private PlatformSystemDeviceInfo CoverToPlatformSystemDeviceInfo(PlanSystemDevice model, DeviceInfo dev)
        {
            // Builds the current-row view. Id is the plan row's own key, IsHistory is false and
            // HistoryPlatformSystemDeviceInfoId stays 0, which sets it apart from a history row.
            // Device fields come only from dev, so with dev null the result keeps the plan link
            // ids but has DeviceId 0 and empty texts. PlatSystemDeviceId maps to
            // ProductionDeviceId and PlanSystemId maps to PlatformSystemId.
            PlatformSystemDeviceInfo pm = new PlatformSystemDeviceInfo()
            {
                Id = model.Id,

                DeviceId = dev == null ? 0 : dev.Id,
                DeviceModel = dev == null ? "" : dev.Model,
                DeviceName = dev == null ? "" : dev.Name,
                DeviceNo = dev == null ? "" : dev.No,
                Unit = dev == null ? "" : dev.Unit,
                Brand = dev == null ? "" : dev.Brand,

                ExtendEx = model.ExtendEx,
                Extend = model.Extend ?? 0,

                InnerTypeId = model.InnerTypeId ?? 0,
                Num = model.Num ?? 0,

                PlatformSystemId = model.PlanSystemId ?? 0,
                ProductionDeviceId = model.PlatSystemDeviceId ?? 0,
                EndTime = DateTime.MinValue,


                HistoryPlatformSystemDeviceInfoId = 0,
                IsHistory = false,

                ProductSystemId = 0,
                StaffId = 0
            };
            // ProductSystemId and StaffId are fixed at 0 and EndTime at DateTime.MinValue, so none
            // of them comes from the plan row; set them after the call if they are needed.
            return pm;
        }
        /// <summary>
        /// 转换方法：历史计划生产信息实体转换成生产平台装备
        /// </summary>
        private PlatformSystemDeviceInfo CoverToPlatformSystemDeviceInfo(HistoryPlanSystemDevice model, DeviceInfo dev)
        {
            // History rows swap the keys. Id takes PlanSystemDeviceId (0 when null), and the
            // history row's own key goes into HistoryPlatformSystemDeviceInfoId with IsHistory
            // true. Example: history row 15 with PlanSystemDeviceId 7 gives Id 7 and
            // HistoryPlatformSystemDeviceInfoId 15. Unlike the current-row overload, this one sets
            // StartTime to DateTime.MinValue and copies no ExtendEx.
            PlatformSystemDeviceInfo pm = new PlatformSystemDeviceInfo()
            {
                Id = model.PlanSystemDeviceId ?? 0,

                DeviceId = dev == null ? 0 : dev.Id,
                DeviceModel = dev == null ? "" : dev.Model,
                DeviceName = dev == null ? "" : dev.Name,
                Brand = dev == null ? "" : dev.Brand,
                DeviceNo = dev == null ? "" : dev.No,
                Unit = dev == null ? "" : dev.Unit,

                InnerTypeId = model.InnerTypeId ?? 0,
                Num = model.Num ?? 0,

                PlatformSystemId = model.PlanSystemId ?? 0,
                ProductionDeviceId = model.PlatSystemDEviceId ?? 0,
                HistoryPlatformSystemDeviceInfoId = model.Id,
                IsHistory = true,

                EndTime = DateTime.MinValue,
                Extend = model.Extend ?? 0,

                ProductSystemId = 0,
                StaffId = 0,
                StartTime = DateTime.MinValue,
            };
            // Device name, model, number, unit and brand are read from dev, not from the history
            // row, so the result shows whatever dev holds at the time of the call.
            return pm;
        }
        /// <summary>
        /// 转换方法：计划文档信息实体转换成生产平台媒体档案
        /// </summary>
        private PlatformSystemDocmentInfo CoverToPlatformSystemDocmentInfo(PlanSystemDocment model, DocmentInfo doc)
        {
            // Document view of a current plan row. InerTypeId is read through .Value, with no
            // fallback to 0 as the other ids have. Document fields come from doc; with doc null,
            // FileIcon becomes an empty byte array and FileSize, TypeId and DocmmentId become 0.
            PlatformSystemDocmentInfo pm = new PlatformSystemDocmentInfo()
            {
                DocmmentId = doc == null ? 0 : doc.Id,
                Id = model.Id,

                FileIcon = doc == null ? new byte[0] : doc.FileIcon,
                FileSize = doc == null ? 0 : doc.FileSize,
                FTPPath = doc == null ? "" : doc.FTPPath,

                InerTypeId = model.InerTypeId.Value,
                Name = doc == null ? "" : doc.Name,
                Remark = doc == null ? "" : doc.Remark,
                TypeId = doc == null ? 0 : doc.TypeId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,

                HistoryPlatformSystemDocmentInfoId = 0,
                IsHistory = false,

                IsDelete = model.IsDelete ?? 0,
                ProductionDocmentId = 0,
                StaffId = 0,
                UpTime = doc == null ? (DateTime?)DateTime.MinValue : (doc.UpTime == null || doc.UpTime == new DateTime(1900, 1, 1) ? DateTime.MinValue : doc.UpTime.Value)
            };
            // UpTime is never null in the result. No doc, a null UpTime or the 1900-01-01
            // placeholder each give DateTime.MinValue, and any other date passes through
            // unchanged.
            return pm;
        }
        /// <summary>
        /// 转换方法：历史计划文档信息实体转换成生产平台媒体档案
        /// </summary>
        private PlatformSystemDocmentInfo CoverToPlatformSystemDocmentInfo(HistoryPlanSystemDocment model, DocmentInfo doc)
        {
            // History document rows take Id from PlanSystemDocmentId (0 when null), put the
            // history row's own key in HistoryPlatformSystemDocmentInfoId and set IsHistory to
            // true. Extend falls back to 0 here, while the current-row overload copies
            // model.Extend as it is. ProductionDocmentId and StaffId stay 0 in both overloads.
            PlatformSystemDocmentInfo pm = new PlatformSystemDocmentInfo()
            {
                DocmmentId = doc == null ? 0 : doc.Id,
                Id = model.PlanSystemDocmentId ?? 0,
                FileIcon = doc == null ? new byte[0] : doc.FileIcon,
                FileSize = doc == null ? 0 : doc.FileSize,
                FTPPath = doc == null ? "" : doc.FTPPath,
                InerTypeId = model.InerTypeId.Value,
                Name = doc == null ? "" : doc.Name,
                Remark = doc == null ? "" : doc.Remark,
                TypeId = doc == null ? 0 : doc.TypeId,

                IsHistory = true,
                HistoryPlatformSystemDocmentInfoId = model.Id,
                Extend = model.Extend ?? 0,
                ExtendEx = model.ExtendEx,
                IsDelete = model.IsDelete ?? 0,
                ProductionDocmentId = 0,
                StaffId = 0,
                UpTime = doc == null ? (DateTime?)DateTime.MinValue : (doc.UpTime == null || doc.UpTime == new DateTime(1900, 1, 1) ? DateTime.MinValue : doc.UpTime.Value)
            };
            // The UpTime rule matches the current-row overload, so the same doc yields the same
            // UpTime whichever kind of row it is reached through.
            return pm;
        }
        /// <summary>
        /// 转换方法：生产平台软件转换成计划软件信息
        /// </summary>
        private PlanSystemSoftWare CoverToPlanSystemSoftWare(PlatformSystemSoftWareInfo model)
        {
            // Runs the other way, from a platform software view back to a plan row:
            // ProductionSoftWareId becomes PlatSystemSoftWareId. Only the ids, InerTypeId and the
            // extend fields are kept. Name, version, file data, contact details and IsDelete are
            // not written to the plan row; only SoftWareId is carried.
            return new PlanSystemSoftWare
            {
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                PlatSystemSoftWareId = model.ProductionSoftWareId,
                SoftWareId = model.SoftWareId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
            };
        }
        /// <summary>
        /// 转换方法：计划生产软件转换生产平台软件
        /// </summary>
        private PlatformSystemSoftWareInfo CoverToPlatformSystemSoftWareInfo(PlanSystemSoftWare model, SoftWareInfo soft)
        {
            // For current software rows, a null soft leaves every software field blank (0, empty
            // string, empty byte array or DateTime.MinValue). Id, InerTypeId, Extend, ExtendEx and
            // IsDelete still come from the plan row, and the nullable ones among them fall back to
            // 0.
            PlatformSystemSoftWareInfo m = new PlatformSystemSoftWareInfo()
            {
                Describe = soft == null ? "" : soft.Describe,
                FileIcon = soft == null ? new byte[0] : soft.FileIcon,
                FileSize = soft == null ? 0 : (soft.FileSize == null ? 0 : soft.FileSize),
                FTPPath = soft == null ? "" : soft.FTPPath,
                Id = model.Id,
                InerTypeId = model.InerTypeId == null ? 0 : model.InerTypeId.Value,
                Name = soft == null ? "" : soft.Name,
                SoftWareId = soft == null ? 0 : soft.Id,
                Version = soft == null ? "" : soft.Version,
                TypeId = soft == null ? 0 : (soft.TypeId == null ? 0 : soft.TypeId),
                Extend = model.Extend ?? 0,
                ExtendEx = model.ExtendEx,
                HistoryPlatformSystemSoftWareInfoId = 0,
                IsDelete = model.IsDelete ?? 0,
                IsHistory = false,
                Maintenancer = soft == null ? "" : soft.Maintenancer,
                MobilePhone = soft == null ? "" : soft.MobilePhone,
                OperaTime = soft == null ? DateTime.MinValue : (soft.OperaTime == null || soft.OperaTime == new DateTime(1900, 1, 1)? DateTime.MinValue : soft.OperaTime.Value),
                Phone = soft == null ? "" : soft.Phone,
                ProductionSoftWareId = 0,
                StaffId = 0,
            };
            // OperaTime follows the same placeholder rule as document UpTime: null or 1900-01-01
            // gives DateTime.MinValue. ProductionSoftWareId is 0, so passing this result to
            // CoverToPlanSystemSoftWare writes 0 into PlatSystemSoftWareId.
            return m;
        }
        /// <summary>
        /// 转换方法：计划生产历史软件转换生产平台软件
        /// </summary>
        private PlatformSystemSoftWareInfo CoverToPlatformSystemSoftWareInfo(HistoryPlanSystemSoftWare model, SoftWareInfo soft)
        {
            // History software rows take Id from PlanSystemSoftWareId (0 when null), send the
            // history row's key to HistoryPlatformSystemSoftWareInfoId and set IsHistory to true.
            // A soft with a null FileIcon gives an empty byte array, just as a missing soft does,
            // so FileIcon is never null in this result.
            PlatformSystemSoftWareInfo m = new PlatformSystemSoftWareInfo()
            {
                Describe = soft == null ? "" : soft.Describe,
                FileIcon = soft == null || soft.FileIcon == null ? new byte[0] : soft.FileIcon,
                FileSize = (soft == null ? 0 : (soft.FileSize == null ? 0 : soft.FileSize)),
                FTPPath = soft == null ? "" : soft.FTPPath,
                Id = model.PlanSystemSoftWareId != null ? model.PlanSystemSoftWareId.Value : 0,
                InerTypeId = model.InerTypeId != null ? model.InerTypeId.Value : 0,
                Name = soft == null ? "" : soft.Name,
                SoftWareId = soft == null ? 0 : soft.Id,
                Version = soft == null ? "" : soft.Version,
                TypeId = soft == null ? 0 : soft.TypeId,
                IsHistory = true,
                HistoryPlatformSystemSoftWareInfoId = model.Id,
                Extend = model.Extend ?? 0,
                ExtendEx = model.ExtendEx,
                IsDelete = model.IsDelete ?? 0,
                Maintenancer = soft == null ? "" : soft.Maintenancer,
                MobilePhone = soft == null ? "" : soft.MobilePhone,
                OperaTime = soft == null ? DateTime.MinValue : (soft.OperaTime == null || soft.OperaTime == new DateTime(1900, 1, 1) ? DateTime.MinValue : soft.OperaTime.Value),
                Phone = soft == null ? "" : soft.Phone,
                ProductionSoftWareId = 0,
                StaffId = 0,
            };
            // Example: history row 40 with PlanSystemSoftWareId 12 and soft null gives Id 12,
            // HistoryPlatformSystemSoftWareInfoId 40, SoftWareId 0, an empty Name and OperaTime
            // DateTime.MinValue.
            return m;
        }
        /// <summary>
        /// 转换方法：生产平台组转换成计划组
        /// </summary>
        private PlanGroup ConverToPlanGroup(PlanGroupInfo model)
        {
            // Maps a platform group to a plan group. The PlatGroupType enum is stored as its int
            // value in Type, Name goes into TypeName and PlatformCarConfigId becomes
            // PlatformGroupId. The history overload below casts Type back, so the enum's numeric
            // values must stay stable for stored groups to read back correctly.
            return new PlanGroup()
            {
                Id = model.Id,
                PlanId = model.PlanId,
                Type = (int)model.Type,
                TypeName = model.Name,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                PlatformGroupId = model.PlatformCarConfigId
            };
        }
        /// <summary>
        /// 转换方法：计划生产历史组转换成计划组
        /// </summary>
        private PlanGroupInfo ConverToPlanGroup(HistoryPlanGroup model)
        {
            // Rebuilds a group view from a history row, with Name taken from TypeName. Type is
            // cast back from the stored int through .Value, so the row's Type must be set. An int
            // with no matching PlatGroupType member still casts without error.
            PlanGroupInfo pm = new PlanGroupInfo
            {
                Extend = model.Extend ?? 0,
                ExtendEx = model.ExtendEx,
                Id = model.PlanGroupId ?? 0,
                Type = (Model.Enum.PlatGroupType)model.Type.Value,
                Name = model.TypeName,
                IsHistory = true,
                HistoryPlatformConfigGroupInfoId = model.Id,
            };
            // Id is the current group's id, with 0 when PlanGroupId is null. The history row's key
            // goes to HistoryPlatformConfigGroupInfoId. PlanId, the plan's own id, is set by the
            // caller, which reads it from the history plan.
            return pm;
        }
        /// <summary>
        /// 转换生产平台软件配置参数转换成计划生产软件配置参数
        /// </summary>
        /// <param name="model">生产平台软件配置参数</param>
        private PlanParameter ConverToPlanParameter(PlatformParameterInfo model)
        {
            // Plan parameters hold 1900-01-01 where the platform view uses DateTime.MinValue, so
            // SetDate is translated on the way in, and PlatformConfigGroupId becomes PlanGorupId.
            // Round trip: a PlanParameter with a null SetDate goes through
            // ConverToPlatformParameterInfo to MinValue and comes back here as 1900-01-01, not
            // null.
            return new PlanParameter
            {
                DefineStaffId = model.DefineStaffId,
                EquipmentName = model.EquipmentName,
                EquipmentNo = model.EquipmentNo,
                Id = model.Id,
                ItemName = model.ItemName,
                ItemValue = model.ItemValue,
                PlanGorupId = model.PlatformConfigGroupId,
                ProductionSystemName = model.ProductionSystemName,
                ProductionSystemNo = model.ProductionSystemNo,
                Remark = model.Remark,
                SetDate = model.SetDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SetDate
            };

        }

        /// <summary>
        /// 转换计划软件配置参数为软件配置参数
        /// </summary>
        /// <param name="model">计划软件配置参数</param>
        private PlatformParameterInfo ConverToPlatformParameterInfo(PlanParameter model)
        {
            //这里先处理了可空类型的空问题，不让程序出现错误闪退，并把所有为空的值都加上默认值
            PlatformParameterInfo pm = new PlatformParameterInfo
            {
                DefineStaffId = model.DefineStaffId ?? 0,
                EquipmentName = model.EquipmentName,
                EquipmentNo = model.EquipmentNo,
                Id = model.Id,
                ItemName = model.ItemName,
                ItemValue = model.ItemValue,
                ProductionSystemName = model.ProductionSystemName,
                ProductionSystemNo = model.ProductionSystemNo,
                PlatformConfigGroupId = model.PlanGorupId ?? 0,
                Remark = model.Remark,
                SetDate = model.SetDate == null || (model.SetDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.SetDate.Value,

                HistoryPlatformParameterInfoId = 0,
                IsHistory = false,
            };
            // Current parameters keep HistoryPlatformParameterInfoId at 0 with IsHistory false. A
            // null DefineStaffId or PlanGorupId becomes 0, so this object cannot show whether a
            // link was missing or really 0. Passing it back through ConverToPlanParameter stores 0
            // rather than null.
            return pm;
        }
        /// <summary>
        /// 转换计划历史软件配置参数为软件配置参数
        /// </summary>
        /// <param name="model">计划软件配置参数</param>
        private PlatformParameterInfo ConverToPlatformParameterInfo(HistoryPlanParameter model)
        {
            //这里先处理了可空类型的空问题，不让程序出现错误闪退，并把所有为空的值都加上默认值
            PlatformParameterInfo pm = new PlatformParameterInfo
            {
                DefineStaffId = model.DefineStaffId ?? 0,
                EquipmentName = model.EquipmentName,
                EquipmentNo = model.EquipmentNo,
                Id = model.PlanParameterId ?? 0,
                ItemName = model.ItemName,
                ItemValue = model.ItemValue,
                ProductionSystemName = model.ProductionSystemName,
                ProductionSystemNo = model.ProductionSystemNo,
                PlatformConfigGroupId = model.HistoryPlanGorupId ?? 0,
                Remark = model.Remark,
                SetDate = model.SetDate == null || (model.SetDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.SetDate.Value,

                IsHistory = true,
                HistoryPlatformParameterInfoId = model.Id,
            };
            // History parameters take Id from PlanParameterId (0 when null) and the history row's
            // own key into HistoryPlatformParameterInfoId. PlatformConfigGroupId is taken from
            // HistoryPlanGorupId rather than from a PlanGorupId field.
            return pm;
        }
    #endregion
    }
}
