/*
 * Handles adding and editing a service type, with the same flow as the service form. Each request
 * runs the role check and parses editId, and the first display loads an existing record into the
 * controls. On submit the code checks for a duplicate name and the button permission, saves,
 * writes the operation log and redirects to serviceType_list.aspx. This form fills no dropdowns in
 * code and sets no insert time.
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

namespace quaveria.admin.page.serviceType
{
    public partial class serviceType_edit : BasePage
    {
        BaseDao<Sys_ServiceType> baseDao = new BaseDao<Sys_ServiceType>();
        /// <summary>
        /// 0 means a new type. It is read from the editId query value on each request, and a
        /// non-numeric value throws from Convert.ToInt32 in Page_Load.
        /// </summary>
        private int editId = 0;
        /// <summary>
        /// Fixed at true, so both save branches consult permission.buttonIds.
        /// </summary>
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
                    // Runs only in edit mode; the entity's properties are pushed into the controls
                    // declared on the page.
                    Sys_ServiceType model = baseDao.GetById(editId);
                    BindHelper.EntityBindingToControls(model, this.Page.Controls);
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
                Sys_ServiceType check = new Sys_ServiceType();
                check.serviceTypeName = txtServiceTypeName.Text.Trim().ToString();
                check.isDelete = Convert.ToInt32(IsDelete.N);
                // A non-deleted type whose name equals the trimmed entry, or null if there is
                // none.
                Sys_ServiceType checkResult = baseDao.GetEntityByQuery(check);
                Sys_ServiceType model = null;
                bool result = false;
                if (editId == 0)
                {
                    //添加，20表示添加权限，录入数据表需对应
                    if (!isCheck || permission.buttonIds.Contains(Convert.ToInt32(Configure.ControlAction.Save).ToString()))
                    {
                        // A new type is inserted only when no live type has that name; otherwise
                        // the user sees the already-exists alert.
                        if (checkResult == null)
                        {
                            model = new Sys_ServiceType();
                            SetValue(model);
                            result = baseDao.Insert(model);
                            // The log's page name is the URL's last segment without its query,
                            // e.g. serviceType_edit.aspx.
                            if (result)
                            {
                                //记录日志
                                SetLog.SetOperLog<Sys_ServiceType>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "服务分类编辑", (int)Configure.ControlAction.Save, model);
                                //跳转页面并传值
                                string query = HttpContext.Current.Request.Url.Query;
                                // Redirects without ending the response, so no
                                // ThreadAbortException reaches the catch below, and passes the
                                // current query string on to the list.
                                Response.Redirect("serviceType_list.aspx" + query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "服务分类已存在！");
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
                        // A match is tolerated when the type being edited already has the entered
                        // name, e.g. changing only the sort of type X. Renaming X to another live
                        // type's name is rejected.
                        if (checkResult == null || (checkResult != null && model.serviceTypeName == txtServiceTypeName.Text.Trim()))
                        {
                            // Copied before SetValue overwrites model, so the log receives both
                            // the before and the after state.
                            Sys_ServiceType beforeModel = BindHelper.CloneV2<Sys_ServiceType, Sys_ServiceType>.Trans(model);
                            SetValue(model);
                            //修改页面通过
                            result = baseDao.Update(model);
                            if (result)
                            {
                                //记录日志
                                SetLog.SetOperLog<Sys_ServiceType>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "服务分类编辑", (int)Configure.ControlAction.Edit, model, beforeModel);
                                //跳转页面并传值
                                string query = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("serviceType_list.aspx" + query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "服务分类已存在！");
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

        private void SetValue(Sys_ServiceType serviceType)
        {
            // Copies control values into the entity, then pins isDelete to not-deleted.
            BindHelper.EntityGetFromControls(serviceType, Page.Controls);
            serviceType.isDelete = Convert.ToInt32(IsDelete.N);
        }

        #endregion
    }
}
