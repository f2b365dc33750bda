/*
 * Sets up Web API for the app: CORS, a global timing filter, a route that names the action, and
 * JSON as the default format with a query-string switch.
 */
using System.Web;
using System.Web.Http;
using System.Net.Http.Formatting;

namespace quaveria
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.EnableCors();

            config.Filters.Add(new Filters.TimingActionFilter());
            // Web API 路由
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
            //将xml转换为json。
            //去除XML输出
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
            //设置输出类型通过json/querystring参数进行控制
           
            GlobalConfiguration.Configuration.Formatters.JsonFormatter.MediaTypeMappings.Add(new QueryStringMapping("datatype", "json", "application/json"));
            // Clearing XML's supported media types stops Accept headers from choosing XML, while
            // these mappings pick JSON or XML from ?datatype=json or ?datatype=xml.
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.MediaTypeMappings.Add(new QueryStringMapping("datatype", "xml", "application/xml"));
        }
    }
}
