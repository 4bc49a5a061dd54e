/*
 * Maps platform configuration data both ways between the record classes (PlatformConfigGroup,
 * PlatformParameter, PlatformSoftWare, PlatformDocment, PlatformSystemInerType and their History
 * counterparts) and the Info classes that the rest of PlatformConfigService works with. Each
 * method builds one new object from its argument and keeps no state, so the order of calls does
 * not matter. A few rules are shared across the mappings. Null numeric columns read back as 0.
 * DateTime.MinValue in an Info is written as 1900-01-01, and that value reads back as MinValue.
 * Info built from a history row carries IsHistory = true, the live row's id as Id, and the history
 * row's own Id in a History…InfoId field.
 */
using System;
using System.Data.Entity;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 平台分组信息服务
    /// </summary>
    public partial class PlatformConfigService : IPlatformConfigService
    {
        /// <summary>
        /// 生成制定的平台检测系统历史记录
        /// </summary>
        /// <param name="model">平台检测系统</param>
        private HistoryPlatformProductionSystemInfo ConverToHistoryPlatformProductionSystemInfo(PlatformSystemInfo model)
        {
            // Copies a production system into its history row. An install date of
            // DateTime.MinValue is stored as 1900-01-01. model.SystemInfo must be non-null because
            // Name is read from it. The same model.Id fills Id, ProductionSystemId and
            // PlatformProductionSystemInfoId; HistoryPlatformCarInfoId links it to its header.
            return new HistoryPlatformProductionSystemInfo
            {
                ProductionSystemId = model.Id,
                Id = model.Id,
                InStallDate = model.InstallDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.InstallDate,
                InStallPersonId = model.InstallPersonId,
                InstallPersonName = model.InstallPersonName,
                Name = model.SystemInfo.Name,
                No = model.No,
                PlatformProductionSystemInfoId = model.Id,
                SystemId = model.SystemId,
                HistoryPlatformConfigInfoId = model.HistoryPlatformCarInfoId
            };
        }

        /// <summary>
        /// 转换平台组信息
        /// </summary>
        /// <param name="model">系统组信息</param>
        /// <returns>model</returns>
        private PlatformConfigGroup ConverToPlatformConfigGroupInfo(PlatformConfigGroupInfo model)
        {
            // Overload chosen by argument type: here an Info becomes a group record. Type goes
            // through PlatGroupType and then int, so the enum member's numeric value is stored.
            // Name goes into TypeName. IsHistory and any history id on the Info are not written,
            // so this mapping only fits the live table.
            return new PlatformConfigGroup
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                PlatformCarConfigId = model.PlatformCarConfigId,
                Type = (int)(PlatGroupType)model.Type,
                TypeName = model.Name
            };
        }

        /// <summary>
        /// 转换平台组信息
        /// </summary>
        /// <param name="model">系统组信息</param>
        /// <returns>model</returns>
        private HistoryPlatformConfigGroup ConverToHistoryPlatformConfigGroup(PlatformConfigGroupInfo model)
        {
            // The history row gets its link from PlatformConfigGroupId and its header from
            // HistoryPlatformCarInfoConfigId; its own Id is left for the store to assign.
            return new HistoryPlatformConfigGroup
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                PlatformConfigGroupId = model.Id,
                Type = (int)(PlatGroupType)model.Type,
                TypeName = model.Name,
                HistoryPlatformCarConfigId = model.HistoryPlatformCarInfoConfigId
            };
        }

        /// <summary>
        /// 转换平台组信息
        /// </summary>
        /// <param name="model">系统组信息</param>
        /// <returns>model</returns>
        private PlatformConfigGroupInfo ConverToPlatformConfigGroupInfo(PlatformConfigGroup model)
        {
            // Reverse of the overload above. A null Extend or PlatformCarConfigId becomes 0, so
            // the Info cannot tell "unset" from 0. For example, Extend null and
            // PlatformCarConfigId 12 give Extend 0 and PlatformCarConfigId 12. Type must be
            // non-null, because Nullable.Value throws InvalidOperationException when it has no
            // value. An integer outside PlatGroupType's members is cast without any check.
            return new PlatformConfigGroupInfo
            {
                Extend = model.Extend == null ? 0 : model.Extend.Value,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                PlatformCarConfigId = model.PlatformCarConfigId == null ? 0 : model.PlatformCarConfigId.Value,
                Type = (PlatGroupType)model.Type.Value,
                Name = model.TypeName
            };
        }

        /// <summary>
        /// 转换平台组信息
        /// </summary>
        /// <param name="model">系统组信息</param>
        /// <returns>model</returns>
        private PlatformConfigGroupInfo ConverToPlatformConfigGroupInfo(HistoryPlatformConfigGroup model)
        {
            // Reads a history group back. Id comes from PlatformConfigGroupId, which is 0 when
            // null. The history row's own Id goes to HistoryPlatformConfigGroupInfoId. For
            // example, history row 40 pointing at live group 7 gives Id 7,
            // HistoryPlatformConfigGroupInfoId 40 and IsHistory true. PlatformCarConfigId is not
            // set here and stays at its default. As in the live overload, Type must be non-null.
            return new PlatformConfigGroupInfo
            {
                Extend = model.Extend == null ? 0 : model.Extend.Value,
                ExtendEx = model.ExtendEx,
                Id = model.PlatformConfigGroupId == null ? 0 : model.PlatformConfigGroupId.Value,
                Type = (PlatGroupType)model.Type.Value,
                Name = model.TypeName,
                IsHistory = true,
                HistoryPlatformConfigGroupInfoId = model.Id
            };
        }

        #region 平台配置参数

        /// <summary>
        /// 转换平台配置参数信息
        /// </summary>
        /// <param name="QueryResult">平台配置参数</param>
        /// <returns>平台配置参数信息</returns>
        private PlatformParameterInfo ConverToPlatformParameterInfo(PlatformParameter QueryResult)
        {
            // Builds a live parameter Info. SetDate that is null, or exactly 1900-01-01, becomes
            // DateTime.MinValue, which undoes what ConverToPlatformParameter writes. A null
            // FileIcon becomes an empty array, so callers can read its Length without a null
            // check. FileSize is narrowed to int by an explicit cast, and null gives 0.
            // PlatformConfigGorupId fills PlatformConfigGroupId.
            return new PlatformParameterInfo
            {
                DefineStaffId = QueryResult.DefineStaffId == null ? 0 : QueryResult.DefineStaffId.Value,
                EquipmentName = QueryResult.EquipmentName,
                EquipmentNo = QueryResult.EquipmentNo,

                Id = QueryResult.Id,
                ItemName = QueryResult.ItemName,
                ItemValue = QueryResult.ItemValue,
                PlatformConfigGroupId = QueryResult.PlatformConfigGorupId == null ? 0 : QueryResult.PlatformConfigGorupId.Value,
                ProductionSystemName = QueryResult.ProductionSystemName,
                ProductionSystemNo = QueryResult.ProductionSystemNo,
                Remark = QueryResult.Remark,
                SetDate = QueryResult.SetDate == null || QueryResult.SetDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : QueryResult.SetDate.Value,
                FileIcon = QueryResult.FileIcon == null ? new byte[0] : QueryResult.FileIcon,
                FileName = QueryResult.FileName,
                FilePath = QueryResult.FilePath,
                FileSize = QueryResult.FileSize == null ? 0 : (int)QueryResult.FileSize.Value,
                IsHistory = false
            };
        }

        /// <summary>
        /// 转换平台配置参数历史信息
        /// </summary>
        /// <param name="QueryResult">平台配置参数历史记录</param>
        /// <returns>平台配置参数信息</returns>
        private PlatformParameterInfo ConverToPlatformParameterInfo(HistoryPlatformParameter QueryResult)
        {
            // Same field rules as the live overload: the date sentinel, the empty-icon default and
            // the int FileSize. The ids differ. Id takes PlatformParameterId, which is 0 when
            // null, and HistoryPlatformParameterInfoId takes the history row's own Id.
            // PlatformConfigGroupId is not assigned, so a history parameter Info does not carry
            // its group link back out.
            return new PlatformParameterInfo
            {
                DefineStaffId = QueryResult.DefineStaffId == null ? 0 : QueryResult.DefineStaffId.Value,
                EquipmentName = QueryResult.EquipmentName,
                EquipmentNo = QueryResult.EquipmentNo,
                Id = QueryResult.PlatformParameterId == null ? 0 : QueryResult.PlatformParameterId.Value,
                ItemName = QueryResult.ItemName,
                ItemValue = QueryResult.ItemValue,
                ProductionSystemName = QueryResult.ProductionSystemName,
                ProductionSystemNo = QueryResult.ProductionSystemNo,
                Remark = QueryResult.Remark,
                SetDate = QueryResult.SetDate == null || QueryResult.SetDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : QueryResult.SetDate.Value,
                IsHistory = true,
                HistoryPlatformParameterInfoId = QueryResult.Id,
                FileIcon = QueryResult.FileIcon == null ? new byte[0] : QueryResult.FileIcon,
                FileName = QueryResult.FileName,
                FilePath = QueryResult.FilePath,
                FileSize = QueryResult.FileSize == null ? 0 : (int)QueryResult.FileSize.Value,
            };
        }

        /// <summary>
        /// 转换 平台配置参数
        /// </summary>
        /// <param name="model">配置参数</param>
        /// <returns>配置参数</returns>
        private PlatformParameter ConverToPlatformParameter(PlatformParameterInfo model)
        {
            // Writes an Info back to the live record. A SetDate of DateTime.MinValue is stored as
            // 1900-01-01. Traced through: MinValue is stored as 1900-01-01 and then read back as
            // MinValue. A real date of 1900-01-01 therefore also reads back as MinValue. FileIcon
            // is copied as is, so an empty array produced on read is written back as an empty
            // array, not null.
            return new PlatformParameter
            {
                DefineStaffId = model.DefineStaffId,
                EquipmentName = model.EquipmentName,
                EquipmentNo = model.EquipmentNo,
                Id = model.Id,
                ItemName = model.ItemName,
                ItemValue = model.ItemValue,
                PlatformConfigGorupId = model.PlatformConfigGroupId,
                ProductionSystemName = model.ProductionSystemName,
                ProductionSystemNo = model.ProductionSystemNo,
                Remark = model.Remark,
                SetDate = model.SetDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SetDate,
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize,
            };
        }

        /// <summary>
        /// 转换 平台配置参数历史记录
        /// </summary>
        /// <param name="model">配置参数</param>
        /// <returns>配置参数历史记录</returns>
        private HistoryPlatformParameter ConverToHistoryPlatformParameter(PlatformParameterInfo model)
        {
            // Builds a history row from exchange form. PlatformParameterId holds the live Id, and
            // the history row's own Id is left unset. The date rule matches
            // ConverToPlatformParameter.
            return new HistoryPlatformParameter
            {
                HistoryPlatformConfigGorupId = model.HistoryPlatformConfigGroupId,
                DefineStaffId = model.DefineStaffId,
                EquipmentName = model.EquipmentName,
                EquipmentNo = model.EquipmentNo,
                PlatformParameterId = model.Id,
                ItemName = model.ItemName,
                ItemValue = model.ItemValue,
                ProductionSystemName = model.ProductionSystemName,
                ProductionSystemNo = model.ProductionSystemNo,
                Remark = model.Remark,
                SetDate = model.SetDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SetDate,
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize,
            };
        }
        #endregion

        #region 平台软件
        /// <summary>
        /// 转换 平台软件
        /// </summary>
        /// <param name="model">平台软件</param>
        /// <returns>平台软件</returns>
        private PlatformSoftWare ConverToPlatformSoftWare(PlatformSoftWareInfo model)
        {
            // Only the link (SoftWareId) and the file fields are written. Name becomes FileName
            // and FTPPath becomes FilePath. The contact, staff, type and time fields that
            // ConverToPlatformSoftWareInfo fills from SoftWareInfo are not part of this record and
            // are dropped. IsDelete is not set here.
            return new PlatformSoftWare
            {
                Id = model.Id,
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
            };
        }

        /// <summary>
        /// 转换 平台软件历史记录
        /// </summary>
        /// <param name="model">平台软件</param>
        /// <returns>平台软件历史记录</returns>
        private HistoryPlatformSoftWare ConverToHistoryPlatformSoftWare(PlatformSoftWareInfo model)
        {
            // PlatformSoftWareId holds the live Id, and the history row's own key is left unset.
            return new HistoryPlatformSoftWare
            {
                HistoryPlatformConfigGorupId = model.HistroyPlatformConfigGroupId,
                PlatformSoftWareId = model.Id,
                SoftWareId = model.SoftWareId,
                Describe = model.Describe,
                FileIcon = model.FileIcon,
                FileName = model.Name,
                FilePath = model.FTPPath,
                FileSize = model.FileSize,
                Version = model.Version,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
            };
        }

        /// <summary>
        /// 转换 平台软件
        /// </summary>
        /// <param name="list">平台软件</param>
        /// <param name="soft">软件信息</param>
        /// <returns>平台软件</returns>
        private PlatformSoftWareInfo ConverToPlatformSoftWareInfo(PlatformSoftWare list, SoftWareInfo soft)
        {
            // Merges a live software row with its optional catalogue entry. File, version and
            // extend fields always come from the row. soft supplies only the contact, staff, type
            // and time fields. When soft is null those become "", 0 or DateTime.MinValue, so a
            // missing catalogue entry still yields a usable Info. Null ids, Extend, FileSize and
            // IsDelete become 0. HistoryPlatformSoftWareInfoId is set to 0 because this is a live
            // row.
            return new PlatformSoftWareInfo
            {
                Id = list.Id,
                PlatformConfigGorupId = list.PlatformConfigGorupId == null ? 0 : list.PlatformConfigGorupId.Value,
                SoftWareId = list.SoftWareId == null ? 0 : list.SoftWareId.Value,
                Describe = list.Describe,
                Extend = list.Extend == null ? 0 : list.Extend.Value,
                ExtendEx = list.ExtendEx,
                FileIcon = list.FileIcon,
                FileSize = list.FileSize == null ? 0 : list.FileSize,
                FTPPath = list.FilePath,
                HistoryPlatformSoftWareInfoId = 0,
                IsDelete = list.IsDelete == null ? 0 : list.IsDelete,
                IsHistory = false,
                MobilePhone = soft == null ? "" : soft.MobilePhone,
                Name = list.FileName,
                Phone = soft == null ? "" : soft.Phone,
                StaffId = soft == null ? 0 : soft.StaffId,
                TypeId = soft == null ? 0 : soft.TypeId,
                Version = list.Version,
                OperaTime = soft == null ? DateTime.MinValue : soft.OperaTime,
                Maintenancer = soft == null ? "" : soft.Maintenancer,
            };
        }


        /// <summary>
        /// 转换 平台软件历史记录
        /// </summary>
        /// <param name="list">平台软件历史记录</param>
        /// <param name="soft">软件信息</param>
        /// <returns>平台软件</returns>
        private PlatformSoftWareInfo ConverToPlatformSoftWareInfo(HistoryPlatformSoftWare list, SoftWareInfo soft)
        {
            // History version of the overload above, with the same handling of a null soft. Id
            // takes PlatformSoftWareId, which is 0 when null, and HistoryPlatformSoftWareInfoId
            // takes the history row's Id, with IsHistory true. PlatformConfigGorupId is not
            // assigned. The HistoryPlatformConfigGorupId link stored by
            // ConverToHistoryPlatformSoftWare is not read back.
            return new PlatformSoftWareInfo
            {
                Id = list.PlatformSoftWareId == null ? 0 : list.PlatformSoftWareId.Value,
                SoftWareId = list.SoftWareId == null ? 0 : list.SoftWareId.Value,
                IsHistory = true,
                HistoryPlatformSoftWareInfoId = list.Id,
                FileIcon = list.FileIcon,
                FileSize = list.FileSize == null ? 0 : list.FileSize,
                FTPPath = list.FilePath,
                IsDelete = list.IsDelete == null ? 0 : list.IsDelete,
                MobilePhone = soft == null ? "" : soft.MobilePhone,
                Name = list.FileName,
                Phone = soft == null ? "" : soft.Phone,
                StaffId = soft == null ? 0 : soft.StaffId,
                TypeId = soft == null ? 0 : soft.TypeId,
                Version = list.Version,
                OperaTime = soft == null ? DateTime.MinValue : soft.OperaTime,
                Maintenancer = soft == null ? "" : soft.Maintenancer,
                Describe = list.Describe,
                Extend = list.Extend == null ? 0 : list.Extend.Value,
                ExtendEx = list.ExtendEx,
            };
        }
        #endregion

        #region 平台文件
        /// <summary>
        /// 转换 平台文件
        /// </summary>
        /// <param name="list">平台文件</param>
        /// <returns>平台文件</returns>
        private PlatformDocment ConverToPlatformDocment(PlatformDocmentInfo list)
        {
            // Writes the row that links a document to a group. Name becomes FileName and FTPPath
            // becomes FilePath. The catalogue fields of the Info (Remark, StaffName, TypeName,
            // UpTime and so on) are not columns of this record and are dropped. IsDelete is not
            // set.
            return new PlatformDocment
            {
                Id = list.Id,
                DocmentId = list.DocmentId,
                PlatformConfigGorupId = list.PlatformConfigGorupId,
                FileIcon = list.FileIcon,
                FilePath = list.FTPPath,
                FileName = list.Name,
                FileSize = list.FileSize,
                Extend = list.Extend,
                ExtendEx = list.ExtendEx
            };
        }

        /// <summary>
        /// 转换 平台文件历史记录
        /// </summary>
        /// <param name="list">平台文件</param>
        /// <returns>平台文件历史记录</returns>
        private HistoryPlatformDocment ConverToHistoryPlatformDocment(PlatformDocmentInfo list)
        {
            // PlatformDocmentId holds the live Id, and the history row's own key is left unset.
            return new HistoryPlatformDocment
            {
                HistoryPlatformConfigGorupId = list.HistroyPlatformConfigGroupId,
                PlatformDocmentId = list.Id,
                DocmentId = list.DocmentId,
                Extend = list.Extend,
                ExtendEx = list.ExtendEx,
                FileIcon = list.FileIcon,
                FileName = list.Name,
                FilePath = list.FTPPath,
                FileSize = list.FileSize,
            };
        }

        /// <summary>
        /// 转换 平台文件
        /// </summary>
        /// <param name="list">平台文件</param>
        /// <param name="doc">文件信息</param>
        /// <returns>平台文件</returns>
        private PlatformDocmentInfo ConverToPlatformDocmentInfo(PlatformDocment list, DocmentInfo doc)
        {
            // Here doc, when present, wins for FileIcon, FileSize, FTPPath and Name. The row's own
            // copies are used only when doc is null. The software overload does the opposite and
            // always keeps the row's file fields. With doc null, the catalogue fields fall back to
            // "", 0 or DateTime.MinValue, and a null row FileSize becomes 0.
            // HistoryPlatformDocmentInfoId is 0 and IsHistory false.
            return new PlatformDocmentInfo
            {
                Id = list.Id,
                PlatformConfigGorupId = list.PlatformConfigGorupId == null ? 0 : list.PlatformConfigGorupId.Value,
                DocmentId = list.DocmentId == null ? 0 : list.DocmentId.Value,
                FileIcon = doc == null ? list.FileIcon : doc.FileIcon,
                FileSize = doc == null ? list.FileSize == null ? 0 : list.FileSize : doc.FileSize,
                FTPPath = doc == null ? list.FilePath : doc.FTPPath,
                IsDelete = list.IsDelete == null ? 0 : list.IsDelete,
                HistoryPlatformDocmentInfoId = 0,
                IsHistory = false,
                Name = doc == null ? list.FileName : doc.Name,
                Remark = doc == null ? "" : doc.Remark,
                StaffId = doc == null ? 0 : doc.StaffId,
                StaffName = doc == null ? "" : doc.StaffName,
                TypeId = doc == null ? 0 : doc.TypeId,
                TypeName = doc == null ? "" : doc.TypeName,
                UpTime = doc == null ? DateTime.MinValue : doc.UpTime,
            };
        }

        /// <summary>
        /// 转换 平台文件历史记录
        /// </summary>
        /// <param name="list">平台文件历史记录</param>
        /// <param name="doc">文件信息</param>
        /// <returns>平台文件</returns>
        private PlatformDocmentInfo ConverToPlatformDocmentInfo(HistoryPlatformDocment list, DocmentInfo doc)
        {
            // For history rows the file fields always come from the history record, even when doc
            // is given. doc only adds Remark, staff, type and UpTime, which default to "", 0 or
            // MinValue when doc is null. Id takes PlatformDocmentId, which is 0 when null, and
            // HistoryPlatformDocmentInfoId takes the row's own Id. FileSize is copied without a
            // null default, and PlatformConfigGorupId is not assigned.
            return new PlatformDocmentInfo
            {
                Id = list.PlatformDocmentId == null ? 0 : list.PlatformDocmentId.Value,
                DocmentId = list.DocmentId == null ? 0 : list.DocmentId.Value,
                IsHistory = true,
                HistoryPlatformDocmentInfoId = list.Id,
                FileIcon = list.FileIcon,
                FileSize = list.FileSize,
                FTPPath = list.FilePath,
                Name = list.FileName,
                Remark = doc == null ? "" : doc.Remark,
                StaffId = doc == null ? 0 : doc.StaffId,
                StaffName = doc == null ? "" : doc.StaffName,
                TypeId = doc == null ? 0 : doc.TypeId,
                TypeName = doc == null ? "" : doc.TypeName,
                UpTime = doc == null ? DateTime.MinValue : doc.UpTime,
                Extend = list.Extend == null ? 0 : list.Extend.Value,
                ExtendEx = list.ExtendEx,
            };
        }
        #endregion

        #region 平台系统内部集合

        /// <summary>
        /// 转换平台系统类型的内部参数
        /// </summary>
        /// <param name="model">系统类型内部参数</param>
        /// <returns>model</returns>
        private PlatformSystemInerTypeInfo CoverToPlatformSystemInerTypeInfo(PlatformSystemInerType model)
        {
            // PlatformProductSystemId fills both PlatformSystemInfoId and platSystemId, so the two
            // start out equal. That field and Type must both be non-null, because Nullable.Value
            // throws InvalidOperationException otherwise. Type is cast to InrgroupType without
            // checking that the value is a defined member.
            return new PlatformSystemInerTypeInfo
            {
                Id = model.Id,
                PlatformSystemInfoId = model.PlatformProductSystemId.Value,
                platSystemId = model.PlatformProductSystemId.Value,
                Type = (InrgroupType)model.Type.Value,
                TypeName = model.TypeName,
                Name = model.Name

            };
        }

        /// <summary>
        /// 转换平台系统类型的内部参数
        /// </summary>
        /// <param name="model">系统类型内部参数</param>
        /// <returns>model</returns>
        private PlatformSystemInerType CoverToPlatformSystemInerType(PlatformSystemInerTypeInfo model)
        {
            // Only platSystemId is written to PlatformProductSystemId, and PlatformSystemInfoId is
            // ignored. For example, an Info with platSystemId 5 and PlatformSystemInfoId 9 is
            // stored with 5. After a round trip through CoverToPlatformSystemInerTypeInfo, both
            // fields read 5. Type is stored as the enum's integer value.
            return new PlatformSystemInerType
            {
                Id = model.Id,
                PlatformProductSystemId = model.platSystemId,
                Type = (int)model.Type,
                TypeName = model.TypeName,
                Name = model.Name
            };
        }
        #endregion
    }
}
