using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IPlatformConfigService
    {
        IEnumerable<PlatformCarConfigInfo> GetPlatformConfigsByPage(int pageIndex, int pageSize, PlatformCarConfigInfo model, out int totle);
        IEnumerable<PlatformCarConfigInfo> GetPlatformConfigsByPage(int pageIndex, int pageSize, string key, int carId, int staffId, out int totle);
        bool IsHavePlatformConfig(string carno);
        bool ModifyPlatformConfig(PlatformCarConfigInfo model, bool isHistory=false);
        bool AddHistoryPlatformCarConfigInfo(PlatformCarConfigInfo model);
        bool DeleteHistoryPlatformCarConfigInfo(List<PlatformCarConfigInfo> models);
        IEnumerable<PlatformCarConfigInfo> GetHistoryPlatformConfigsByPage(int pageIndex, int pageSize, PlatformCarConfigInfo model, out int totle);
        IEnumerable<PlatformSystemInerTypeInfo> GetPlatformSystemInerTypeInfo(int platSystemId);
        IEnumerable<PlatformSystemDeviceInfo> GetPlatformSystemDevices(int inerTypeId);
        IEnumerable<PlatformSystemDocmentInfo> GetPlatformSystemDocments(int inerTypeId);
        IEnumerable<PlatformSystemSoftWareInfo> GetPlatformSystemSoftWareInfos(int inerType);
        bool ChangePlatformCarConfigInfoStatus(PlatformCarConfigInfo model);
        Model.PlatformCarConfigInfo GetNearestHistoryPlatformCarConfigInfo(int platformConfigId);
        int AddPlatformConfig(PlatformCarConfigInfo model);
        bool AddProductionSystem(PlatformSystemInfo model, int carConfigId);
        bool RemoveProductionSystem(PlatformSystemInfo model, int carConfigId);
        bool DeletePlatformConfig(List<PlatformCarConfigInfo> models);
        PlatformCarConfigInfo GetPlatformConfigById(int id);
        PlatformCarConfigInfo GetHistoryPlatformCarConfigInfoById(int Id);
        PlatformCarConfigInfo GetPlatformConfigByCarNo(string carNo);
        IEnumerable<PlatformSystemInfo> GetPlatformProductionSystemInfo(int carconfigId);
        IEnumerable<PlatformConfigGroupInfo> GetPlatformConfigGroupInfos(int carconfigId);
        IEnumerable<PlatformEquipmentInfo> GetPlatformEquipmentInfos(int groupId);
        IEnumerable<PlatformDocmentInfo> GetPlatformDocmentInfos(int groupId);
        IEnumerable<PlatformParameterInfo> GetPlatformParameterInfos(int groupId);
        IEnumerable<PlatformSoftWareInfo> GetPlatformSoftWareInfos(int groupId);
        IEnumerable<PlatformCarConfigInfo> GetPlatformConfigsOfAgreedByPage(int pageIndex, int pageSize, string key, int carId, int staffId, out int totle);
        IEnumerable<PlatformCarConfigInfo> GetHistoryPlatformConfigsByPage(int pageIndex, int pageSize, string key, int platformConfigId, out int totle);
        IEnumerable<PlatformCarConfigInfo> GetPlatformConfigsOfAgreedByPage(int pageIndex, int pageSize, PlatformCarConfigInfo model, out int totle);
    }
}
