/*
 * Adds or edits one Sys_Menu record, choosing add mode when editId is 0. On first load, Bind fills
 * the parent-menu and show/hide dropdowns and then binds a stored record to the form. getCheckbox
 * builds HTML checkboxes for the menu's allowed operator buttons. On submit, SetValue maps the
 * form and the posted hidden button list into the entity, and the record is inserted or updated
 * under the matching button permission. Each save is logged and redirects to menu_list.aspx with
 * the current query string.
 */
using Common;
using Common.API;
using Common.Define;
using Common.Define.Configure;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaveria.admin.page.menu
{
    public partial class menu_edit : BasePage
    {
        BaseDao<Sys_Menu> baseDao = new BaseDao<Sys_Menu>();
        private int editId = 0;
        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            if (!IsPostBack)
            {
                Bind();
                getCheckbox();
            }
        }
        /// <summary>
        /// 页面绑定数据
        /// </summary>
        private void Bind()
        {
            try
            {
                // Only top-level menus (null parentSn) are offered as parents, and their menuSn is
                // the item value that later becomes a child's parentSn.
                List<Sys_Menu> menus = baseDao.GetListBySql("select * from Sys_Menu where parentSn is null");
                ddlParentSn.DataSource = menus;
                ddlBind(ddlParentSn, "menuName", "menuSn", ChooseItem.请选择.ToString());
                ddlIsShow.DataSource = ListTypeForEnum<YesOrNo>();
                ddlBind(ddlIsShow, "text", "value", ChooseItem.请选择.ToString());
                // The dropdown items are in place before the entity's values are bound to the
                // controls.
                if (editId != 0)
                {
                    Sys_Menu menu = baseDao.GetById(editId);
                    //对象实体绑定到控件
                    BindHelper.EntityBindingToControls(menu, this.Page.Controls);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Sys_Menu model = null;
                if (editId == 0)
                {
                    if (isCheck == false || permission.buttonIds.Contains(((int)OperatorType.添加).ToString()))
                    {
                        model = new Sys_Menu();
                        SetValue(model);
                        bool bln = baseDao.Insert(model);
                        if (bln)
                        {
                            // The page name is the last URL segment without the query, so
                            // /admin/page/menu/menu_edit.aspx?editId=3 gives menu_edit.aspx.
                            operLog.SetOperLog(Request.Url.ToString().Split('/').Last().Split('?').First(), "菜单编辑页面", (int)OperatorType.添加, model, null);
                            string querystring = HttpContext.Current.Request.Url.Query;
                            Response.Redirect("menu_list.aspx" + querystring, false);
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "添加失败！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.无权限));
                    }
                }
                else
                {
                    if (isCheck == false || permission.buttonIds.Contains(((int)OperatorType.编辑).ToString()))
                    {
                        model = baseDao.GetById(editId);
                        // If no record has this editId, nothing is saved and no alert is shown.
                        if (model != null)
                        {
                            // Trans runs before SetValue changes the loaded menu, and its result
                            // is logged as the old state.
                            Sys_Menu oldMenu = BindHelper.CloneV2<Sys_Menu, Sys_Menu>.Trans(model);
                            SetValue(model);
                            bool bln = baseDao.Update(model);
                            if (bln)
                            {
                                operLog.SetOperLog(Request.Url.ToString().Split('/').Last().Split('?').First(), "菜单编辑页面", (int)OperatorType.编辑, model, oldMenu);
                                string querystring = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("menu_list.aspx" + querystring, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }

                    }
                    else
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.无权限));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }
        private void SetValue(Sys_Menu menu)
        {
            // A new menu gets a fresh GUID string, while an edited one keeps its menuSn so that
            // children whose parentSn points to it stay linked.
            menu.menuSn = menu.menuSn ?? Guid.NewGuid().ToString();
            // "0" means no parent and is stored as null, which makes the menu top-level and so
            // listed by Bind's parent query.
            menu.parentSn = ddlParentSn.SelectedValue == "0" ? null : ddlParentSn.SelectedValue;
            menu.menuName = txtMenuName.Text.Trim().ToString();
            menu.menuUrl = txtMenuUrl.Text.Trim().ToString();
            // An empty or non-numeric sort makes Convert.ToInt32 throw, which the caller's catch
            // reports as a failed save.
            menu.sort = Convert.ToInt32(txtSort.Text.Trim());
            // Stored as posted from the hidden field; getCheckbox splits the stored value on
            // commas, so it holds OperatorType values such as "1,3", and an empty string is stored
            // as null.
            menu.buttonIds = Request["hidButton"].ToString() == "" ? null : Request["hidButton"].ToString();
            menu.isShow = Convert.ToInt32(ddlIsShow.SelectedValue);
        }
        /// <summary>
        /// Returns one checkbox named buttonId per OperatorType item, checked when the menu's
        /// buttonIds split on commas contains that value exactly; with "1,3", only values 1 and 3
        /// are checked, and "13" would not match "1". If no menu is returned, every box is
        /// unchecked.
        /// </summary>
        public string getCheckbox()
        {
            string i = "";
            Sys_Menu menu = baseDao.GetById(editId);
            foreach (ListItem item in ListTypeForEnum<OperatorType>())
            {

                if (menu != null && menu.buttonIds != null && menu.buttonIds != "" && menu.buttonIds.Split(',').Contains(item.Value))
                {
                    i += "<input type=\"checkbox\" value=" + item.Value + " name=\"buttonId\" checked=\"true\">&nbsp;" + item.Text + "&nbsp;";
                }
                else
                {
                    i += "<input type=\"checkbox\" value=" + item.Value + " name=\"buttonId\">&nbsp;" + item.Text + "&nbsp;";
                }

            }
            return i;
        }
    }
}
