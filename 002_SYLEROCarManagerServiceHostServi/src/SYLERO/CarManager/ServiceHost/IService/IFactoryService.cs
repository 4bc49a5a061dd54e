using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IFactoryService
    {
        int AddFactoryInfo(FactoryInfo model);
        bool DeleteFactoryInfo(List<FactoryInfo> models);
        FactoryInfo GetFactoryInfoByNo(string no);
        FactoryInfo GetFactoryInfoById(int id);
        IEnumerable<FactoryInfo> GetFactoryInfosByPage(int pageIndex, int pageSize, string key, out int totle);
        FactoryInfo GetFactoryInfoByName(string Name);
        bool IsHaveFactory(string no);
        bool ModyfyFactoryInfo(FactoryInfo model);
        IEnumerable<FactoryInfo> QueryFactoryInfosByPage(int pageIndex, int pageSize, FactoryInfo model, out int totle);
        IEnumerable<FactoryInfo> GetAllFactoryInfos();
    }
}
