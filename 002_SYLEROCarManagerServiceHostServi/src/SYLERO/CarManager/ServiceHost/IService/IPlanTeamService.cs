using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IPlanTeamService
    {
        bool AddPlanTeamInfo(PlanTeamInfo model);
        bool DeletePlanTeamInfo(List<PlanTeamInfo> models);
        PlanTeamInfo GetPlanTeamInfoById(int id);
        IEnumerable<PlanTeamInfo> GetPlanTeamInfosByPage(int pageIndex, int pageSize, PlanTeamInfo model, out int totle);
        IEnumerable<PlanTeamInfo> GetPlanTeamInfosByPage(int pageIndex, int pageSize, string key, out int totle);
        bool IsHaveTeamOfPlan(int planId);
        bool ModifyPlanTeamInfo(PlanTeamInfo model);
    }
}
