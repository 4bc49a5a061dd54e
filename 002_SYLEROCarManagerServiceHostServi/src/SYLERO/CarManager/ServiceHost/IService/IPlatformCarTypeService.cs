using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IPlatformCarTypeService
    {
        int AddPlatformCarType(PlatformCarType model);
        bool DeletPlatformCarType(List<PlatformCarType> models);
        PlatformCarType GetPlatformCarTypeById(int id);
        IEnumerable<PlatformCarType> GetPlatformCarTypes();
        bool IsHavePlatformCarType(string typeName);
        bool ModifyPlatformCarType(PlatformCarType model);
        IEnumerable<PlatformCarInfo> GetPlatformCarInfoByTypeId(int typeId);
    }
}
