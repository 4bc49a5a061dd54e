using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IUnqualifiedInfoService
    {
        bool ChangeUnqualifiedInfoStatus(UnqualifiedInfo model);
        UnqualifiedInfo GetUnqualifiedInfoById(int id);
        IEnumerable<UnqualifiedInfo> GetUnqualifiedInfoByPages(int pageIndex, int pageSize, UnqualifiedInfo model, out int totle);
        IEnumerable<UnqualifiedInfo> GetUnqualifiedInfoByPages(int pageIndex, int pageSize, string key, out int totle);
    }
}
