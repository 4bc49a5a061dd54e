using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IProductionKnotService
    {
        bool AddProductionKnotInfo(Model.ProductionKnot model);
        bool ChageKnotStatus(ProductionKnot model);
        bool DeleteProductionKnotInfo(List<Model.ProductionKnot> models);
        IEnumerable<Model.ProductionKnot> GetProductionKnotsByProductionId(int productionId);
        bool ModifyProductionKnotInfo(Model.ProductionKnot model);
    }
}
