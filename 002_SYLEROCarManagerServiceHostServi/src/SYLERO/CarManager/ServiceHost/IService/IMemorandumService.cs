using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IMemorandumService
    {
        bool AddMemorandumInfo(Model.Memorandum model);
        bool DeleteMemorandumInfo(Model.Memorandum model);
        IEnumerable<Model.Memorandum> GetMemorandumInfos(int productionId);
    }
}
