// Stand-in replacing the NuGet package Swashbuckle.Core for the quaveria project (that package is not
// available here). Builds the Swagger 2.0 document from Web API's ApiExplorer and the XML comments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    /// <summary>
    /// Builds the Swagger 2.0 document from ApiExplorer and the XML comment files, which each
    /// GetSwagger call loads again. Unlike Swashbuckle, it writes no definitions. A body parameter
    /// gets only an object schema titled with its type name, and every operation gets a single 200
    /// response with no schema.
    /// </summary>
    internal class SwaggerGenerator
    {
        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerDocsConfig docsConfig;

        public SwaggerGenerator(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            this.httpConfig = httpConfig;
            this.docsConfig = docsConfig;
        }

        public string Version { get { return docsConfig.Version; } }

        public JObject GetSwagger(HttpRequestMessage request)
        {
            Dictionary<string, XElement> comments = LoadXmlComments();
            var paths = new JObject();
            foreach (ApiDescription api in httpConfig.Services.GetApiExplorer().ApiDescriptions)
            {
                string path = "/" + api.RelativePath.Split('?')[0];
                var pathItem = (JObject)paths[path];
                if (pathItem == null)
                {
                    pathItem = new JObject();
                    paths[path] = pathItem;
                }
                string method = api.HttpMethod.Method.ToLowerInvariant();
                // Where two actions share a path and method, Swashbuckle stops with an error
                // unless its configuration resolves the conflict. Here the first in ApiExplorer
                // order is kept and the others are left out.
                if (pathItem[method] != null) continue; // first action wins for one path and method
                pathItem[method] = CreateOperation(api, comments);
            }
            string virtualRoot = request.GetRequestContext()?.VirtualPathRoot ?? "/";
            return new JObject(
                new JProperty("swagger", "2.0"),
                new JProperty("info", new JObject(new JProperty("version", docsConfig.Version), new JProperty("title", docsConfig.Title))),
                new JProperty("host", request.RequestUri.Authority),
                new JProperty("basePath", virtualRoot),
                new JProperty("schemes", new JArray(request.RequestUri.Scheme)),
                new JProperty("paths", paths));
        }

        private static JObject CreateOperation(ApiDescription api, Dictionary<string, XElement> comments)
        {
            XElement member = null;
            var reflected = api.ActionDescriptor as ReflectedHttpActionDescriptor;
            if (reflected != null) comments.TryGetValue(Swagger.Net.XmlDocNames.DocName(reflected.MethodInfo), out member);
            string summary = Text(member == null ? null : member.Element("summary"));

            var parameters = new JArray();
            foreach (ApiParameterDescription parameter in api.ParameterDescriptions)
            {
                XElement paramComment = member == null ? null
                    : member.Elements("param").FirstOrDefault(p => (string)p.Attribute("name") == parameter.Name);
                Type type = parameter.ParameterDescriptor == null ? typeof(string) : parameter.ParameterDescriptor.ParameterType;
                bool required = parameter.ParameterDescriptor == null || !parameter.ParameterDescriptor.IsOptional;
                var item = new JObject(new JProperty("name", parameter.Name));
                if (parameter.Source == ApiParameterSource.FromBody)
                {
                    item["in"] = "body";
                    item["schema"] = new JObject(new JProperty("type", "object"), new JProperty("title", type.Name));
                }
                else
                {
                    bool inPath = api.Route.RouteTemplate.Contains("{" + parameter.Name + "}");
                    item["in"] = inPath ? "path" : "query";
                    // Only the JSON type is written here, with none of the formats such as int32
                    // or date-time that Swashbuckle adds.
                    item["type"] = JsonType(type);
                    required = required || inPath;
                }
                item["required"] = required;
                string description = Text(paramComment);
                if (description != null) item["description"] = description;
                parameters.Add(item);
            }

            var operation = new JObject(
                new JProperty("tags", new JArray(api.ActionDescriptor.ControllerDescriptor.ControllerName)),
                new JProperty("operationId", api.ActionDescriptor.ControllerDescriptor.ControllerName + "_" + api.ActionDescriptor.ActionName));
            if (summary != null) operation["summary"] = summary;
            operation["consumes"] = new JArray(api.SupportedRequestBodyFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct());
            operation["produces"] = new JArray(api.SupportedResponseFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct());
            operation["parameters"] = parameters;
            operation["responses"] = new JObject(new JProperty("200", new JObject(new JProperty("description", "OK"))));
            return operation;
        }

        private static string JsonType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool)) return "boolean";
            if (type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long)) return "integer";
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal)) return "number";
            return "string";
        }

        /// <summary>All &lt;member&gt; elements of the configured XML documentation files, by name.</summary>
        private Dictionary<string, XElement> LoadXmlComments()
        {
            var members = new Dictionary<string, XElement>();
            foreach (string configuredPath in docsConfig.XmlCommentsPaths)
            {
                // The path may be built with Windows separators ("{0}\bin\{1}.XML").
                string path = configuredPath.Replace('\\', Path.DirectorySeparatorChar);
                foreach (XElement member in XDocument.Load(path).Descendants("member"))
                {
                    var name = (string)member.Attribute("name");
                    if (name != null) members[name] = member;
                }
            }
            return members;
        }

        private static string Text(XElement element)
        {
            return element == null ? null : Regex.Replace(element.Value, @"\s+", " ").Trim();
        }
    }
}
