/*
 * Declares RepairPlatformCarInfoConfigInfo operations. The lookup and IsHave both pair
 * repairOrderOrTaskId with a RepairPlatformCarInfoConfigType. It adds add, status change and
 * paging by platformConfigId, and modify returns int where ChangeStatus returns bool.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IRepairPlatformCarInfoConfigService
    {
        RepairPlatformCarInfoConfigInfo GetRepairPlatformCarInfoConfigInfo(int repairOrderOrTaskId, RepairPlatformCarInfoConfigType type);
        bool IsHave(int repairOrderOrTaskId, RepairPlatformCarInfoConfigType type);
        int AddRepairPlatformCarInfoConfigInfo(RepairPlatformCarInfoConfigInfo model);
        bool ChangeStatus(RepairPlatformCarInfoConfigInfo model);
        IEnumerable<RepairPlatformCarInfoConfigInfo> GetRepairPlatformCarInfoConfigInfosOfRepairBypage(int pageIndex, int pageSize, int platformConfigId, out int totle);
        int ModifyRepairPlatformCarInfoConfigInfo(RepairPlatformCarInfoConfigInfo model);
    }
}
