using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IProjectService
    {
        int AddProjectInfo(ProjectManagement model);
        bool Concluding(ProjectManagement model);
        bool DeleteProjectInfo(List<ProjectManagement> models);
        IEnumerable<ProjectManagement> GetAllProjectInfos();
        IEnumerable<ProjectManagement> GetAllProjectsOfNoConcluded();
        IEnumerable<ProjectManagement> QueryProjectInfosByPage(int pageIndex, int pageSize, string key, List<int> status, out int totle);
        ProjectManagement GetProjectInfoById(int id);
        ProjectManagement GetProjectInfoByNo(string no);
        bool IsHaveProject(string no);
        bool ModyfyProjectInfo(ProjectManagement model);
        IEnumerable<ProjectManagement> QueryProjectInfosByPage(int pageIndex, int pageSize, ProjectManagement model, out int totle);
        int AddSystemsOfProject(List<ProjectSystemInfo> models);
        int DeleteSystemsOfProject(List<ProjectSystemInfo> models);
        ProjectSystemInfo GetProjectSystemInfosById(int id);
        List<ProjectSystemInfo> GetProjectSystemInfosByprojecId(int pageIndex, int pageSize, int projectId);
        List<ReSystemInfo> GetSystemsByProjectId(int pageIndex, int pageSize, int projectId);
        List<ProjectManagement> GetProjectInfosOfNoConcludedBySystemId(int SystemId, bool isNoConcluded);
    }
}
