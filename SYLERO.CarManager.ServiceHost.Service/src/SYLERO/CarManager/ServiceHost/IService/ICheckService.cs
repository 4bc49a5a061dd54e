/*
 * Declares check operations on ResCheckInfo: add and modify one item, delete a list, link records
 * to a checkId, and look up by id or reordId. It also pages with an out totle. QueryById returns a
 * CheckInfo instead, and SureChecked is keyed by productionSystemId.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface ICheckService
    {
        int AddCheckInfo(ResCheckInfo model);
        bool AddRecordAndCheckInfo(List<ResProductionSystemRecode> records, int checkId);
        IEnumerable<ResCheckInfo> GetResCheckInfos(int reordId);
        bool ModifyCheckInfo(ResCheckInfo model);
        bool DeleteCheckInfo(List<ResCheckInfo> models);
        IEnumerable<ResCheckInfo> GetCheckeInfoByPage(int pageIndex, int pageSize, int systemId, out int totle);
        ResCheckInfo GetCheckInfoById(int id);
        CheckInfo QueryById(int id);
        bool SureChecked(int productionSystemId);
    }
}
