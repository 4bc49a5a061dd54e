using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface ICustomerService
    {
        bool AddCustomerInfo(CustomerInfo model);
        bool DeleteCustomerInfo(List<CustomerInfo> models);
        CustomerInfo GetCustomerInfoByNo(string no);
        CustomerInfo GetCustomerInfoById(int id);
        IEnumerable<CustomerInfo> GetCustomerInfosByPage(int pageIndex, int pageSize, string key, out int totle);
        bool IsHaveCustomer(string no);
        bool ModyfyCustomerInfo(CustomerInfo model);
        IEnumerable<CustomerInfo> QueryCustomerInfosByPage(int pageIndex, int pageSize, CustomerInfo model, out int totle);
        IEnumerable<CustomerInfo> GetAllCustomerInfos();
    }
}
