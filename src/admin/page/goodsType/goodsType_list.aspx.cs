/*
 * Checks the caller's role for this page path on every request and calls Bind only on the first,
 * non-postback load. Any exception there is logged and shown as an initialization alert.
 */
using System;
using System.Web;
using System.Web.UI;
using Common;
using Common.Define;

namespace quaveria.admin.page.goodsType
{
    public partial class goodsType_list : BasePage
    {
        public bool isCheck = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before the postback test, so postbacks are role-checked as well.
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
