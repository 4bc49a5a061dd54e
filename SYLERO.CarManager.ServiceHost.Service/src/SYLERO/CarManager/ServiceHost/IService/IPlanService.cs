/*
 * Declares plan operations on ResPlanInfo and on the configuration read by plan and group ids.
 * Plans are added, modified, status-changed and deleted as a list. They are read by id or from
 * history, checked by number, and paged in several views that report counts through out totle.
 * Further reads go from planId to PlatformSystemInfo, then by planSystemId to iner types. From an
 * inerTypeId they reach devices, documents and software. From a groupId they reach equipment,
 * documents, software, parameters, repair equipment, tasks and YearlySpectionItemInfo items.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IPlanService
    {
        Model.ResPlanInfo GetNearrestHistoryPlanInfoById(int planId);
        IEnumerable<Model.PlanTaskInfo> GetPlanTaskInfosByGroupId(int groupId);
        IEnumerable<Model.YearlySpectionItemInfo> GetYearlySpectionItemInfosByGroupId(int groupId);
        bool ChangePlatformconfigByPlanChangeEquipment(Model.ResPlanInfo plan);
        IEnumerable<ResPlanInfo> GetPlanInfosByPageOfApproved(int pageIndex, int pageSize, string keyword, out int totle);
        IEnumerable<ResPlanInfo> GetPlanInfosOfTaskChagerByPage(int pageIndex, int pageSize, string key, int staffId, out int totle);
        bool IsHavePlanInfoOfNo(string no);
        IEnumerable<ResPlanInfo> GetHistoryPlanInfosByPage(int pageIndex, int pageSize, ResPlanInfo model, out int totle);
        /// <summary>
        /// This overload shares its first, second and fourth parameter types with the ResPlanInfo
        /// overload above. A bare null key therefore can't choose between them and needs a cast.
        /// </summary>
        IEnumerable<ResPlanInfo> GetHistoryPlanInfosByPage(int pageIndex, int pageSize, string key, out int totle);
        IEnumerable<ResPlanInfo> GetPlanInfosByPage(int pageIndex, int pageSize, ResPlanInfo model, out int totle);
        IEnumerable<ResPlanInfo> GetPlanInfosByPage(int pageIndex, int pageSize, string key, int staffId, out int totle);
        IEnumerable<ResPlanInfo> GetPlanInfosOfChagerByPage(int pageIndex, int pageSize, string key, int staffId, out int totle);
        bool ChangePlanInfoStatus(ResPlanInfo model);
        bool DeletePlanInfos(List<ResPlanInfo> models);
        ResPlanInfo GetPlanInfoById(int id);
        IEnumerable<PlatformSystemInfo> GetPlanSystemInfosbyPlanId(int planId);
        IEnumerable<PlatformSystemInerTypeInfo> GetPlanSystemInerTypesByPlanSystemId(int planSystemId);
        IEnumerable<PlatformSystemDeviceInfo> GetPlatformSystemDeviceInfosByInerTypeId(int inerTypeId);
        Model.ResPlanInfo GetHistoryPlanInfoById(int Id);
        /// <summary>
        /// AddPlanInfo returns a ResPlanInfo object, unlike ModifyPlanInfo, which returns bool.
        /// </summary>
        ResPlanInfo AddPlanInfo(ResPlanInfo model);
        bool ModifyPlanInfo(ResPlanInfo model);
        IEnumerable<PlatformSystemDocmentInfo> GetPlatformSystemDocmentInfosByInerTypeId(int inerTypeId);
        IEnumerable<PlatformSystemSoftWareInfo> GetPlatformSystemSoftWareInfosByInerTypeId(int inerTypeId);
        IEnumerable<PlanGroupInfo> GetPlatformConfigGroupInfosByPlanId(int planId);
        IEnumerable<PlatformEquipmentInfo> GetPlatformEquipmentInfosByGroupId(int groupId);
        IEnumerable<PlatformDocmentInfo> GetPlatformDocmentInfosByGroupId(int groupId);
        IEnumerable<PlatformSoftWareInfo> GetPlatformSoftWareInfosByGroupId(int groupId);
        IEnumerable<PlatformParameterInfo> GetPlatformParameterInfosByGroupId(int groupId);
        IEnumerable<RepairEquipmentInfo> GetRepairEquipmentInfosByGrouId(int groupId);
    }
}
