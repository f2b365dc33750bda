// Stand-in replacing the NuGet package Microsoft.AspNet.WebApi.Cors for the quaveria project
// (that package is not available here). Only what quaveria uses: config.EnableCors().
using System.Web.Http.Cors;

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        /// <summary>Turns on CORS for controllers carrying <see cref="EnableCorsAttribute"/>.</summary>
        public static void EnableCors(this HttpConfiguration httpConfiguration)
        {
            if (httpConfiguration == null) throw new ArgumentNullException("httpConfiguration");
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(httpConfiguration));
        }
    }
}
