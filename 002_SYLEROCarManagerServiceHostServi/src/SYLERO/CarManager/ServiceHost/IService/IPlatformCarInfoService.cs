using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IPlatformCarInfoService
    {
        bool AddPlatformCarInfo(ResPlatformCarInfo model);
        bool DeletePlatformCarInfo(List<ResPlatformCarInfo> models);
        ResPlatformCarInfo GetPlatformCarInfoById(int id);
        IEnumerable<ResPlatformCarInfo> GetPlatformCarInfosByPage(int pageIndex, int pageSize, string key, int typeId, out int totle);
        IEnumerable<ResPlatformCarInfo> GetPlatformCarInfosByPage(int pageIndex, int pageSize, ResPlatformCarInfo model, out int totle);
        bool IsHavePlatformCarInfo(string name);
        bool ModifyPlatformCarInfo(ResPlatformCarInfo model);
    }
}
