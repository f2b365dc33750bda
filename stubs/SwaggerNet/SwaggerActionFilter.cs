// Stand-in replacing the NuGet package Swagger.Net for the quaveria project (that package is not
// available here). For requests routed through the "SwaggerApi" route (route value "raw" present),
// answers with a JSON description of the controller's actions instead of running the action.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Swagger.Net
{
    public class SwaggerActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var routeValues = actionContext.ControllerContext.RouteData.Values;
            if (!routeValues.ContainsKey("raw"))
            {
                return;
            }
            string controllerName = actionContext.ControllerContext.ControllerDescriptor.ControllerName;
            HttpRequestMessage request = actionContext.Request;
            var apis = new JArray();
            foreach (ApiDescription api in actionContext.ControllerContext.Configuration.Services.GetApiExplorer().ApiDescriptions
                .Where(a => string.Equals(a.ActionDescriptor.ControllerDescriptor.ControllerName, controllerName, StringComparison.OrdinalIgnoreCase))
                .Where(a => !a.Route.Defaults.ContainsKey("raw")))
            {
                apis.Add(Describe(api));
            }
            var description = new JObject(
                new JProperty("swaggerVersion", "1.2"),
                new JProperty("basePath", request.RequestUri.GetLeftPart(UriPartial.Authority) + (request.GetRequestContext()?.VirtualPathRoot ?? "/").TrimEnd('/')),
                new JProperty("resourcePath", "/" + controllerName),
                new JProperty("apis", apis));
            actionContext.Response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                RequestMessage = request,
                Content = new StringContent(description.ToString(Formatting.None), Encoding.UTF8, "application/json")
            };
        }

        private static JObject Describe(ApiDescription api)
        {
            var parameters = new JArray(api.ParameterDescriptions.Select(p => new JObject(
                new JProperty("name", p.Name),
                new JProperty("description", p.Documentation),
                new JProperty("dataType", TypeName(p.ParameterDescriptor == null ? null : p.ParameterDescriptor.ParameterType)),
                new JProperty("required", p.ParameterDescriptor != null && !p.ParameterDescriptor.IsOptional),
                new JProperty("paramType", ParamType(p, api)))));
            var operation = new JObject(
                new JProperty("httpMethod", api.HttpMethod.Method),
                new JProperty("nickname", api.ActionDescriptor.ActionName),
                new JProperty("summary", api.Documentation),
                new JProperty("responseClass", TypeName(api.ResponseDescription.ResponseType ?? api.ResponseDescription.DeclaredType)),
                new JProperty("parameters", parameters));
            return new JObject(
                new JProperty("path", "/" + api.RelativePath),
                new JProperty("description", api.Documentation),
                new JProperty("operations", new JArray(operation)));
        }

        private static string ParamType(ApiParameterDescription parameter, ApiDescription api)
        {
            if (parameter.Source == ApiParameterSource.FromBody) return "body";
            return api.Route.RouteTemplate.Contains("{" + parameter.Name + "}") ? "path" : "query";
        }

        private static string TypeName(Type type)
        {
            if (type == null) return null;
            if (!type.IsGenericType) return type.Name;
            return type.Name.Substring(0, type.Name.IndexOf('`')) + "[" + string.Join(",", type.GetGenericArguments().Select(TypeName)) + "]";
        }
    }
}
