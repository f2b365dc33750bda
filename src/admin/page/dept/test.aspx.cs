/*
 * Page with an empty Page_Load that derives from Page, not BasePage, and calls no CheckRole.
 */
using Common.Define;
using Common.DbHelp;
using Model;
using System;
using System.Web.UI;

namespace quaveria.admin.page.dept
{
    public partial class test : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
