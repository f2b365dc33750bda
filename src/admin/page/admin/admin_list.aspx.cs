/*
 * Code-behind for the admin list page: it checks the list permission on every load and, on first
 * load, fills the role filter with all roles headed by a "--不限--" item of value 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Model;
using Common;
using Common.Define;
using Configure = Common.Define.Configure;

namespace quaveria.admin.page.admin
{
    public partial class admin_list : BasePage
    {
        protected BaseDao<Sys_Role> baseDao = new BaseDao<Sys_Role>();

        public bool isCheck = true;//对该菜单进行权限判定, true判定， false不判定

        protected void Page_Load(object sender, EventArgs e)
        {
            // CheckRole ends the response when the role lacks the list code.
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {

                // Bound only on first load, so the selected role survives postbacks.
                Bind();
            }

        }

        public void Bind()
        {
            List<Sys_Role> roleList = baseDao.GetListBySql("select * from Sys_Role");
            ddlRoleId.DataSource = roleList;
            BasePage.ddlBind(ddlRoleId, "roleName", "id", Configure.ChooseItem.不限.ToString());
        }
    }
}
