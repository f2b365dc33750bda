/*
 * Edits the single Sys_BaseSet settings row: on first load the first row is bound into the text
 * boxes and hidden fields, and on submit it is read again, filled from those controls and updated.
 * Saving needs the save button in this page's permission unless isCheck is false. A false Update
 * result, a denial and an exception each produce a different alert, and only the exception is
 * logged.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Common.Define;
using Common.DbHelp;
using Model;
using Common.Class;
using System.Security.Cryptography;
using Common.API;

namespace quaveria.admin.page.baseSet
{
    public partial class baseSet_list : BasePage
    {

        BaseDao<Sys_BaseSet> baseDao = new BaseDao<Sys_BaseSet>();
        /// <summary>
        /// When false, the save-button check is skipped; CheckRole also receives it on each
        /// request.
        /// </summary>
        bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {
               
                // Uses the first row only, so every submission updates that same record.
                Sys_BaseSet b = db.Sys_BaseSet.FirstOrDefault();
                BindHelper.EntityBindingToControls(b, this.Page.Controls);
               
            } 
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                if (isCheck == false || permission.buttonIds.Contains(EnumButton.保存.ToString()))
                {
                    // The row is reloaded because fields set in Page_Load are gone by the
                    // postback.
                    Sys_BaseSet b = db.Sys_BaseSet.FirstOrDefault();
                    SetValue(b);
                    bool result = baseDao.Update(b);
                    if (result)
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
                    PageHelper.Alert("提示！", StatusCodeEnum.无权限.GetEnumText());
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "更新失败，请重试！");
            }

        }

        private void SetValue(Sys_BaseSet baseSet)
        {
           
            // Posted control values replace the loaded entity's matching properties before Update
            // runs.
            BindHelper.EntityGetFromControls(baseSet, this.Page.Controls);
            
        }
    }
}
