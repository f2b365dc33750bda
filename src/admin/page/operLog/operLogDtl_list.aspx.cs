/*
 * Page_Load only passes the request path and isCheck to CheckRole on every request; the class does
 * nothing else.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaveria.admin.page.operLog
{
    public partial class operLogDtl_list : BasePage
    {
        public bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);

        }
    }
}
