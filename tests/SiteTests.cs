using Xunit;

namespace quaveria.Tests
{
    /// <summary>The site starts under Mono and answers (build and start).</summary>
    public class SiteTests
    {
        [Fact]
        public void LoginFormRenders()
        {
            string html = new Site().Get("/admin/page/login.aspx");
            Assert.Contains("id=\"loginForm\"", html);
            Assert.Contains("name=\"txtPassword\"", html);
            Assert.Contains("__VIEWSTATE", html);
        }

        [Fact]
        public void ApiAnswersWithTheEnvelope()
        {
            var answer = new Site().Api("Index/GetIndex", new { });
            Assert.Equal(200, (int)answer["statusCode"]);
            Assert.NotNull(answer["info"]);
            Assert.Equal("江苏省", (string)answer["body"]["pca"]["prov"]);
        }
    }
}
