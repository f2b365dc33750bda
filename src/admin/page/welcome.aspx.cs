/*
 * Welcome page. It derives from BasePage but calls no CheckRole, and on the first request it runs
 * Bind, whose try block is empty.
 */
using quaveria.Models;
using Common;
using Common.Define;
using Model;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace quaveria.admin.page
{
    public partial class welcome : BasePage
    {
        #region 页面事件

        /// <summary>
        /// 页面初始化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks skip Bind. Its catch would log the error and alert the user, but the empty
            // try gives it nothing to catch.
            if (!IsPostBack)
            {
                //绑定页面数据
                Bind();
            }
        }

        #endregion

        #region 私有方法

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


        #endregion

    }
}
