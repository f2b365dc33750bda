/*
 * Runs the access check for the order item list on every request; the first-load block is empty,
 * so the page renders with no server-side binding.
 */
using System;
using Common.Define;
using System.Data.SqlClient;
using System.Web;

namespace quaveria.admin.page.serviceOrder
{
    public partial class orderItem_list : BasePage
    {
        public bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);//权限校验
            if (!IsPostBack)
            {
            }
        }
    }
}
