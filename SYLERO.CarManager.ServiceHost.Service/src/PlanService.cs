/*
 * Converts plan data in both directions between the transport models passed to and from the
 * service and the entity models, covering plans, the production systems under a plan, their inner
 * types, documents and devices. Converting to entities turns enums into ints, and in the plan,
 * DateTime.MinValue dates into 1 Jan 1900. Converting back turns null fields into 0, "" or
 * DateTime.MinValue, and fills in display names by matching ids against lists the caller loads and
 * passes in. The history overloads set IsHistory to true and keep the history row's own Id apart
 * from the live row's Id. No method keeps state between calls.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

#endregion

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService : IPlanService
    {
        #region plan转换准备


        ///  <summary>
        ///  model 转换成 entity
        ///  </summary>
        ///  <param  name="model"></param>
        ///  <returns></returns>
        private PlanInfo ConverToPlan(ResPlanInfo model)
        {
            // Each date equal to DateTime.MinValue is stored as 1 Jan 1900 instead. Going back,
            // ConverToResPlanInfo turns only null into MinValue, so a stored 1900 date returns as
            // 1 Jan 1900, not MinValue. CurrentStatus is set from the same Status value as Status.
            return new PlanInfo
            {
                AplicationId = model.AplicationId,
                ApplicationDate =
                    model.ApplicationDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApplicationDate,
                ApproveDate = model.ApproveDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApproveDate,
                ApproveId = model.ApproveId,
                EstimateWorkload = model.EstimateWorkload,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                PlatformCarConfigId = model.PlatformCarConfigId,
                ProjectId = model.ProjectId,
                Status = (int) model.Status,
                Type = (int) model.Type,
                CreatDate = model.CreatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CreatDate,
                KnotTime = model.KnotTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.KnotTime,
                ApplyKnotRemark = model.ApplyKnotRemark,
                EndTime = model.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.EndTime,
                KnotRebackReason = model.KnotRebackReason,
                PlanEndTime = model.PlanEndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanEndTime,
                PlanStartTime = model.PlanStartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanStartTime,
                RebackReason = model.RebackReason,
                CurrentStatus = (int) model.Status
            };
        }

        /// <summary>
        /// Builds the transport plan by finding the applicant, approver, car config and project by
        /// id in the lists passed in. Each lookup is a linear FirstOrDefault, and an id with no
        /// match gives "" for its name or car number. The lists must not be null, since
        /// FirstOrDefault is called on each of them.
        /// </summary>
        private ResPlanInfo ConverToResPlanInfo(PlanInfo model, List<StaffInfo> staffInfos,
                                                List<PlatformCarInfoConfig> platCarConfigs,
                                                List<ProjectManagement> projects)
        {
            // AplicationId is nullable, so a null id never equals any staff Id and the name falls
            // back to "".
            var applyName = staffInfos.FirstOrDefault(s => s.Id == model.AplicationId);
            var approveName = staffInfos.FirstOrDefault(s => s.Id == model.ApproveId);
            // A null PlatformCarConfigId matches no config, which leaves CarNo as "".
            var platCarConfig = platCarConfigs.FirstOrDefault(c => c.Id == model.PlatformCarConfigId);
            var project = projects.FirstOrDefault(p => p.Id == model.ProjectId);
            // IsHistory false and HistoryPlanId 0 mark this as a live plan. A null Status or Type
            // becomes 0 before the cast, so it maps to the enum member with value 0.
            return new ResPlanInfo
            {
                AplicationId = model.AplicationId ?? 0,
                AplicationName = applyName == null ? "" : applyName.Name,
                ApplicationDate = model.ApplicationDate == null ? DateTime.MinValue : model.ApplicationDate.Value,
                ApproveDate = model.ApproveDate == null ? DateTime.MinValue : model.ApproveDate.Value,
                ApproveId = model.ApproveId ?? 0,
                ApproveName = approveName == null ? "" : approveName.Name,
                CarNo = platCarConfig == null ? "" : platCarConfig.CarNo,
                EstimateWorkload = model.EstimateWorkload ?? 0,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                PlatformCarConfigId = model.PlatformCarConfigId ?? 0,
                ProjectId = model.ProjectId ?? 0,
                ProjectName = project == null ? "" : project.ProjectName,
                Status = (PlanStatus) (model.Status ?? 0),
                Type = (PlanType) (model.Type ?? 0),
                Extend = model.Extend ?? 0,
                IsHistory = false,
                HistoryPlanId = 0,
                ApplyKnotRemark = model.ApplyKnotRemark,
                KnotRebackReason = model.KnotRebackReason,
                RebackReason = model.RebackReason,
                ExtendEx = model.ExtendEx,
                CreatDate = model.CreatDate == null ? DateTime.MinValue : model.CreatDate.Value,
                KnotTime = model.KnotTime == null ? DateTime.MinValue : model.KnotTime.Value,
                EndTime = model.EndTime == null ? DateTime.MinValue : model.EndTime.Value,
                PlanEndTime = model.PlanEndTime == null ? DateTime.MinValue : model.PlanEndTime.Value,
                PlanStartTime = model.PlanStartTime == null ? DateTime.MinValue : model.PlanStartTime.Value
             
            };
        }

        #endregion

        #region platColgigSystem 机型生产系统转换(为了跟编排通用 这里转成为planSystem,惊不惊喜)

        ///  <summary>
        ///  把传输模型转换成 entity模型
        ///  </summary>
        ///  <param  name="model"></param>
        ///  <returns></returns>
        private PlanProductionSystem ConverToPlanProductionSystem(PlatformSystemInfo model)
        {
            // The car config id goes into PlanId, so a platform system is stored as a plan
            // production system keyed by that config. Id is not copied, so the new entity keeps
            // its default Id.
            return new PlanProductionSystem
            {
                Extend = model.Extend,
                ProductionNo = model.No,
                PlanId = model.PlatformCarConfigId,
                PlatformSystemId = model.ProductionSystemId
            };
        }

        ///  <summary>
        ///  entity模型转换 传输模型
        ///  </summary>
        ///  <param  name="model"></param>
        ///  <param  name="platSystem"></param>
        ///  <param  name="system"></param>
        ///  <param  name="staffInfos"></param>
        ///  <param  name="systemTypes"></param>
        ///  <returns></returns>
        private PlatformSystemInfo ConverToPlanProductionSystem(PlanProductionSystem model,
                                                                PlatformProductionSystemInfo platSystem,
                                                                SystemInfo system, List<StaffInfo> staffInfos,
                                                                List<SystemType> systemTypes)
        {
            // When platSystem is null the lookup compares staff ids with 0. When InStallPersonId
            // is null, no staff matches and the name stays "".
            var staffName = staffInfos.FirstOrDefault(s => s.Id == (platSystem == null ? 0 : platSystem.InStallPersonId));
            // A null system skips the type lookup, so the type name is left empty.
            var systemType = system == null ? null : systemTypes.FirstOrDefault(s => s.Id == system.TypeId);

            // Id comes from the plan production system row. PlatformCarConfigId and the install
            // details come from platSystem. ProductionSystemId comes back from
            // model.PlatformSystemId, the field the opposite overload fills. AssembleChargerId,
            // ProductChargerId, ProductionId and Number have no source here and are fixed at 0.
            var platformSystem = new PlatformSystemInfo
            {
                FactoryId = system == null ? 0 : system.FactoryId,
                Id = model.Id,
                InstallDate = platSystem == null ? DateTime.MinValue : platSystem.InStallDate ?? DateTime.MinValue,
                InstallPersonId = platSystem == null ? 0 : platSystem.InStallPersonId ?? 0,
                InstallPersonName = staffName == null ? "" : staffName.Name,
                No = model.ProductionNo == null ? "" : model.ProductionNo,
                SystemId = system == null ? 0 : system.Id,
                SystemName = system == null ? "" : system.Name,
                SystemNo = system == null ? "" : system.No,
                TypeId = system == null ? 0 : system.TypeId,
                TypeName = systemType == null ? "" : systemType.TypeName,
                Extend = model.Extend ?? 0,
                AssembleChargerId = 0,
                DefinePersonId = system == null ? 0 : system.DefinePersonId ?? 0,
                HistoryPlatformSystemInfoId = 0,
                IsHistory = false,
                Number = 0,
                PlatformCarConfigId =
                    (platSystem == null || platSystem.PlatformConfigInfoId == null ? 0 :
                        (platSystem.PlatformConfigInfoId ?? 0)),
                ProductChargerId = 0,
                ProductionId = 0,
                ProductionSystemId = model.PlatformSystemId ?? 0
            };
            // Each field that depends on a null platSystem or system falls back to 0, "" or
            // DateTime.MinValue, so the result is never missing a value.
            return platformSystem;
        }

        ///  <summary>
        ///  entity模型转换 传输模型
        ///  </summary>
        ///  <param  name="model"></param>
        ///  <param  name="platSystem"></param>
        ///  <param  name="system"></param>
        ///  <param  name="staffInfos"></param>
        ///  <param  name="systemTypes"></param>
        ///  <returns></returns>
        private PlatformSystemInfo ConverToPlanProductionSystem(HistoryPlanProductionSystem model,
                                                                PlatformProductionSystemInfo platSystem,
                                                                SystemInfo system, List<StaffInfo> staffInfos,
                                                                List<SystemType> systemTypes)
        {
            // A null platSystem or system skips the matching lookup, so the related name is left
            // empty.
            var staffName = platSystem == null ? null :
                staffInfos.FirstOrDefault(s => s.Id == platSystem.InStallPersonId);
            // As in the live overload, the type name stays "" when system is null or has no
            // matching SystemType.
            var systemType = system == null ? null : systemTypes.FirstOrDefault(s => s.Id == system.TypeId);

            // Id is the live PlanProductionSystemId the history row points to, or 0 when that is
            // null. HistoryPlatformSystemInfoId carries the history row's own Id. Unlike the live
            // overload, ProductionSystemId is read from platSystem rather than from the model, and
            // No is copied with no "" fallback.
            var platformSystem = new PlatformSystemInfo
            {
                FactoryId = system == null ? 0 : system.FactoryId,
                Id = (model.PlanProductionSystemId == null ? 0 : (model.PlanProductionSystemId ?? 0)),
                InstallDate =
                    (platSystem == null
                         ? DateTime.MinValue
                         : (platSystem.InStallDate == null ? DateTime.MinValue : platSystem.InStallDate.Value)),
                InstallPersonId =
                    (platSystem == null
                         ? 0
                         : (platSystem.InStallPersonId == null ? 0 : (platSystem.InStallPersonId ?? 0))),
                InstallPersonName = staffName == null ? "" : staffName.Name,
                SystemId = system == null ? 0 : system.Id,
                SystemName = system == null ? "" : system.Name,
                SystemNo = system == null ? "" : system.No,
                TypeId = system == null ? 0 : system.TypeId,
                TypeName = systemType == null ? "" : systemType.TypeName,
                IsHistory = true,
                No = model.No,
                HistoryPlatformSystemInfoId = model.Id,
                AssembleChargerId = 0,
                DefinePersonId = system == null ? 0 : (system.DefinePersonId ?? 0),
                Number = 0,
                PlatformCarConfigId =
                    (platSystem == null || platSystem.PlatformConfigInfoId == null
                         ? 0
                         : (platSystem.PlatformConfigInfoId == null ? 0 : (platSystem.PlatformConfigInfoId ?? 0))),
                ProductChargerId = 0,
                ProductionId = 0,
                ProductionSystemId =
                    (platSystem == null || platSystem.ProductionSystemId == null ? 0 : (platSystem.ProductionSystemId ?? 0)),
                Extend = (model.Extend == null ? 0 : (model.Extend ?? 0)),
            };
            // IsHistory true is what tells callers to use HistoryPlatformSystemInfoId, not Id, for
            // the stored history record.
            return platformSystem;
        }

        #endregion

        #region systemInerType 转换

        ///  <summary>
        ///  把传输模型转换成 entity模型
        ///  </summary>
        ///  <param  name="model"></param>
        ///  <returns></returns>
        private PlanSystemInerType CoverToPlanSystemInerType(PlatformSystemInerTypeInfo model)
        {
            // The opposite of CoverToPlatformSystemInerTypeInfo. platSystemId becomes the owning
            // PlanSystemId, and the InrgroupType enum is stored as its int value.
            return new PlanSystemInerType
            {
                Id = model.Id,
                PlanSystemId = model.platSystemId,
                Type = (int)model.Type,
                TypeName = model.TypeName,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx
            };
        }

        ///  <summary>
        ///  把entity模型转换 传输模型
        ///  </summary>
        ///  <param  name="model"></param>
        ///  <returns></returns>
        private PlatformSystemInerTypeInfo CoverToPlatformSystemInerTypeInfo(PlanSystemInerType model)
        {
            // PlanSystemId and Type are read with .Value, so an entity with either one null throws
            // InvalidOperationException. Both PlatformSystemInfoId and platSystemId get the same
            // PlanSystemId.
            var platformSystemInerType = new PlatformSystemInerTypeInfo
            {
                Id = model.Id,
                PlatformSystemInfoId = model.PlanSystemId.Value,
                Type = (InrgroupType) model.Type.Value,
                TypeName = model.TypeName,
                Extend = model.Extend ?? 0,
                HistoryPlatformSystemInerTypeInfoId = 0,
                IsHistory = false,
                platSystemId = model.PlanSystemId ?? 0,
                ExtendEx = model.ExtendEx
            };
            // HistoryPlatformSystemInerTypeInfoId 0 and IsHistory false mark a live inner type.
            return platformSystemInerType;
        }

        ///  <summary>
        ///  把历史记录模型转化成 传输模型
        ///  </summary>
        ///  <param  name="model"></param>
        ///  <returns></returns>
        private PlatformSystemInerTypeInfo CoverToPlatformSystemInerTypeInfo(HistoryPlanSystemInerType model)
        {
            // Id is taken from the live PlanSystemInerTypeId (0 if null), and the history row's
            // own Id goes into HistoryPlatformSystemInerTypeInfoId. HistoryPlanSystemId is read
            // with .Value, so it must not be null, and both system id fields point at the history
            // system.
            var platformSystemInerType = new PlatformSystemInerTypeInfo
            {
                Id = (model.PlanSystemInerTypeId == null ? 0 : (model.PlanSystemInerTypeId ?? 0)),
                PlatformSystemInfoId = model.HistoryPlanSystemId.Value,
                Type = (InrgroupType) model.Type.Value,
                TypeName = model.TypeName,
                HistoryPlatformSystemInerTypeInfoId = model.Id,
                IsHistory = true,
                Extend = model.Extend == null ? 0 : (model.Extend ?? 0),
                platSystemId =
                    (model.HistoryPlanSystemId == null ? 0 : (model.HistoryPlanSystemId ?? 0))
            };
            // Extend falls back to 0 when null, as in the live overload.
            return platformSystemInerType;
        }

        #endregion

        #region systemDocment 转换

        ///  <summary>
        ///  把传输模型转换成 entity模型
        ///  </summary>
        ///  <param  name="model"></param>
        ///  <returns></returns>
        private PlanSystemDocment ConverToPlanSystemDocment(PlatformSystemDocmentInfo model)
        {
            // ProductionDocmentId is stored as PlatSystemDocmentId, which links the plan document
            // back to the platform system document it was copied from. DocmmentId fills DocmentId.
            return new PlanSystemDocment
            {
                DocmentId = model.DocmmentId,
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                PlatSystemDocmentId = model.ProductionDocmentId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx
            };
        }

        ///  <summary>
        ///  把传输模型转换成 entity模型
        ///  </summary>
        ///  <param  name="model"></param>
        ///  <returns></returns>
        private PlanSystemDevice CoverToPlanSystemDevice(PlatformSystemDeviceInfo model)
        {
            // PlatformSystemId becomes the owning PlanSystemId, and ProductionDeviceId is kept as
            // PlatSystemDeviceId to link back to the source platform device. Num and No are copied
            // as given.
            return new PlanSystemDevice
            {
                DeviceId = model.DeviceId,
                Id = model.Id,
                InnerTypeId = model.InnerTypeId,
                No = model.No,
                Num = model.Num,
                PlanSystemId = model.PlatformSystemId,
                PlatSystemDeviceId = model.ProductionDeviceId,
                Extend = model.Extend
            };
        }

        #endregion
    }

}
