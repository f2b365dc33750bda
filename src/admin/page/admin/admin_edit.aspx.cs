/*
 * Code-behind for the page that adds or edits an administrator. Page_Load checks permission, then
 * reads editId from the query string. On first load it fills the role dropdown and, when editing,
 * copies the stored admin into the controls. On submit it looks up an admin with the entered name
 * to keep names unique, checks the add or modify permission, fills the entity through SetValue and
 * saves it. It then writes an operation log (with a before-copy for edits) and redirects to the
 * list page, keeping the query string.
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
using Common.API;

namespace quaveria.admin.page.admin
{
    public partial class admin_edit : BasePage
    {
        BaseDao<Sys_Admin> baseDao = new BaseDao<Sys_Admin>();
        BaseDao<Sys_Role> roleBaseDao = new BaseDao<Sys_Role>();
        private int editId = 0;//为0可进入添加页面，其他进入修改页面

        /// <summary>
        /// Passed to CheckRole; false grants every operation and also skips the button checks in
        /// btnSubmit_Click.
        /// </summary>
        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {

            // Runs before editId is read and before Bind; CheckRole may end the response here.
            CheckRole(HttpContext.Current.Request.FilePath, this.isCheck);

            // This sits outside any try, so a non-numeric editId makes Convert.ToInt32 throw a
            // FormatException.
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            if (!IsPostBack)
            {
                // Only on first load, so posted control values are not replaced by rebinding.
                Bind();
            }
        }

        //数据初始化
        private void Bind()
        {
            try
            {
                // DataSource must be set before ddlBind, which calls DataBind.
                List<Sys_Role> roleList = roleBaseDao.GetListBySql("select * from Sys_Role");
                ddlRoleId.DataSource = roleList;
                BasePage.ddlBind(ddlRoleId, "roleName", "id", Configure.ChooseItem.请选择.ToString());

                if (editId != 0)
                {
                    Sys_Admin admin = baseDao.GetById(editId);
                    BindHelper.EntityBindingToControls(admin, this.Page.Controls);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Sys_Admin temp = new Sys_Admin();
                temp.adminName = txtAdminName.Text.Trim();
                // Query by example with only adminName set; a non-null model means some admin
                // already has that name.
                Sys_Admin model = baseDao.GetEntityByQuery(temp);
                
                Sys_Admin admin = null;
                if (editId == 0)
                {
                    if (!isCheck || permission.buttonIds.Contains(Configure.OperatorType.添加.GetHashCode().ToString()))
                    {
                        if (model == null)
                        {
                            admin = new Sys_Admin();
                            SetValue(admin);
                            bool result = baseDao.Insert(admin);
                            if (result)
                            {
                                SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "管理员编辑页面", Configure.OperatorType.添加.GetHashCode(), admin);
                                string query = HttpContext.Current.Request.Url.Query;
                                // Passing false skips Response.End, so no ThreadAbortException
                                // reaches the catch below.
                                Response.Redirect("admin_list.aspx" + query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "名称已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.您没有权限执行该操作.GetEnumText());
                    }
                }
                else
                {
                    if (!isCheck || permission.buttonIds.Contains(Configure.OperatorType.修改.GetHashCode().ToString()))
                    {
                        admin = baseDao.GetById(editId);
                        // Saving is allowed when no admin has the name, or when the admin being
                        // edited already has it, e.g. saving "a" unchanged as "a".
                        if (model == null || (model != null && admin.adminName == txtAdminName.Text.Trim()))//可以保持原样
                        {
                            // Copied before SetValue changes admin, so the log receives both old
                            // and new values.
                            Sys_Admin old = BindHelper.CloneV2<Sys_Admin, Sys_Admin>.Trans(admin);
                            SetValue(admin);

                            bool result = baseDao.Update(admin);
                            if (result)
                            {
                                SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "管理员编辑页面", Configure.OperatorType.修改.GetHashCode(), admin, old);
                                string query = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("admin_list.aspx" + query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "名称已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.您没有权限执行该操作.GetEnumText());
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        private void SetValue(Sys_Admin admin)
        {
            // The stored password is kept before the controls are copied into the entity.
            string password = admin.password;
            BindHelper.EntityGetFromControls(admin, this.Page.Controls);
            //修改时密码框留空则保留原密码
            admin.password = editId != 0 && txtPassword.Text.Trim() == "" ? password : EncryPassword.Encrypt(txtPassword.Text.Trim());
        }

    }

   
}
