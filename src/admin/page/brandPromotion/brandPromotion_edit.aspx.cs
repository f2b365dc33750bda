/*
 * Adds or edits one Sys_BrandPromotion, chosen by the editId query value: 0 means add, any other
 * value loads that record into the controls on first load. On submit, the title typed in is looked
 * up first to keep titles unique, then the add or edit path checks its own button permission,
 * writes the record, records an operation log and redirects to the list page with the same query
 * string. The edit path clones the record before overwriting it so the log gets both old and new
 * values. Exceptions while binding or saving are logged and shown as an alert.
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

namespace quaveria.admin.page.brandPromotion
{
    public partial class brandPromotion_edit : BasePage
    {
        BaseDao<Sys_BrandPromotion> baseDao = new BaseDao<Sys_BrandPromotion>();
        /// <summary>
        /// Zero selects add mode in both Bind and btnSubmit_Click.
        /// </summary>
        int editId = 0; //编辑Id
        bool isCheck = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            // Parsed before any try block, so a non-numeric editId makes Convert.ToInt32 throw out
            // of Page_Load.
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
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


                // In add mode nothing is bound, so the controls keep their markup defaults.
                if (editId != 0)
                {
                    Sys_BrandPromotion brandPromotion = baseDao.GetById(editId);
                    BindHelper.EntityBindingToControls(brandPromotion, this.Page.Controls);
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
                Sys_BrandPromotion wBrandPromotion = new Sys_BrandPromotion();
                wBrandPromotion.title = txtTitle.Text.Trim().ToString();
                // Finds any record whose title equals the trimmed text; a hit is taken as a
                // duplicate below.
                Sys_BrandPromotion cBrandPromotion = baseDao.GetEntityByQuery(wBrandPromotion);
                Sys_BrandPromotion brandPromotion = null;
                if (editId == 0)
                {

                    //编辑权限
                    if (isCheck == false || permission.buttonIds.Contains(EnumButton.新增.ToString()))
                    {
                        // A new record is only inserted when no record has this title.
                        if (cBrandPromotion == null)
                        {



                            brandPromotion = new Sys_BrandPromotion();
                            this.SetValue(brandPromotion);
                            // Stored as text, e.g. "2024-03-05 14:07:09" in 24-hour form.
                            brandPromotion.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                            //插入数据
                            bool result = baseDao.Insert(brandPromotion);

                            if (result)
                            {
                                //操作日志
                                SetLog.SetOperLog<Sys_BrandPromotion>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "品牌推广编辑", EnumButton.新增, brandPromotion, null, null);

                                // Includes the leading "?", e.g. "?editId=5", so the list page
                                // gets the same query values back.
                                string str_Query = System.Web.HttpContext.Current.Request.Url.Query;
                                // Passing false lets the rest of the request finish instead of
                                // aborting the thread.
                                this.Response.Redirect("brandPromotion_list.aspx" + str_Query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }

                        }
                        else
                        {
                            PageHelper.Alert("提示！", "标题已存在！");

                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.无权限.GetEnumText());
                        return;
                    }
                }
                else
                {
                    if (isCheck == false || permission.buttonIds.Contains(EnumButton.修改.ToString()))
                    {
                        brandPromotion = baseDao.GetById(editId);

                        // Editing record 5 titled "A" and resubmitting "A" finds a match but the
                        // titles agree, so it saves; typing "B" while another record is titled "B"
                        // is rejected.
                        if (cBrandPromotion == null || (cBrandPromotion != null && brandPromotion.title == txtTitle.Text.Trim()))
                        {

                            // Taken before SetValue changes the record, so the log receives the
                            // old values.
                            Sys_BrandPromotion t_brandPromotion = BindHelper.CloneV2<Sys_BrandPromotion, Sys_BrandPromotion>.Trans(brandPromotion);

                            this.SetValue(brandPromotion);

                            //更新数据
                            bool result = baseDao.Update(brandPromotion);

                            if (result)
                            {

                                //操作日志
                                SetLog.SetOperLog<Sys_BrandPromotion>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "品牌推广编辑", EnumButton.修改, brandPromotion, t_brandPromotion, null);

                                string str_Query = System.Web.HttpContext.Current.Request.Url.Query;
                                this.Response.Redirect("brandPromotion_list.aspx" + str_Query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "标题已存在！");

                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.无权限.GetEnumText());
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }

        }

        /// <summary>
        /// 设置值
        /// </summary>
        private void SetValue(Sys_BrandPromotion brandPromotion)
        {


            // Fills the entity from the page controls; in edit mode this overwrites the record
            // loaded by GetById.
            BindHelper.EntityGetFromControls(brandPromotion, this.Page.Controls);











        }
    }
}
