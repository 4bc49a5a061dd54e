using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IDisPatchService
    {
        int AddDispatchOfRepair(ResDispatchInfo model);
        int AddDispatchOpinionInfo(DispatchOpinionInfo model);
        bool ChangeDispatchOfRepairStatus(ResDispatchInfo model);
        bool DeleteDispatchOfRepair(ResDispatchInfo model);
        bool DeleteDispatchOpinionInfo(DispatchOpinionInfo model);
        IEnumerable<DispatchOpinionInfo> GetDispatchOpinionInfos(int dispatchInfoId);
        IEnumerable<ResDispatchInfo> GetDispatchsOfRepairBypage(int pageIndex, int pageSize, string keWord, int staffId, out int totle);
        IEnumerable<ResDispatchInfo> GetDispatchsOfRepairBypage(int pageIndex, int pageSize, ResDispatchInfo model, out int totle);
        IEnumerable<ResDispatchInfo> GetDispatchsOfPlanBypage(int pageIndex, int pageSize, ResDispatchInfo model, out int totle);
        bool ModifyDispatchOfRepair(ResDispatchInfo model);
        bool ShieldDispatchInfo(ResDispatchInfo model);
    }
}
