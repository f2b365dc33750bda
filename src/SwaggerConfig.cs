/*
 * Turns on Swashbuckle for the global Web API configuration before application start. It describes
 * a single API version, v1, titled quaveria, and reads operation docs from the compiled XML
 * comment file.
 */
using System;
using System.Web;
using System.Web.Http;
using Swashbuckle.Application;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(quaveria.SwaggerConfig), "Register")]

namespace quaveria
{
    /// <summary>
    /// Swagger配置接口
    /// </summary>
    public class SwaggerConfig
    {
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;
            GlobalConfiguration.Configuration.EnableSwagger(config => {

                config.SingleApiVersion("v1", "quaveria");
                config.IncludeXmlComments(GetXmlCommentsPath(thisAssembly.GetName().Name));
            }).EnableSwaggerUi(c =>
            {
               
            });

        }
        protected static string GetXmlCommentsPath(string name)
        {
            // For the assembly name quaveria this yields {BaseDirectory}\bin\quaveria.XML, where
            // the name comes from the assembly that holds SwaggerConfig.
            return string.Format(@"{0}\bin\{1}.XML", AppDomain.CurrentDomain.BaseDirectory, name);
        }


    }
}
