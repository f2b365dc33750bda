/*
 * Adds or edits one wedding-room service item. The editId query-string value picks the mode: 0 or
 * absent means add, and any other id loads that record into the controls on first load. On submit,
 * a lookup by the trimmed name with isDelete set to N finds any existing item, and a match blocks
 * the save unless it is the record being edited. The btnAdd or btnEdit permission is also
 * required. A successful save writes an operation log and redirects to the list with the same
 * query string.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaveria.admin.page.hFServiceItem
{
    /// <summary>
    /// 功能描述：婚房预约项编辑
    /// </summary>
    public class hFServiceItem_edit : BasePage
    {
        protected HtmlHead Head1;
        protected HtmlForm hFServiceItemForm;
        protected TextBox txtName;
        protected DropDownList ddlIsView;
        protected TextBox txtSort;
        protected Button btnSubmit;

        BaseDao<Sys_HFServiceItem> baseDao = new BaseDao<Sys_HFServiceItem>();
        private int editId = 0;
        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            this.CheckRole(System.Web.HttpContext.Current.Request.FilePath, isCheck);
            // Read on every request, postbacks included, because editId is a plain field and the
            // click handler needs it again. A missing or empty value gives 0.
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);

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
                // Add mode leaves the controls empty.
                if (editId != 0)
                {
                    Sys_HFServiceItem hFServiceItem = baseDao.GetById(editId);
                    // Fills controls from the stored entity's matching properties, so the edit
                    // form opens with the saved values.
                    BindHelper.EntityBindingToControls(hFServiceItem, this.Page.Controls);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        #endregion

        #region 页面事件
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Sys_HFServiceItem condition = new Sys_HFServiceItem();
                condition.name = txtName.Text.Trim().ToString();
                condition.isDelete = (int)IsDelete.N;
                // Runs before the mode is chosen. Both branches use param, the existing item found
                // for the typed name, as their duplicate check.
                var param = baseDao.GetEntityByQuery(condition);
                Sys_HFServiceItem hFServiceItem = null;

                #region 添加

                if (editId == 0)
                {
                    // With isCheck true, the user's button permissions must include btnAdd; a
                    // false isCheck would skip this test.
                    if (!isCheck || permission.buttonIds.Contains(ButtonPermission.btnAdd))
                    {
                        if (param == null)
                        {
                            hFServiceItem = new Sys_HFServiceItem();
                            SetValue(hFServiceItem);
                            bool b = baseDao.Insert(hFServiceItem);
                            if (b)
                            {
                                //操作日志记录
                                SetLog.SetOperLog<Sys_HFServiceItem>(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "婚房服务项编辑", EnumButton.新增, hFServiceItem,null, null);
                                string urlStr = System.Web.HttpContext.Current.Request.Url.Query;
                                // Passing false lets the request finish instead of ending it with
                                // an abort. The current query string is carried over to the list
                                // page unchanged.
                                Response.Redirect("hFServiceItem_list.aspx" + urlStr, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "婚房服务项已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.MissingPermission));
                    }

                }

                #endregion
                #region 修改

                else
                {

                    if (!isCheck || permission.buttonIds.Contains(ButtonPermission.btnEdit))
                    {
                        hFServiceItem = baseDao.GetById(editId);
                        // Example: record 7 is named "X" and the user keeps "X". A match is found,
                        // but the stored name equals the typed one, so the update goes ahead. If
                        // the user renames it to a name another item already uses, the names
                        // differ and the duplicate alert is shown.
                        if (param == null || (param != null && hFServiceItem.name == txtName.Text.Trim()))
                        {
                            // The clone is taken before SetValue overwrites the entity in place,
                            // so the operation log receives both the old and new values.
                            Sys_HFServiceItem oldHFServiceItem = BindHelper.CloneV2<Sys_HFServiceItem, Sys_HFServiceItem>.Trans(hFServiceItem);
                            SetValue(hFServiceItem);
                            bool b = baseDao.Update(hFServiceItem);
                            if (b)
                            {
                                //操作日志记录
                                SetLog.SetOperLog<Sys_HFServiceItem>(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "婚房服务项编辑", EnumButton.修改, hFServiceItem, oldHFServiceItem, null);
                                string urlStr = System.Web.HttpContext.Current.Request.Url.Query;
                                Response.Redirect("hFServiceItem_list.aspx" + urlStr, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }

                        }
                        else
                        {
                            PageHelper.Alert("提示！", "婚房服务项已存在！");
                        }

                    }
                    else
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.MissingPermission));
                    }


                }

                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        private void SetValue(Sys_HFServiceItem hFServiceItem)
        {
            BindHelper.EntityGetFromControls(hFServiceItem, this.Page.Controls);
            // Forces isDelete to N on both add and edit, whatever the controls hold.
            hFServiceItem.isDelete = (int)IsDelete.N;
        }
        #endregion
    }
}
