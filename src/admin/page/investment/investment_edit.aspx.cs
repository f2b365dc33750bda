/*
 * Adds or edits one Sys_Investment record. The editId query value picks the mode: 0 means add, and
 * any other value is the id of the record to edit. On first load, Bind fills the form from the
 * stored record. On submit, SetValue copies the form into an entity, which baseDao then inserts or
 * updates. Each save path checks its button permission unless isCheck is false, writes an
 * operation log (with the prior state on edit) and redirects to investment_list.aspx with the
 * current query string.
 */
using Common;
using Common.API;
using Common.Define;
using Common.Define.Configure;
using Model;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaveria.admin.page.investment
{
    public partial class investment_edit : BasePage
    {
        BaseDao<Sys_Investment> baseDao = new BaseDao<Sys_Investment>();
        /// <summary>
        /// Set from the query string on every request, because page fields do not survive a
        /// postback; an absent or empty editId gives 0, and any other value must parse as an int.
        /// </summary>
        private int editId = 0;
        /// <summary>
        /// Passed to CheckRole on each load; when false, both save paths also skip the
        /// permission.buttonIds test.
        /// </summary>
        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            // Bind runs only on the first load so that, on a postback, the values the user typed
            // are not overwritten with stored ones before btnSubmit_Click reads them.
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 页面绑定数据
        /// </summary>
        private void Bind()
        {
            try
            {
                if (editId != 0)
                {
                    Sys_Investment investment = baseDao.GetById(editId);
                    //对象实体绑定到控件
                    BindHelper.EntityBindingToControls(investment, this.Page.Controls);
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
                Sys_Investment invest = new Sys_Investment();
                invest.name = txtName.Text.Trim().ToString();
                Sys_Investment model = null;
                if (editId == 0)
                {
                    // Adding needs the text of the numeric OperatorType.添加 value to pass
                    // permission.buttonIds.Contains; otherwise only the no-permission alert is
                    // shown and nothing is saved.
                    if (isCheck == false || permission.buttonIds.Contains(((int)OperatorType.添加).ToString()))
                    {
                        if (model == null)
                        {
                            Sys_Investment investment = new Sys_Investment();
                            SetValue(investment);
                            bool bln = baseDao.Insert(investment);
                            if (bln)
                            {
                                operLog.SetOperLog(Request.Url.ToString().Split('/').Last().Split('?').First(), "招商人员编辑页面", (int)OperatorType.添加, investment, null);
                                string querystring = HttpContext.Current.Request.Url.Query;
                                // Url.Query keeps its leading '?', so '?editId=5&p=2' leads to
                                // investment_list.aspx?editId=5&p=2; the false argument avoids a
                                // ThreadAbortException that the catch below would log as a save
                                // failure.
                                Response.Redirect("investment_list.aspx" + querystring, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "姓名已存在！");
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
                        Sys_Investment investment = baseDao.GetById(editId);
                        if (model == null || ((model != null) && (investment.name == txtName.Text.Trim())))
                        {
                            // Trans runs on the loaded record before SetValue overwrites its
                            // fields from the form, and its result is logged as the old state next
                            // to the updated record.
                            Sys_Investment oldInvestment = BindHelper.CloneV2<Sys_Investment, Sys_Investment>.Trans(investment);
                            SetValue(investment);
                            bool bln = baseDao.Update(investment);
                            if (bln)
                            {
                                operLog.SetOperLog(Request.Url.ToString().Split('/').Last().Split('?').First(), "招商人员编辑页面", (int)OperatorType.编辑, investment, oldInvestment);
                                string querystring = HttpContext.Current.Request.Url.Query;
                                Response.Redirect("investment_list.aspx" + querystring, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "姓名已存在！");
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
        /// <summary>
        /// Counterpart of the EntityBindingToControls call in Bind: fills the given entity from the
        /// page's control tree and serves both new and loaded records.
        /// </summary>
        private void SetValue(Sys_Investment investment)
        {
            //对象实体获取控件的值
            BindHelper.EntityGetFromControls(investment, this.Page.Controls);
        }
    }
}
