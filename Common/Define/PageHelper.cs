using System;
using System.Web;
using System.Web.UI;

namespace Common.Define
{
    /// <summary>Client scripts for the page that handles the current request.</summary>
    public static class PageHelper
    {
        public static void Alert(string title, string message)
        {
            StartScript("alert(" + HttpUtility.JavaScriptStringEncode(title + ":" + message, true) + ");");
        }

        /// <summary>Runs the script when the page (or its partial postback) has loaded.</summary>
        public static void StartScript(string js)
        {
            var page = HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
            if (page == null) return;
            var key = Guid.NewGuid().ToString();
            // through the ScriptManager when the page has one (partial postbacks); Mono's ScriptManager drops it otherwise
            if (ScriptManager.GetCurrent(page) != null) ScriptManager.RegisterStartupScript(page, typeof(PageHelper), key, js, true);
            else page.ClientScript.RegisterStartupScript(typeof(PageHelper), key, js, true);
        }
    }
}
