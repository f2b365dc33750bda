// Stand-in replacing the NuGet package Swashbuckle.Core for the quaveria project (that package is not
// available here). Per-route message handlers answering swagger/docs/{apiVersion} and swagger/ui/...
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    /// <summary>swagger/docs/{apiVersion}: the Swagger 2.0 JSON document.</summary>
    internal class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly SwaggerGenerator generator;

        public SwaggerDocsHandler(SwaggerGenerator generator)
        {
            this.generator = generator;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            IHttpRouteData routeData = request.GetRouteData();
            // Unlike Swashbuckle, this stub serves one API version only, generator.Version; any
            // other apiVersion, or a request without route data, gets 404 without any error
            // detail.
            object apiVersion = routeData == null ? null : routeData.Values["apiVersion"];
            if (!string.Equals(apiVersion as string, generator.Version))
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request });
            }
            string json = generator.GetSwagger(request).ToString(Formatting.Indented);
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                RequestMessage = request,
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
        }
    }

    /// <summary>swagger/ui/{*assetPath}: a plain HTML page listing each path, method and summary.</summary>
    internal class SwaggerUiHandler : HttpMessageHandler
    {
        private readonly SwaggerGenerator generator;

        public SwaggerUiHandler(SwaggerGenerator generator)
        {
            this.generator = generator;
        }

        /// <summary>
        /// Unlike Swashbuckle, which serves the embedded swagger-ui files named by assetPath, this
        /// stub ignores assetPath and answers every swagger/ui request with the same generated HTML
        /// table.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            JObject swagger = generator.GetSwagger(request);
            var html = new StringBuilder();
            string title = HttpUtility.HtmlEncode((string)swagger["info"]["title"] + " " + (string)swagger["info"]["version"]);
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>").Append(title).Append("</title></head><body>\n");
            html.Append("<h1>").Append(title).Append("</h1>\n<table border=\"1\">\n<tr><th>Method</th><th>Path</th><th>Summary</th></tr>\n");
            foreach (JProperty path in ((JObject)swagger["paths"]).Properties())
            {
                foreach (JProperty operation in ((JObject)path.Value).Properties())
                {
                    html.Append("<tr><td>").Append(HttpUtility.HtmlEncode(operation.Name.ToUpperInvariant()))
                        .Append("</td><td>").Append(HttpUtility.HtmlEncode(path.Name))
                        .Append("</td><td>").Append(HttpUtility.HtmlEncode((string)operation.Value["summary"]))
                        .Append("</td></tr>\n");
                }
            }
            string docsUrl = ((string)swagger["basePath"]).TrimEnd('/') + "/swagger/docs/" + HttpUtility.UrlEncode(generator.Version);
            html.Append("</table>\n<p><a href=\"").Append(HttpUtility.HtmlAttributeEncode(docsUrl)).Append("\">Swagger JSON</a></p>\n</body></html>\n");
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                RequestMessage = request,
                Content = new StringContent(html.ToString(), Encoding.UTF8, "text/html")
            });
        }
    }
}
