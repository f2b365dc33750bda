/*
 * Compares the served Swagger description with the API controllers found by reflection in
 * WebApiConfig's assembly. The set of paths must equal the set of actions, each with a non-empty
 * POST summary. It also checks one known summary and that the UI page lists that path.
 */
using System.Linq;
using System.Reflection;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace quaveria.Tests
{
    /// <summary>The API description that the Swagger start-up code serves.</summary>
    public class SwaggerTests
    {
        [Fact]
        public void DescriptionListsEveryActionWithItsSummary()
        {
            var site = new Site();
            var paths = (JObject)JObject.Parse(site.Get("/swagger/docs/v1"))["paths"];
            // Builds /api/{controller}/{action} from each controller name without "Controller";
            // DeclaredOnly leaves out members inherited from ApiController.
            var actions = typeof(WebApiConfig).Assembly.GetTypes().Where(t => typeof(ApiController).IsAssignableFrom(t))
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Select(m => "/api/" + t.Name.Replace("Controller", "") + "/" + m.Name)).ToList();
            // Both sides are sorted, so order is ignored but a missing or extra path fails.
            Assert.Equal(actions.OrderBy(a => a), paths.Properties().Select(p => p.Name).OrderBy(a => a));
            Assert.All(paths.Properties(), p => Assert.False(string.IsNullOrEmpty((string)p.Value["post"]["summary"])));
            Assert.Equal("下单", (string)paths["/api/XiHu/CreateOrderRange"]["post"]["summary"]);
            Assert.Contains("/api/XiHu/CreateOrderRange", site.Get("/swagger/ui/index"));
        }
    }
}
