// Stand-in replacing the NuGet package Microsoft.AspNet.WebApi.Cors for the quaveria project
// (that package is not available here). Only what quaveria uses: [EnableCors(origins, headers, methods)].
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Http.Cors
{
    /// <summary>Allows cross-origin requests to the controller (or action) it is put on.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : Attribute
    {
        /// <param name="origins">Comma-separated allowed origins, or "*".</param>
        /// <param name="headers">Comma-separated allowed request headers, or "*".</param>
        /// <param name="methods">Comma-separated allowed HTTP methods, or "*".</param>
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = Split(origins);
            Headers = Split(headers);
            Methods = Split(methods);
        }

        public IList<string> Origins { get; private set; }
        public IList<string> Headers { get; private set; }
        public IList<string> Methods { get; private set; }

        private static IList<string> Split(string value)
        {
            return (value ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        internal static bool Allows(IList<string> allowed, string value)
        {
            return allowed.Contains("*") || allowed.Any(a => string.Equals(a, value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The Access-Control-Allow-Origin value for this origin, or null if it is not allowed.</summary>
        internal string AllowOriginValue(string origin)
        {
            if (Origins.Contains("*")) return "*";
            return Allows(Origins, origin) ? origin : null;
        }
    }
}
