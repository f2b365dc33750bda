/*
 * Checks the caller's role for the brand promotion list page on every request and calls Bind on
 * first load; Bind's try block does no work, so only the role check runs here.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common.Define;
using Common.DbHelp;

namespace quaveria.admin.page.brandPromotion
{
    public partial class brandPromotion_list : BasePage
    {
        /// <summary>
        /// Passed to CheckRole; this page has no button handlers that read it.
        /// </summary>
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
        /// 绑定
        /// </summary>
        private void Bind()
        {
            // Any exception from work placed here would be logged and shown as a
            // page-initialisation error.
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
