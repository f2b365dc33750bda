// Stand-in replacing the NuGet package Swashbuckle.Core for the quaveria project (that package is not
// available here). Only what quaveria's SwaggerConfig calls: EnableSwagger(...).EnableSwaggerUi(...).
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        /// <summary>Maps swagger/docs/{apiVersion}, which answers with the Swagger 2.0 document of the Web API.</summary>
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
        {
            var docsConfig = new SwaggerDocsConfig();
            if (configure != null) configure(docsConfig);
            var generator = new SwaggerGenerator(httpConfig, docsConfig);
            httpConfig.Routes.MapHttpRoute(
                name: "swagger_docs",
                routeTemplate: "swagger/docs/{apiVersion}",
                defaults: null,
                constraints: null,
                handler: new SwaggerDocsHandler(generator));
            return new SwaggerEnabledConfiguration(httpConfig, generator);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerGenerator generator;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerGenerator generator)
        {
            this.httpConfig = httpConfig;
            this.generator = generator;
        }

        /// <summary>Maps swagger/ui/{*assetPath}, a plain HTML page listing the documented operations.</summary>
        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
        {
            if (configure != null) configure(new SwaggerUiConfig());
            httpConfig.Routes.MapHttpRoute(
                name: "swagger_ui",
                routeTemplate: "swagger/ui/{*assetPath}",
                defaults: null,
                constraints: null,
                handler: new SwaggerUiHandler(generator));
        }
    }

    public class SwaggerDocsConfig
    {
        internal string Version { get; private set; }
        internal string Title { get; private set; }
        internal List<string> XmlCommentsPaths { get; private set; }

        public SwaggerDocsConfig()
        {
            Version = "v1";
            Title = "API";
            XmlCommentsPaths = new List<string>();
        }

        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }

        /// <summary>Adds a C# XML documentation file whose summaries describe the operations.</summary>
        public void IncludeXmlComments(string filePath)
        {
            XmlCommentsPaths.Add(filePath);
        }
    }

    /// <summary>Options of the UI page; quaveria sets none.</summary>
    public class SwaggerUiConfig
    {
    }
}
