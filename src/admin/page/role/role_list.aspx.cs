/*
 * Checks the current user's access to the role list page on every load; the code-behind does
 * nothing else.
 */
using System;
using Common.Define;
using System.Web;

namespace quaveria.admin.page.role
{
    public partial class role_list : BasePage
    {
        public bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);//权限校验
        }
    }
}
