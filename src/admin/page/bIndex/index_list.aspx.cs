/*
 * Loads the first Sys_Index row into the page's controls on first load and, on submit, reads the
 * controls back into a fresh copy of that row and updates it. Both directions go through
 * BindHelper, so the fields that get edited are set by how controls line up with the entity.
 * Saving needs the save button in the page permission unless isCheck is false. Results, denials
 * and exceptions are all reported with an alert, and exceptions are also logged.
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
using Common.API;

namespace quaveria.admin.page.bIndex
{
    public partial class index_list : BasePage
    {

        BaseDao<Sys_Index> baseDao = new BaseDao<Sys_Index>();
        /// <summary>
        /// When false, the save-button check in btnSubmit_Click is bypassed; it is also passed to
        /// CheckRole on every load.
        /// </summary>
        bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            if (!IsPostBack)
            {
               
                // Only the first row is used, so this page edits a single shared record.
                Sys_Index b = db.Sys_Index.FirstOrDefault();
                BindHelper.EntityBindingToControls(b, this.Page.Controls);
               
            } 
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                if (isCheck == false || permission.buttonIds.Contains(EnumButton.保存.ToString()))
                {
                    // The row is read again here because instance fields are rebuilt on each
                    // request and do not carry the Page_Load copy over.
                    Sys_Index b = db.Sys_Index.FirstOrDefault();
                    SetValue(b);
                    // A false result and an exception give different alerts, so a failed update is
                    // not always logged.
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

        private void SetValue(Sys_Index index)
        {
           
            // Copies posted control values onto the entity that was just loaded, overwriting its
            // matching fields.
            BindHelper.EntityGetFromControls(index, this.Page.Controls);
            
        }
    }
}
