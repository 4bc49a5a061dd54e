using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IInvalidService
    {
        bool AddInvalid(TovoidOrder model);
        bool IsHaveInvalid(int type, string no);
        bool ModifyInvalid(TovoidOrder model);
        bool DelteInvalid(List<TovoidOrder> models);
        bool ChangeStaues(TovoidOrder model);
        List<InvalidOperationMode> QueryInvalids(int pageIndex, int pageSize, InvalidOperationMode model, out int totle);
        InvalidOperationMode GetInvalidOperationMode(int id);
        InvalidOperationMode GetInvalidOperationMode(int type, string no);
    }
}
