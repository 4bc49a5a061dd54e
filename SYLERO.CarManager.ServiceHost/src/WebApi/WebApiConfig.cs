/*
 * Performs one-time startup work. It creates the service instances, starts the socket server on
 * the configured port plus one, maps attribute and conventional routes, and then loads staff,
 * customer, factory, device-type and project lists into Session.Instance. An exception from the
 * port lookup, the socket start or any of the loads stops the remaining steps.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Service;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Web;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.WebApi
{
    public static class WebApiConfig
    {
        private static IStaffService _staffService = null;
        private static ICustomerService _customerService = null;
        private static IDeviceService _deviceService = null;
        private static IFactoryService _factoryService = null;
        private static IProjectService _projectService = null;
        private static IUserInfoService _userInfoService = null;
        private static IStockService _stockService = null;
        public static void Register(HttpConfiguration config)
        {
            _staffService = new StaffService();
            _customerService = new CustomerService();
            _deviceService = new DeviceService();
            _factoryService = new FactoryService();
            _projectService = new ProjectService();
            _userInfoService = new UserInfoService();
            _stockService = new StockService();

            // The Port config value is parsed with int.Parse, so a missing or non-numeric value
            // throws. For example, Port "8080" starts the socket server on 8081 at the address
            // chosen by GetAddressIP.
            SocketServerHelper.Instance.StartSocket(GetAddressIP(),int.Parse(CommonHelper.Instance.GetServiceConfig("Port"))+1);

            // Web API 路由
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
            // ToList turns each service result into a list once, so the session holds lists loaded
            // at startup.
            Session.Instance.AllStaffOInfos = _staffService.GetAllStaffInfos().ToList();
            Session.Instance.AllCustomerInfos = _customerService.GetAllCustomerInfos().ToList();
            Session.Instance.AllFactoryInfos = _factoryService.GetAllFactoryInfos().ToList();
            Session.Instance.AllDeviceTypes = _deviceService.GetAllDeviceTypes().ToList();
            Session.Instance.AllProjectInfos = _projectService.GetAllProjectInfos().ToList();
        }
        /// <summary>
        /// Keeps the last InterNetwork (IPv4) entry in the host's address list, each match
        /// overwriting the one before; it returns an empty string if the host has no IPv4 address.
        /// </summary>
        private static string GetAddressIP()
        {
            string AddressIP = string.Empty;
            foreach (IPAddress _IPAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (_IPAddress.AddressFamily.ToString() == "InterNetwork")
                {
                    AddressIP = _IPAddress.ToString();
                }
            }
            return AddressIP;
        }
       
    }
}
