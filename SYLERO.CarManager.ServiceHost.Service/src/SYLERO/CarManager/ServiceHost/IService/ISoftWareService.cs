/*
 * Declares ResSoftWareInfo operations: add, modify, list delete and lookup by id. It checks
 * existence on name and version together, and pages by key and typeId. It also pages history per
 * software and pages AllSoftwareInfo over a date range.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface ISoftWareService
    {
        bool AddSoftWareInfo(ResSoftWareInfo model);
        bool DeleteSoftWareInfo(List<ResSoftWareInfo> models);
        ResSoftWareInfo GetSoftWareInfoById(int id);
        IEnumerable<ResSoftWareInfo> GetSoftWareInfosByPage(int pageIndex, int pageSize, string key, int typeId, out int totle);
        bool IsHaveSoftWareInfo(string name, string version);
        bool ModifySoftWareInfo(ResSoftWareInfo model);
        IEnumerable<ResSoftWareInfo> GetHistorySoftWareInfosBysoftId(int pageIndex, int pageSize, int id, out int totle);
        /// <summary>
        /// totle is ref, so it must be assigned before the call, unlike the out totle of the other
        /// paged reads.
        /// </summary>
        IEnumerable<AllSoftwareInfo> GetAllSoftwareInfosByPage(int pageIndex, int pageSize, AllSoftwareInfo model, DateTime startDate, DateTime endDate, ref int totle);
    }
}
