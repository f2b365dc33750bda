/*
 * Prepares the filters for the operation log list. Page_Load runs the role check each request and
 * Bind only on first load. Bind fills the operator-type dropdown from the OperatorType enum and
 * the operator dropdown from Sys_Admin, each topped by a 全部 item. The operator list depends on the
 * logged-in admin's id from sessionModel. Any exception is logged and shown as an alert.
 */
using Common;
using Common.Define;
using Common.Define.Configure;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaveria.admin.page.operLog
{
    public partial class operLog_list : BasePage
    {
        BaseDao<Sys_OperLog> baseDao = new BaseDao<Sys_OperLog>();
        BaseDao<Sys_Admin> adminBaseDao = new BaseDao<Sys_Admin>();

        public bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 页面绑定数据
        /// </summary>
        private void Bind()
        {
            try
            {

                int id = sessionModel.id;

                ddlOperatorType.DataSource = ListTypeForEnum<OperatorType>();
                ddlBind(ddlOperatorType, "text", "value", ChooseItem.全部.ToString());

                List<Sys_Admin> adminlist;
                // The admin whose id is 1 sees every admin in the operator filter, including
                // itself.
                if (id == 1)
                {
                    adminlist = adminBaseDao.GetListBySql("select * from Sys_Admin");
                    ddlOperator.DataSource = adminlist;
                    ddlBind(ddlOperator, "adminName", "id", ChooseItem.全部.ToString());

                }
                else
                {
                    // With no wildcard, LIKE '1' matches only an id whose text is exactly "1", so
                    // ids such as 10 or 21 stay in the list and only admin 1 is hidden from
                    // everyone else.
                    adminlist = adminBaseDao.GetListBySql("select * from Sys_Admin where id not like '1'");

                    ddlOperator.DataSource = adminlist;
                    ddlBind(ddlOperator, "adminName", "id", ChooseItem.全部.ToString());

                }
               



            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        
    }
}
