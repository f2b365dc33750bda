/*
 * Runs once at application start: registers the Web API configuration through
 * WebApiConfig.Register, then loads log4net settings from XML configuration.
 */
using Common.API;
using System.Web.Http;

namespace quaveria
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            log4net.Config.XmlConfigurator.Configure();
        }
    }
}
