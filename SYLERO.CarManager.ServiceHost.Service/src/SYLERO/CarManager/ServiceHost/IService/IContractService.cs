/*
 * Declares ContractInfo operations: add, modify, Concluding and list delete, each returning bool.
 * Items are looked up by id or by the string no, with an existence check on no. There are full
 * listings with and without the not-concluded filter, and key-based paging that reports its count
 * through out totle.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IContractService
    {
        bool AddContractInfo(ContractInfo model);
        bool Concluding(ContractInfo model);
        bool DeleteContractInfo(List<ContractInfo> models);
        IEnumerable<ContractInfo> GetAllContractInfos();
        IEnumerable<ContractInfo> GetAllContractInfosOfNoConcluded();
        ContractInfo GetContractInfoById(int id);
        ContractInfo GetContractInfoByNo(string no);
        bool IsHaveContractInfo(string no);
        bool ModifyContractInfo(ContractInfo model);
        IEnumerable<ContractInfo> QueryContractInfosByPage(int pageIndex, int pageSize, string key, out int totle);
    }
}
