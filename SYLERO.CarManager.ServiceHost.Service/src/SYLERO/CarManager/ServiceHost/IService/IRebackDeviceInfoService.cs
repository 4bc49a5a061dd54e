/*
 * Declares bulk add and modify of RebackDeviceInfo lists, paging them by an int type and fkId. It
 * also pages RepairStaticInfo by statickey and a start and end time. Both paged reads report their
 * count through out total.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IRebackDeviceInfoService
    {
        bool AddRebackDeviceInfo(List<RebackDeviceInfo> models);
        bool ModifyRebackDeviceInfo(List<RebackDeviceInfo> models);
        IEnumerable<RebackDeviceInfo> GetRebackDeviceInfosByPage(int pageIndex, int pageSize, int type, int fkId, out int total);
        IEnumerable<RepairStaticInfo> GetRepairStaticInfos(int pageIndex, int pageSize, int statickey, DateTime startTime, DateTime endtime, out int total);
    }
}
