using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IProjectTeamService
    {
        bool AddProjectTeam(ProjectTeamInfo model);
        bool ModifyProjectTeam(ProjectTeamInfo model);
        bool ModifyTeamMenber(ProjectMenber model);
        bool DeleteProjectTeam(List<ProjectTeamInfo> models);
        IEnumerable<ProjectTeamInfo> GetProjectTeamInfosByPage(int pageIndex, int pageSize, ProjectTeamInfo model, out int totle);
        IEnumerable<ProjectTeamInfo> GetProjectTeamInfosByPage(int pageIndex, int pageSize, string key, out int totle);
        IEnumerable<ProjectTeamInfo> GetProjectTeamInfosByproductionId(int pageIndex, int pageSize, int productionId, out int totle);
        IEnumerable<ProjectTeamInfo> GetProjectTeamInfosSystemId(int pageIndex, int pageSize, int systemId, out int totle);
        bool IsHaveTeamOfSystem(int productionId, int systemId);
        ProjectTeamInfo GetProjectTeamInfoById(int id);
    }
}
