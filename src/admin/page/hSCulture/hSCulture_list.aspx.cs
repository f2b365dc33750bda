/*
 * Edits a single wedding-culture record: the first Sys_HSCulture row returned. First load copies
 * that row into the controls, including three hidden fields that hold picture values. On submit,
 * the btnEdit permission is required. The handler then re-reads the row, overwrites it from the
 * controls, saves it through baseDao and shows a success or failure alert. There is no insert
 * path, so only an existing row is updated.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaveria.admin.page.hSCulture
{
    /// <summary>
    /// 功能描述：婚俗文化管理
    /// </summary>
    public class hSCulture_list : BasePage
    {
        protected HtmlHead Head1;
        protected HtmlForm hSCultureForm;
        protected HiddenField hfdhsPic1;
        protected HiddenField hfdhsPic2;
        protected HiddenField hfdhfPic;
        protected Button btnSubmit;

        BaseDao<Sys_HSCulture> baseDao = new BaseDao<Sys_HSCulture>();
        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            this.CheckRole(System.Web.HttpContext.Current.Request.FilePath, isCheck);
            // Runs only on first load, so a postback keeps the just-posted control values for the
            // click handler to read.
            if (!IsPostBack)
            {
                var query = db.Sys_HSCulture.FirstOrDefault();
                BindHelper.EntityBindingToControls(query, this.Page.Controls);
            }
        }
        #region 页面事件
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {

                #region 修改

                if (!isCheck || permission.buttonIds.Contains(ButtonPermission.btnEdit))
                {
                    // Fetched again because the row from first load is not kept between requests.
                    // FirstOrDefault with no ordering takes whichever row the database returns
                    // first.
                    var query = db.Sys_HSCulture.FirstOrDefault();
                    SetValue(query);
                    bool b = baseDao.Update(query);
                    if (b)
                    {
                        PageHelper.Alert("提示！", "更新成功！");
                    }
                    else
                    {
                        PageHelper.Alert("提示！", "更新失败！");
                    }
                }
                else
                {
                    PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.MissingPermission));
                }


                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                PageHelper.Alert("错误！", "更新失败，请重试！");
            }
        }

        private void SetValue(Sys_HSCulture hSCulture)
        {
            // Copies control values onto the entity's matching properties.
            BindHelper.EntityGetFromControls(hSCulture, this.Page.Controls);
        }
        #endregion
    }
}
