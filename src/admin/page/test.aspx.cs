/*
 * Derives from Page rather than BasePage, and its Page_Load is empty, so the page calls no
 * CheckRole and binds nothing.
 */
using quaveria.Models;
using Common;
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaveria.admin.page
{
    public partial class test : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

    }
}
