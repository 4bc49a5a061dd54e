/*
 * Runs WebApiConfig.Register once when the ASP.NET application starts.
 */
using System.Web;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.WebApi
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
