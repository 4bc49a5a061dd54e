using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IProductTicketService
    {
        int AddProductTicketInfo(ProductTicketInfo model);
        int ChangeStatus(ProductTicketInfo model);
        bool DeleteProductTicketInfos(List<ProductTicketInfo> models);
        ProductTicketInfo GetProductTicketInfoById(int id);
        List<ProductTicketInfo> GetProductTicketInfoBypage(int pageIndex, int pageSize, string key, int status, List<int> CompletionStatuss, int staffId, out int totle);
        List<ProductTicketInfo> GetProductTicketInfoBypage(int pageIndex, int pageSize, ProductTicketInfo model, out int totle);
        bool ModifyProductTicketInfo(ProductTicketInfo model);
    }
}
