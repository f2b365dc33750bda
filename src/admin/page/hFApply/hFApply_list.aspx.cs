/*
 * Exports wedding-room applications (Sys_HFApply) to an Excel file. The export button collects
 * name, province, city, area and date filters and builds a parameterized WHERE clause. It then
 * reads the matching rows as HFApplyExcel objects and turns them into a DataTable. Every public
 * property except the raw id list becomes a sheet column, with its header taken from
 * SetLog.GetAttributeDesc. Service names are not read by the main query; the hfsiName getter works
 * them out for each row from hfsiIds.
 */
using Common.Define;
using MelsaVex.Util;
using Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace quaveria.admin.page.hFApply
{
    /// <summary>
    /// 功能描述：婚房定制
    /// </summary>
    public class hFApply_list : BasePage
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected TextBox txtName;
        protected DropDownList ddlProv;
        protected DropDownList ddlCity;
        protected DropDownList ddlArea;
        protected TextBox start;
        protected TextBox end;
        protected Button btnExcel;

        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            // ASP.NET runs Page_Load before any postback click handler, so the export request also
            // passes through this role check first.
            this.CheckRole(System.Web.HttpContext.Current.Request.FilePath, isCheck);

            // Binding happens only on first load; an export postback skips Bind and goes straight
            // to btnExcel_Click.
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

            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        #endregion

        #region 数据类

        /// <summary>
        /// 婚房定制Excel对象类
        /// </summary>
        public class HFApplyExcel
        {
            /// <summary>
            /// Each Description text is what SetLog.GetAttributeDesc receives when the header row
            /// is built. Property names must match the query's column names for SqlQuery to fill
            /// them.
            /// </summary>
            [DescriptionAttribute("姓名")]
            public String name { get; set; }
            [DescriptionAttribute("手机号码")]
            public String phone { get; set; }
            /// <summary>
            /// Holds the comma-separated service item ids stored on the application row. Only
            /// hfsiName reads it, and the export leaves it out of the sheet.
            /// </summary>
            [DescriptionAttribute("婚房服务Ids")]
            public String hfsiIds { get; set; }
            [DescriptionAttribute("婚房服务")]
            public String hfsiName { 
                get {
                    // This getter opens (and disposes) a new context and runs one query for each row
                    // it is read on, so a large export runs as many extra queries as it has rows.
                    // Only entries that parse as integers are kept, so the id list spliced into
                    // the SQL holds digits and commas alone; it is not quoted, so do not relax
                    // this filter.
                    string ids = string.Join(",", (hfsiIds ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }));
                    // No id left: no names (an empty "in ()" would fail the whole export). The ids are
                    // wedding-room service items (Sys_HFServiceItem), as stored by the API and listed by hFApply.ashx.
                    if (ids == "") return string.Empty;
                    string sql = "select * from Sys_HFServiceItem where id in (" + ids + ")";
                    List<Sys_HFServiceItem> logs;
                    using (quaveriaEntities db = new quaveriaEntities())
                        logs = db.Database.SqlQuery<Sys_HFServiceItem>(sql).ToList();
                    // Example: hfsiIds " 3,x,5" gives "in (3,5)". If both items exist, the result
                    // is each name followed by one space, such as "A B ". Ids with no row are
                    // silently dropped, and names follow the order the database returns.
                    string retStr = string.Empty;
                    foreach (var item in logs)
                    {
                        retStr += item.name + " ";
                    }
                    return retStr;
                }
                // Any value assigned here is discarded, so the column always shows the getter's
                // lookup.
                set { }
            }
            [DescriptionAttribute("省")]
            public String prov { get; set; }
            [DescriptionAttribute("市")]
            public String city { get; set; }
            [DescriptionAttribute("区")]
            public String area { get; set; }
            [DescriptionAttribute("详细地址")]
            public String address { get; set; }
            [DescriptionAttribute("插入时间")]
            public String insDateTime { get; set; }
        }
        #endregion
        #region 页面事件

        #region 导出Excel事件
        /// <summary>
        /// 导出Excel事件
        /// </summary>
        protected void btnExcel_Click(object sender, EventArgs e)
        {
            try
            {
                //加载条件
                string name = txtName.Text.Trim();
                string start = this.start.Text.Trim();
                string end = this.end.Text.Trim();
                // Reads the raw posted value by UniqueID instead of SelectedValue, so the filter
                // does not depend on the list's server-side items. A missing or empty value
                // becomes "0", which means no filter.
                string prov = string.IsNullOrEmpty(Request.Form[ddlProv.UniqueID]) ? "0" : Request.Form[ddlProv.UniqueID];
                string city = string.IsNullOrEmpty(Request.Form[ddlCity.UniqueID]) ? "0" : Request.Form[ddlCity.UniqueID];
                string area = string.IsNullOrEmpty(Request.Form[ddlArea.UniqueID]) ? "0" : Request.Form[ddlArea.UniqueID];

                // The always-true " 1=1 " lets every filter be appended as " and ...". Only fixed
                // text is concatenated; typed values travel as SqlParameters.
                string where = " 1=1 ";
                List<SqlParameter> parameters = new List<SqlParameter>();
                #region
                if (name != "")
                {
                    where += " and name like @name";
                    // Wrapping the name in % makes this a substring match: "ab" matches "xaby".
                    parameters.Add(new SqlParameter("@name", "%" + name + "%"));
                }
                if (prov != "0")
                {
                    where += " and prov = @prov";
                    parameters.Add(new SqlParameter("@prov", prov));
                }
                if (city != "0")
                {
                    where += " and city = @city";
                    parameters.Add(new SqlParameter("@city", city));
                }
                if (area != "0")
                {
                    where += " and area = @area";
                    parameters.Add(new SqlParameter("@area", area));
                }
                if (start != "")
                {
                    where += " and insDateTime >= @start";
                    // The start text is passed exactly as typed. A date-only value therefore
                    // counts from the start of that day.
                    parameters.Add(new SqlParameter("@start", start));
                }
                if (end != "")
                {
                    where += " and insDateTime <= @end";
                    // A date-only end value is widened to the last second of that day, so rows
                    // inserted later that day are still included.
                    parameters.Add(new SqlParameter("@end", end + " 23:59:59"));
                }
                #endregion
                string sql = "";
                sql += "SELECT * FROM Sys_HFApply ";
                sql += " where " + where;
                // db is the page's context. With no filters set, the whole table is exported.
                List<HFApplyExcel> listq = db.Database.SqlQuery<HFApplyExcel>(sql, parameters.ToArray()).ToList();
                // The DataTable columns are what the ColumnModel list below refers to by property
                // name. hfsiName is computed whenever its getter is read, not during the query.
                DataTable dt = Common.Class.ToDataTable.LINQToDataTable1(listq);
                ExcelConfig config = new ExcelConfig();
                config.Title = "婚房定制数据";
                config.IsAllSizeColumn = true;
                config.TitlePoint = 14;
                config.TitleHeight = 20;
                config.HeadPoint = 12;
                config.FileName = "婚房定制列表.xlsx";
                List<ColumnModel> listcol = new List<ColumnModel>();
                Type t = typeof(HFApplyExcel);
                // Reflection does not guarantee property order, so the sheet's column order is
                // whatever GetProperties returns.
                System.Reflection.PropertyInfo[] pi = t.GetProperties();
                foreach (var v in pi)
                {
                    string attributeName = v.Name;
                    // The raw id list is skipped so that only the readable hfsiName column appears
                    // in the sheet.
                    if (v.Name == "hfsiIds")
                    {
                        continue;
                    }
                    ColumnModel cmodel = new ColumnModel();
                    cmodel.Column = attributeName;//对应DataTable中的列名称
                    cmodel.ExcelColumn = SetLog.GetAttributeDesc(v);
                    listcol.Add(cmodel);
                }
                config.ColumnEntity = listcol;
                // If ExcelDownload throws, the catch bypasses the operation-log call below, so
                // only completed exports are logged.
                ExcelHelper.ExcelDownload(dt, config);

                //操作日志记录
                SetLog.SetOperLog<Sys_HFApply>(this.operLog, Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "婚房定制列表", (int)OperLogEnum.流水导出, null, null, null);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                PageHelper.Alert("错误！", "导出失败，请重试！");
            }
        }

        #endregion
        #endregion
    }
}
