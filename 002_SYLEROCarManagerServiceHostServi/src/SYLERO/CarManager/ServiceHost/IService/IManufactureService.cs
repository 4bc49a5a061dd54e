using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IManufactureService
    {
        IEnumerable<StaffInfo> GetStaffsBySystemId(int systemId);
        ProductionTaskInfo GetProductionTaskInfoById(int Id);
        IEnumerable<StaffInfo> GetStaffsOfProductionSystemCharger(int systemId);
        IEnumerable<ResProductionTask> GetResProductionTaskBySystemId(int systemId);
        IEnumerable<ResProductionTask> GetProductionTasksByStaff(int pageIndex, int pageSize, int staffId, int systemId, ProductStatusEnum status, out int totle);
        IEnumerable<ResProductionTask> GetProductionTasksByCharger(int pageIndex, int pageSize, int staffId, int systemId, ProductStatusEnum status, string keyword, out int totle);
        IEnumerable<ResProductionTask> GetHistoryProductionTasksByCharger(int pageIndex, int pageSize, int staffId, int systemId, ProductStatusEnum status, out int totle);
        IEnumerable<ResProductionTask> GetHistoryProductionTasksByStaff(int pageIndex, int pageSize, int staffId, int systemId, ProductStatusEnum status, out int totle);
        bool SolveProblem(ResDispatchInfo model);
        IEnumerable<ResDispatchInfo> GetDispatchInfosbySubmintId(int staffId, int produtionId, int taskId);
        IEnumerable<ResDispatchInfo> GetDispatchingInfosbySupervisor();
        IEnumerable<ResDispatchInfo> GetDispatchingInfosbySolverId(int staffId);
        IEnumerable<ResDispatchInfo> GetDispatchInfos(int pageIndex, int pageSize, int productionId, int taskId, int staffId, Model.Enum.DispatchStatus status, out int totle);
        bool AddProductionTask(ProductionTask model);
        bool DeleteProductionTask(List<ProductionTask> models);
        bool AssignTasks(int productionTaskId, int staffId, DateTime startDate, DateTime endDate);
        bool ChangeTasksStatus(ResProductionTask taskInfo, ProductStatusEnum status);
        bool ReportedProblem(ResDispatchInfo model);
        bool DeleteProblems(List<DispatchInfo> models);
        bool AddTaskFiles(List<ProductionTaskImage> taskFiles);
        bool RemoveTaskFiles(List<ProductionTaskImage> taskFiles);
    }
}
