/*
 * Declares SystemType operations under ProductType names: add returning int, modify, list delete,
 * lookup by id, full listing, and a name existence check.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface ISystemTypeService
    {
        int AddProductType(SystemType model);
        bool DeleteProductType(List<SystemType> models);
        SystemType GetProductTypeById(int id);
        IEnumerable<SystemType> GetProductTypes();
        bool IsHaveProductTypeName(string name);
        bool ModifyProductType(SystemType model);
    }
}
