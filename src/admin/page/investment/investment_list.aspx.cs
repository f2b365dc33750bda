/*
 * Runs the role check with the page path on every request, then calls Bind only on the first,
 * non-postback load; an exception in Bind is logged and shown as an alert.
 */
using quaveria.admin.page;
using Common;
using Common.Define;
using Common.Define.Configure;
using Model;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MelsaVex.Util;
using System.Data.SqlClient;
using Common.Class;

namespace quaveria.admin.page.investment
{
    public partial class investment_list : BasePage
    {
        /// <summary>
        /// Passed to CheckRole as its second argument on each load.
        /// </summary>
        private bool isCheck = true;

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

                
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
