using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IPlanTaskService
    {
        bool AssginTaskPerson(PlanTaskInfo model);
        bool SavePlanChangeEquipMent(RepairEquipmentInfo model);
        bool DeletePlanChangeEquipMent(int Id);
        bool ChangeTaskStatus(PlanTaskInfo model);
        IEnumerable<StaffInfo> GetGroupStaffsByPlanId(int planId);
        PlanTaskInfo GetPlanTaskInfoById(int Id);
        IEnumerable<StaffInfo> GetStaffsOfPlanTeamCharger(int planId);
        bool IsHavePlanTaskOfId(int id);
        IEnumerable<PlanTaskInfo> GetPlanTasksByPlanInfoId(int pageIndex, int pageSize, int planId, int chargerId, int loginId, out int total);
        IEnumerable<PlanTaskInfo> GetPlanTasksDetailesByPlanId(int pageIndex, int pageSize, int planId, out int total);
        bool AddTaskFiles(List<PlanTaskFileInfo> models);
        bool DeleteTaskFiles(List<PlanTaskFileInfo> models);
        IEnumerable<PlanTaskInfo> GetMyWorkingTask(int chargerId);
        bool AddPlanTask(PlanTaskInfo model);
        bool DeletePlanTasks(List<PlanTaskInfo> models);
    }
}
