/*
 * Adds and edits shops and keeps a matching admin account in step with each one. Page_Load checks
 * the role and reads editId, where 0 means add; the first request loads an existing shop into the
 * controls and joins its coordinates into one text box. On submit the handler checks for a
 * duplicate shop name and the button permission. SetValue then copies the controls, sets the
 * password and coordinates, and inserts or updates the admin row named after the shop. Only after
 * that is the shop written and logged, and the user sent to shop_list.aspx.
 */
using quaveria.Models;
using Common;
using Common.API;
using Common.Define;
using Configure = Common.Define.Configure;
using Model;
using System;
using System.Linq;
using System.Web;

namespace quaveria.admin.page.shop
{
    public partial class shop_edit : BasePage
    {
        BaseDao<Sys_Shop> baseDao = new BaseDao<Sys_Shop>();
        /// <summary>
        /// Used only in SetValue, to insert or update the admin account tied to a shop.
        /// </summary>
        BaseDao<Sys_Admin> adminBaseDao = new BaseDao<Sys_Admin>();
        private int editId = 0;
        private bool isCheck = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            //检查权限，10的权限是查看
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            //是否有编辑传值
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            if (!IsPostBack)
            {
                //绑定页面数据
                Bind();
            }
        }

        private void Bind()
        {
            try
            {
                //详情
                if (editId != 0)
                {
                    Sys_Shop model = baseDao.GetById(editId);
                    BindHelper.EntityBindingToControls(model, this.Page.Controls);
                    // Joins the two stored values as longitude,latitude, e.g. 116.39,39.91;
                    // SetValue splits the same text back apart.
                    txtLnglat.Text = model.longitude + "," + model.latitude;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        #region 事件
        /// <summary>
        /// 添加编辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                //核查名称是否重复
                Sys_Shop check = new Sys_Shop();
                check.shopName = txtShopName.Text.Trim().ToString();
                check.isDelete = Convert.ToInt32(IsDelete.N);
                Sys_Shop checkResult = baseDao.GetEntityByQuery(check);
                Sys_Shop model = null;
                bool result = false;
                if (editId == 0)
                {
                    //添加，20表示添加权限，录入数据表需对应
                    if (!isCheck || permission.buttonIds.Contains(Convert.ToInt32(Configure.ControlAction.Save).ToString()))
                    {
                        if (checkResult == null)
                        {
                            model = new Sys_Shop();
                            SetValue(model);
                            model.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            result = baseDao.Insert(model);
                            if (result)
                            {
                                //记录日志
                                SetLog.SetOperLog<Sys_Shop>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "门店编辑", (int)Configure.ControlAction.Save, model);
                                //跳转页面并传值
                                string query = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("shop_list.aspx" + query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "门店名称已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.PermissionDenied.GetEnumText());
                    }
                }
                else
                {
                    //编辑，40表示编辑权限，录入数据表需对应
                    if (!isCheck || permission.buttonIds.Contains(Convert.ToInt32(Configure.ControlAction.Edit).ToString()))
                    {
                        model = baseDao.GetById(editId);
                        // Allowed when the name is free, or when the shop being edited already has
                        // it, e.g. saving shop S unchanged finds S itself.
                        if (checkResult == null || (checkResult != null && model.shopName == txtShopName.Text.Trim()))
                        {
                            // Snapshot for the log, taken before SetValue changes model.
                            Sys_Shop beforeModel = BindHelper.CloneV2<Sys_Shop, Sys_Shop>.Trans(model);
                            SetValue(model);
                            //修改页面通过
                            result = baseDao.Update(model);
                            if (result)
                            {
                                //记录日志
                                SetLog.SetOperLog<Sys_Shop>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "门店编辑", (int)Configure.ControlAction.Edit, model, beforeModel);
                                //跳转页面并传值
                                string query = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("shop_list.aspx" + query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "门店名称已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.PermissionDenied.GetEnumText());
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        private void SetValue(Sys_Shop shop)
        {
            // Runs before the controls are copied in. On edit it therefore finds the admin named
            // after the shop's stored name, which is renamed below if the shop name changed; on
            // add, shopName has not been set yet.
            Sys_Admin admin = db.Sys_Admin.FirstOrDefault(a => a.adminName == shop.shopName);
            // The stored password is kept before the controls are copied in. An edit with a blank
            // password box restores it, while every other case, including a blank box on add,
            // saves EncryPassword.Encrypt of the trimmed input.
            string password = shop.password;
            BindHelper.EntityGetFromControls(shop, Page.Controls);
            shop.isDelete = Convert.ToInt32(IsDelete.N);
            //密码加密；编辑时密码框留空则保留原密码
            shop.password = (editId != 0 && txtPassword.Text.Trim() == "") ? password : EncryPassword.Encrypt(txtPassword.Text.Trim());
            // Expects lng,lat text: 116.39,39.91 gives longitude 116.39 and latitude 39.91. Text
            // without a comma makes [1] throw IndexOutOfRangeException, which btnSubmit_Click's
            // catch reports as a failed save, and pieces after a second comma are dropped.
            shop.longitude = txtLnglat.Text.Split(',')[0];
            shop.latitude = txtLnglat.Text.Split(',')[1];
            if (admin == null)
            {
                // The new admin row gets the shop name, the shop's final password value and
                // RoleEnum.Administrator, and it is inserted before btnSubmit_Click inserts the
                // shop.
                admin = new Sys_Admin();
                //同步到后台管理员
                admin.adminName = shop.shopName;
                admin.password = shop.password;
                admin.roleId = Convert.ToInt32(RoleEnum.Administrator);//摊位店角色
                adminBaseDao.Insert(admin);
            }
            else
            {
                //同步到后台管理员
                admin.adminName = shop.shopName;
                // The existing admin row is renamed, given the shop's password and role, and
                // updated, again before the shop itself is saved.
                admin.password = shop.password;
                admin.roleId = Convert.ToInt32(RoleEnum.Administrator);//摊位店角色
                adminBaseDao.Update(admin);
            }
        }

        #endregion
    }
}
