/*
 * Runs the role check for the department list page on every request and calls Bind on first load;
 * Bind's try block is empty, so nothing else happens on the server.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common.Define;
using Common.DbHelp;

namespace quaveria.admin.page.dept
{
    public partial class dept_list : BasePage
    {
        /// <summary>
        /// Passed to CheckRole; nothing else on this page reads it.
        /// </summary>
        public bool isCheck = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath,isCheck);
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
            // Errors raised by code placed here would be logged and reported as an initialisation
            // failure.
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
