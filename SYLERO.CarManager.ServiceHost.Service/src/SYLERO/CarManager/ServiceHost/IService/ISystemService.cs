/*
 * Declares ReSystemInfo operations: add, modify, status change, list delete, lookup by id, and a
 * number existence check. It gives unpaged listings by typeId, and paging by key, typeId and
 * staffId in a general and a manager view. History reads by system id complete the set.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface ISystemService
    {
        int AddSystemInfo(ReSystemInfo model);
        bool DeletSystemInfo(List<ReSystemInfo> models);
        ReSystemInfo GetSystemInfoById(int id);
        IEnumerable<ReSystemInfo> GetAllSystemInfos();
        IEnumerable<ReSystemInfo> GetSystemInfosByPage(int pageIndex, int pageSize, string key, int typeId, int staffId, out int totle);
        IEnumerable<ReSystemInfo> GetSystemInfosByPageOfManager(int pageIndex, int pageSize, string key, int typeId, int staffId, out int totle);
        IEnumerable<ReSystemInfo> GetSoftWareInfosByTypeId(int typeId);
        IEnumerable<ReSystemInfo> GetSystemSemplInfosByTypeId(int typeId);
        bool IsHaveSystemInfoNo(string no);
        bool ChangSystemStatus(ReSystemInfo model);
        bool ModifySystemInfo(ReSystemInfo model);
        IEnumerable<ReSystemInfo> GetHistorySystemInfoBySystemId(int pageIndex, int pageSize, string key, int systemId, out int totle);
        ReSystemInfo GetNearHistorySystemInfo(int systemId);
        ReSystemInfo GetHistorySystemInfoById(int id);
        /// <summary>
        /// Pairs one staffId with a whole list of systems and returns an int, not a bool.
        /// </summary>
        int ChangeDefinePerson(List<ReSystemInfo> systems, int staffId);
    }
}
