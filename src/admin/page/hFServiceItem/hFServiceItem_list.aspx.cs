/*
 * Admin page for wedding-room service items. Its server side runs the role check for the page path
 * on every request and calls Bind only on first load.
 */
using Common.Define;
using System;
using System.Web.UI.HtmlControls;

namespace quaveria.admin.page.hFServiceItem
{
    /// <summary>
    /// 功能描述：婚房预约项管理
    /// </summary>
    public class hFServiceItem_list : BasePage
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;

        public bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, before any event handler.
            this.CheckRole(System.Web.HttpContext.Current.Request.FilePath, isCheck);


            if (!IsPostBack)
            {
                Bind();
            }
        }

        #region 页面方法
        /// <summary>
        /// 数据绑定
        /// </summary>
        private void Bind()
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        #endregion
    }
}
