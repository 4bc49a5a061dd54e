using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface ISoftWareTypeService
    {
        int AddSofrtWareType(SoftWareType model);
        bool DeletSofrtWareType(List<SoftWareType> models);
        SoftWareType GetSofrtWareTypeById(int id);
        IEnumerable<SoftWareType> GetSofrtWareTypes();
        bool IsHaveSofrtWareType(string typeName);
        bool ModifySofrtWareType(SoftWareType model);
        IEnumerable<SoftWareInfo> GetSoftWareInfosByTypeId(int typeId);
    }
}
