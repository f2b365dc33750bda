/*
 * Registers Swagger.Net through WebActivatorEx hooks. PreStart runs before Application_Start and
 * adds a documentation route. PostStart runs after Application_Start and adds the Swagger action
 * filter and an XML-comment documentation provider to the global Web API configuration.
 */
using Swagger.Net;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Routing;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(quaveria.App_Start.SwaggerNet), "PreStart")]
[assembly: WebActivatorEx.PostApplicationStartMethod(typeof(quaveria.App_Start.SwaggerNet), "PostStart")]

namespace quaveria.App_Start
{
    public static class SwaggerNet
    {
        public static void PreStart()
        {
            // Added to RouteTable.Routes, so a URL such as api/docs/Values matches, with raw=true
            // supplied as a default route value.
            RouteTable.Routes.MapHttpRoute(
                name: "SwaggerApi",
                routeTemplate: "api/docs/{controller}",
                defaults: new { raw = true });
        }

        public static void PostStart()
        {
            var config = GlobalConfiguration.Configuration;

            // Enable Swagger UI to activate support for Swagger.Net specific metadata
            config.Filters.Add(new SwaggerActionFilter());


            // Optionally include XML sample from XML code comments
            try
            {
                // MapPath resolves ~/bin/quaveria.XML through HttpContext.Current. A
                // FileNotFoundException raised while building the provider is rethrown as an
                // exception that explains how to produce that file.
                config.Services.Replace(typeof(System.Web.Http.Description.IDocumentationProvider),
                    new XmlCommentDocumentationProvider(HttpContext.Current.Server.MapPath("~/bin/quaveria.XML")));
            }
            catch (System.IO.FileNotFoundException)
            {
                throw new Exception(@"Please enable ""XML documentation file"" in project properties with default (bin\quaveria.XML) value or edit value in App_Start\SwaggerNet.cs");
            }
 
        }
    }
}
