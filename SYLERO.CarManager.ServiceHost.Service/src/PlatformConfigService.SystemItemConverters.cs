/*
 * Converts between a platform system's topology rows and the Info models the service returns. The
 * rows cover inner types, devices, documents, software and equipment, each as a live row or a
 * history copy. Info builders take a link row plus an optional detail record (DeviceInfo,
 * DocmentInfo, SoftWareInfo) and fill empty strings, zeros, empty byte arrays or DateTime.MinValue
 * when that record is null. When built from a history row, the Info gets IsHistory true, keeps the
 * history row's key in its History...Id field, and takes Id from the live-row id stored on the
 * history row. Reverse builders copy only id and link columns, and the equipment pair swaps an
 * unset ServiceTime for a 1900-01-01 sentinel. The helpers hold no state.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Mapping;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlatformConfigService : IPlatformConfigService
    {
        #region 拷贝拓扑图属性

        /// <summary>
        ///  拷贝类型
        /// </summary>
        private HistoryPlatformSystemInerType CoverToHistoryPlatformSystemInerType(PlatformSystemInerTypeInfo model)
        {
            // Builds a history row for an inner type from its live Info.
            HistoryPlatformSystemInerType httype = new HistoryPlatformSystemInerType();
            // Both Id and PlatformSystemInerTypeId receive the live Id, so the returned history
            // row carries the live key as its own Id.
            httype.Id = model.Id;
            // The enum is stored as its int value; CoverToPlatformSystemInerTypeInfo casts it back
            // to InrgroupType.
            httype.Type = (int)model.Type;
            httype.TypeName = model.TypeName;
            httype.PlatformSystemInerTypeId = model.Id;
            return httype;
        }

        /// <summary>
        ///  拷贝类型
        /// </summary>
        private PlatformSystemInerTypeInfo CoverToPlatformSystemInerTypeInfo(HistoryPlatformSystemInerType model)
        {
            // Rebuilds an inner-type Info from a history row and marks it as history.
            PlatformSystemInerTypeInfo info = new PlatformSystemInerTypeInfo();
            info.HistoryPlatformSystemInerTypeInfoId = model.Id;
            // HistoryPlatformProductSystemId must have a value here, because reading Value on an
            // empty nullable throws InvalidOperationException. The same applies to Type on the
            // next line.
            info.platSystemId = model.HistoryPlatformProductSystemId.Value;
            info.Type = (InrgroupType)model.Type.Value;
            info.TypeName = model.TypeName;
            // A history row with no recorded live inner type yields Id 0, so callers can tell it
            // from a real live key.
            info.Id = model.PlatformSystemInerTypeId.HasValue ? model.PlatformSystemInerTypeId.Value : 0;
            info.IsHistory = true;
            return info;
        }
        /// <summary>
        /// 拷贝设备
        /// </summary>
        private PlatformSystemDeviceInfo CoverToPlatformSystemDeviceInfo(PlatformSystemDevice model, DeviceInfo dev)
        {
            // With no DeviceInfo, the device fields become 0 or empty strings while the link
            // columns still come from the row. For example, a row with Num null and dev null
            // yields Num 0, DeviceId 0 and DeviceName "".
            PlatformSystemDeviceInfo info = new PlatformSystemDeviceInfo()
            {
                DeviceId = dev == null ? 0 : dev.Id,
                DeviceModel = dev == null ? "" : dev.Model,
                DeviceName = dev == null ? "" : dev.Name,
                Brand = dev == null ? "" : dev.Brand,
                DeviceNo = dev == null ? "" : dev.No,
                Id = model.Id,
                InnerTypeId = model.InnerTypeId.HasValue ? model.InnerTypeId.Value : 0,
                Num = model.Num.HasValue ? model.Num.Value : 0,
                PlatformSystemId = model.PlatformSystemId.HasValue ? model.PlatformSystemId.Value : 0,
                Unit = dev == null ? "" : dev.Unit,
                ProductionDeviceId = model.ProductionDeviceId.HasValue ? model.ProductionDeviceId.Value : 0,
                No = model.No
            };
            // The result has IsHistory at its default and no history id, which marks it as a
            // live-row view.
            return info;
        }

        /// <summary>
        /// 拷贝设备
        /// </summary>
        private PlatformSystemDeviceInfo CoverToPlatformSystemDeviceInfo(HistoryPlatformSystemDevice model, DeviceInfo dev)
        {
            // Id comes from PlatformSystemDeviceId, the live row this history row was copied from,
            // or 0 if none is recorded. InnerTypeId comes from HistoryInnerTypeId, so it points at
            // a history inner type rather than a live one.
            PlatformSystemDeviceInfo info = new PlatformSystemDeviceInfo()
            {
                DeviceId = dev == null ? 0 : dev.Id,
                DeviceModel = dev == null ? "" : dev.Model,
                DeviceName = dev == null ? "" : dev.Name,
                Brand = dev == null ? "" : dev.Brand,
                DeviceNo = dev == null ? "" : dev.No,
                Id = model.PlatformSystemDeviceId.HasValue ? model.PlatformSystemDeviceId.Value : 0,
                InnerTypeId = model.HistoryInnerTypeId.HasValue ? model.HistoryInnerTypeId.Value : 0,
                Num = model.Num.HasValue ? model.Num.Value : 0,
                PlatformSystemId = model.PlatformSystemId.HasValue ? model.PlatformSystemId.Value : 0,
                Unit = dev == null ? "" : dev.Unit,
                ProductionDeviceId = model.ProductionDeviceId.HasValue ? model.ProductionDeviceId.Value : 0,
                HistoryPlatformSystemDeviceInfoId = model.Id,
                IsHistory = true,
                No = model.No
            };
            // HistoryPlatformSystemDeviceInfoId keeps the history row's own key alongside the live
            // Id, so a caller can reach either row.
            return info;
        }

        /// <summary>
        /// 拷贝设备
        /// </summary>
        private PlatformSystemDevice CoverToPlatformSystemDevice(PlatformSystemDeviceInfo model)
        {
            // Only link and id columns are copied. DeviceModel, DeviceName, Brand, DeviceNo and
            // Unit from the Info are not carried into the row.
            PlatformSystemDevice device = new PlatformSystemDevice
            {
                DeviceId = model.DeviceId,
                Id = model.Id,
                InnerTypeId = model.InnerTypeId,
                No = model.No,
                Num = model.Num,
                PlatformSystemId = model.PlatformSystemId,
                ProductionDeviceId = model.ProductionDeviceId
            };
            // Id is copied from the Info, so a 0 Id produces a row with key 0.
            return device;
        }

        /// <summary>
        /// 拷贝设备
        /// </summary>
        private HistoryPlatformSystemDevice CoverToHistoryPlatformSystemDevice(PlatformSystemDeviceInfo model)
        {
            // The history row's own Id is not assigned here. The Info's Id goes into
            // PlatformSystemDeviceId to record the source live row.
            HistoryPlatformSystemDevice history = new HistoryPlatformSystemDevice
            {
                DeviceId = model.DeviceId,
                PlatformSystemDeviceId = model.Id,
                No = model.No,
                Num = model.Num,
                PlatformSystemId = model.PlatformSystemId,
                ProductionDeviceId = model.ProductionDeviceId
            };
            // The Info's InnerTypeId is not copied into the history row.
            return history;
        }

        /// <summary>
        /// 拷贝文档
        /// </summary>
        private PlatformSystemDocmentInfo CoverToPlatformSystemDocmentInfo(PlatformSystemDocment model, DocmentInfo doc)
        {
            // InerTypeId is read with Value, so the link row must have an inner type.
            // HistoryPlatformSystemDocmentInfoId is fixed at 0 for live rows. A null doc leaves
            // FileIcon as an empty byte array, FileSize and StaffId as 0, and UpTime as
            // DateTime.MinValue.
            PlatformSystemDocmentInfo docInfo = new PlatformSystemDocmentInfo
            {
                DocmmentId = doc != null ? doc.Id : 0,
                Id = model.Id,
                FileIcon = doc != null ? doc.FileIcon : new byte[0],
                FileSize = doc != null ? (doc.FileSize.HasValue ? doc.FileSize : 0) : 0,
                FTPPath = doc != null ? doc.FTPPath : "",
                InerTypeId = model.InerTypeId.Value,
                Name = doc != null ? doc.Name : "",
                Remark = doc != null ? doc.Remark : "",
                TypeId = doc != null ? doc.TypeId : 0,
                StaffId = doc != null ? (doc.StaffId.HasValue ? doc.StaffId : 0) : 0,
                Extend = model.Extend.HasValue ? model.Extend : 0,
                HistoryPlatformSystemDocmentInfoId = 0,
                IsDelete = model.IsDelete.HasValue ? model.IsDelete : 0,
                ProductionDocmentId = model.ProductionDocmentId.HasValue ? model.ProductionDocmentId.Value : 0,
                UpTime = doc != null ? (doc.UpTime.HasValue ? doc.UpTime : DateTime.MinValue) : DateTime.MinValue
            };
            // The nullable fields FileSize, StaffId, Extend and IsDelete keep their nullable form
            // but are never null in the result: a missing value becomes 0.
            return docInfo;
        }

        /// <summary>
        /// 拷贝文档
        /// </summary>
        private PlatformSystemDocmentInfo CoverToPlatformSystemDocmentInfo(HistoryPlatformSystemDocment model, DocmentInfo doc)
        {
            // Id comes from the live-document id stored on the history row, or 0 if none. The
            // history row's key goes to HistoryPlatformSystemDocmentInfoId. Unlike the live
            // overload, InerTypeId is not set from the history row.
            PlatformSystemDocmentInfo docInfo = new PlatformSystemDocmentInfo
            {
                DocmmentId = doc != null ? doc.Id : 0,
                Id = model.PlatformSystemDocmentId.HasValue ? model.PlatformSystemDocmentId.Value : 0,
                FileIcon = doc != null ? doc.FileIcon : new byte[0],
                FileSize = doc != null ? (doc.FileSize.HasValue ? doc.FileSize : 0) : 0,
                FTPPath = doc != null ? doc.FTPPath : "",
                Name = doc != null ? doc.Name : "",
                Remark = doc != null ? doc.Remark : "",
                TypeId = doc != null ? doc.TypeId : 0,
                HistoryPlatformSystemDocmentInfoId = model.Id,
                StaffId = doc != null && doc.StaffId.HasValue ? doc.StaffId : 0,
                Extend = model.Extend.HasValue ? model.Extend : 0,
                IsHistory = true,
                IsDelete = model.IsDelete.HasValue ? model.IsDelete : 0,
                ProductionDocmentId = model.ProductionDocmentId.HasValue ? model.ProductionDocmentId.Value : 0,
                UpTime = doc != null ? (doc.UpTime.HasValue ? doc.UpTime : DateTime.MinValue) : DateTime.MinValue
            };
            // IsHistory is true, and IsDelete still comes from the history row's own value (0 when
            // null).
            return docInfo;
        }

        /// <summary>
        /// 拷贝文档
        /// </summary>
        private PlatformSystemDocment ConverToPlatformSystemDocment(PlatformSystemDocmentInfo model)
        {
            // Maps the Info's DocmmentId to the entity's DocmentId and keeps only key and link
            // columns. File details such as name, path and icon stay on the Info.
            PlatformSystemDocment docInfo = new PlatformSystemDocment
            {
                DocmentId = model.DocmmentId,
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                ProductionDocmentId = model.ProductionDocmentId,
            };
            // Extend and IsDelete are not copied into the link row.
            return docInfo;
        }

        /// <summary>
        /// 拷贝文档
        /// </summary>
        private HistoryPlatformSystemDocment ConverToHistoryPlatformSystemDocment(PlatformSystemDocmentInfo model)
        {
            // The history document records the live document's Id in PlatformSystemDocmentId. The
            // history row's own Id is left unassigned.
            HistoryPlatformSystemDocment docInfo = new HistoryPlatformSystemDocment
            {
                DocmentId = model.DocmmentId,
                PlatformSystemDocmentId = model.Id,
                ProductionDocmentId = model.ProductionDocmentId,
            };
            // InerTypeId is not copied into the history document row.
            return docInfo;
        }

        /// <summary>
        /// 拷贝软件
        /// </summary>
        private PlatformSystemSoftWareInfo CoverToPlatformSystemSoftWareInfo(PlatformSystemSoftWare model, SoftWareInfo soft)
        {
            // Builds a software Info from a live link row plus an optional SoftWareInfo. Any
            // missing software record yields empty text, zero ids and DateTime.MinValue for
            // OperaTime.
            PlatformSystemSoftWareInfo info = new PlatformSystemSoftWareInfo();
            info.Describe = soft == null ? "" : soft.Describe;
            info.FileIcon = soft == null ? new byte[0] : soft.FileIcon;
            // A present FileSize is cast to int; a missing one gives 0.
            info.FileSize = soft == null ? 0 : (soft.FileSize.HasValue ? (int)soft.FileSize.Value : 0);
            info.FTPPath = soft == null ? "" : soft.FTPPath;
            info.Id = model.Id;
            // An unset inner type yields 0.
            info.InerTypeId = model.InerTypeId.HasValue ? model.InerTypeId.Value : 0;
            info.Name = soft == null ? "" : soft.Name;
            info.SoftWareId = soft == null ? 0 : soft.Id;
            info.Version = soft == null ? "" : soft.Version;
            info.TypeId = soft == null ? 0 : soft.TypeId;
            info.Extend = model.Extend.HasValue ? model.Extend.Value : 0;
            // IsDelete reflects the link row's flag, and 0 when it is null.
            info.IsDelete = model.IsDelete.HasValue ? model.IsDelete.Value : 0;
            info.OperaTime = soft == null ? DateTime.MinValue : soft.OperaTime;
            info.StaffId = soft == null ? 0 : soft.StaffId;
            // ProductionSoftWareId falls back to 0 when the row has none.
            info.ProductionSoftWareId = model.ProductionSoftWareId.HasValue ? model.ProductionSoftWareId.Value : 0;
            return info;
        }

        /// <summary>
        /// 拷贝软件
        /// </summary>
        private PlatformSystemSoftWareInfo CoverToPlatformSystemSoftWareInfo(HistoryPlatformSystemSoftWare model, SoftWareInfo soft)
        {
            // Builds a software Info from a history link row, with the same fallbacks as the live
            // overload when soft is null.
            PlatformSystemSoftWareInfo info = new PlatformSystemSoftWareInfo();
            info.Describe = soft == null ? "" : soft.Describe;
            info.FileIcon = soft == null ? new byte[0] : soft.FileIcon;
            // FileSize is assigned from the nullable value without the int cast used for live
            // rows; a missing size still becomes 0.
            info.FileSize = soft == null ? 0 : (soft.FileSize.HasValue ? soft.FileSize : 0);
            info.FTPPath = soft == null ? "" : soft.FTPPath;
            // Id is the recorded live software link id, or 0 when the history row has none.
            info.Id = model.PlatformSystemSoftWareId.HasValue ? model.PlatformSystemSoftWareId.Value : 0;
            // InerTypeId comes from HistoryInerTypeId, so it refers to a history inner type.
            info.InerTypeId = model.HistoryInerTypeId.HasValue ? model.HistoryInerTypeId.Value : 0;
            info.Name = soft == null ? "" : soft.Name;
            info.SoftWareId = soft == null ? 0 : soft.Id;
            info.Version = soft == null ? "" : soft.Version;
            info.TypeId = soft == null ? 0 : soft.TypeId;
            // Keeps the history row's own key so it can be told apart from the live Id above.
            info.HistoryPlatformSystemSoftWareInfoId = model.Id;
            info.IsHistory = true;
            info.Extend = model.Extend.HasValue ? model.Extend.Value : 0;
            // History software is always reported with IsDelete 0, whatever the history row holds.
            info.IsDelete = 0;
            info.OperaTime = soft == null ? DateTime.MinValue : soft.OperaTime;
            info.StaffId = soft == null ? 0 : soft.StaffId;
            info.ProductionSoftWareId = model.ProductionSoftWareId.HasValue ? model.ProductionSoftWareId.Value : 0;
            return info;
        }


        /// <summary>
        /// 拷贝软件
        /// </summary>
        private PlatformSystemSoftWare CoverToPlatformSystemSoftWare(PlatformSystemSoftWareInfo model)
        {
            // Keeps only the keys and the inner-type link. Descriptive software data such as Name,
            // Version and FTPPath are not written to the link row.
            PlatformSystemSoftWare info = new PlatformSystemSoftWare
            {
                Id = model.Id,
                SoftWareId = model.SoftWareId,
                InerTypeId = model.InerTypeId,
                ProductionSoftWareId = model.ProductionSoftWareId
            };
            // Extend and IsDelete on the Info are not copied here.
            return info;
        }


        /// <summary>
        /// 拷贝软件
        /// </summary>
        private HistoryPlatformSystemSoftWare CoverToHistoryPlatformSystemSoftWare(PlatformSystemSoftWareInfo model)
        {
            // Records the live link's Id in PlatformSystemSoftWareId. The history row's own Id and
            // its inner-type id are left unassigned.
            HistoryPlatformSystemSoftWare info = new HistoryPlatformSystemSoftWare
            {
                PlatformSystemSoftWareId = model.Id,
                SoftWareId = model.SoftWareId,
                ProductionSoftWareId = model.ProductionSoftWareId
            };
            return info;
        }

        /// <summary>
        /// 拷贝装置
        /// </summary>
        private PlatformEquipment ConverToPlatformEquipment(PlatformEquipmentInfo model)
        {
            // An unset ServiceTime (DateTime.MinValue) is stored as the 1900-01-01 sentinel. Both
            // ConverToPlatformEquipmentInfo overloads turn that sentinel back into MinValue, so a
            // round trip keeps the time unset. The Info's Postion is mapped to the entity's
            // Position.
            PlatformEquipment platEquip = new PlatformEquipment
            {
                DeviceId = model.DeviceId,
                Id = model.Id,
                MainParameter = model.MainParameter,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                PlatformConfigGorupId = model.PlatformConfigGorupId,
                SerialNumber = model.SerialNumber,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                ServiceTime = model.ServiceTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ServiceTime,
                Position = model.Postion
            };
            // Id and PlatformConfigGorupId are taken as given, so the Info must already hold the
            // intended group.
            return platEquip;
        }

        /// <summary>
        /// 拷贝装置
        /// </summary>
        private HistoryPlatformEquipment ConverToHistoryPlatformEquipment(PlatformEquipmentInfo model)
        {
            // HistoryPlatformConfigGroupId links the history row to its history group, and
            // PlatformEquipmentId records which live equipment it was copied from.
            HistoryPlatformEquipment platEquip = new HistoryPlatformEquipment
            {
                DeviceId = model.DeviceId,
                HistoryPlatformConfigGorupId = model.HistoryPlatformConfigGroupId,
                PlatformEquipmentId = model.Id,
                MainParameter = model.MainParameter,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                SerialNumber = model.SerialNumber,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                ServiceTime = model.ServiceTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ServiceTime,
                Postion = model.Postion
            };
            return platEquip;
        }

        /// <summary>
        /// 拷贝装置
        /// </summary>
        private PlatformEquipmentInfo ConverToPlatformEquipmentInfo(PlatformEquipment model)
        {
            // Rebuilds an equipment Info from a live row and turns null ids or Extend into 0.
            PlatformEquipmentInfo info = new PlatformEquipmentInfo();
            info.DeviceId = model.DeviceId.HasValue ? model.DeviceId.Value : 0;
            info.Id = model.Id;
            info.MainParameter = model.MainParameter;
            info.Model = model.Model;
            info.Name = model.Name;
            info.No = model.No;
            info.PlatformConfigGorupId = model.PlatformConfigGorupId.HasValue ? model.PlatformConfigGorupId.Value : 0;
            info.SerialNumber = model.SerialNumber;
            info.Extend = model.Extend.HasValue ? model.Extend.Value : 0;
            info.ExtendEx = model.ExtendEx;
            info.Postion = model.Position;
            // A null ServiceTime or the 1900-01-01 sentinel both become DateTime.MinValue. Any
            // other stored value passes through unchanged.
            info.ServiceTime = model.ServiceTime.HasValue ? (model.ServiceTime.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.ServiceTime.Value) : DateTime.MinValue;
            return info;
        }

        /// <summary>
        /// 拷贝装置
        /// </summary>
        private PlatformEquipmentInfo ConverToPlatformEquipmentInfo(HistoryPlatformEquipment model)
        {
            // Rebuilds an equipment Info from a history row. The live equipment id becomes Id (0
            // if none), and the history key goes to HistoryPlatformEquipmentInfoId.
            PlatformEquipmentInfo info = new PlatformEquipmentInfo();
            info.DeviceId = model.DeviceId.HasValue ? model.DeviceId.Value : 0;
            info.Id = model.PlatformEquipmentId.HasValue ? model.PlatformEquipmentId.Value : 0;
            info.MainParameter = model.MainParameter;
            info.Model = model.Model;
            info.Name = model.Name;
            info.No = model.No;
            info.SerialNumber = model.SerialNumber;
            info.Extend = model.Extend.HasValue ? model.Extend.Value : 0;
            info.ExtendEx = model.ExtendEx;
            info.IsHistory = true;
            info.HistoryPlatformEquipmentInfoId = model.Id;
            // Applies the same ServiceTime sentinel rule as the live overload: null or 1900-01-01
            // becomes MinValue.
            info.ServiceTime = model.ServiceTime.HasValue ? (model.ServiceTime.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.ServiceTime.Value) : DateTime.MinValue;
            // The history entity keeps the Postion spelling, unlike the live entity's Position.
            info.Postion = model.Postion;
            return info;
        }

        #endregion
    }
}
