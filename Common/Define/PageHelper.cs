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
            ScriptManager.RegisterStartupScript(page, typeof(PageHelper), Guid.NewGuid().ToString(), js, true);
        }
    }
}
