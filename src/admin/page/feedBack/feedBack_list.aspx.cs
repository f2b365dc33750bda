/*
 * Exports customer feedback rows to an Excel download for the admin area. Every request first
 * passes the role check for this page's path. On the export button, the name and date boxes each
 * optionally add a filter clause with a bound SQL parameter. The matching Sys_FeedBack rows are
 * mapped onto the nested FeedBackExcel class and turned into a DataTable. The Description
 * attributes on that class become the sheet's column headers, and an operation-log entry is
 * written after the download.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Common.Class;
using Common.Define;

namespace quaveria.admin.page.feedBack
{
    public partial class feedBack_list : BasePage
    {
        private bool isCheck=true;
        protected void Page_Load(object sender, EventArgs e)
        {
            // The role check runs before the postback test, so button postbacks such as the export
            // are checked as well as the first load.
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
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
               

            }
            catch (Exception ex)
            {
                // Any exception is logged with this page's type and reported to the user as an
                // initialization failure, not rethrown.
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        public class FeedBackExcel
        {
            [Description("反馈内容")]
            public string content { get; set; }
            [Description("姓名")]
            public string name { get; set; }
            [Description("手机号码")]
            public string phone { get; set; }
            [Description("反馈时间")]
            public string insDateTime { get; set; }
        }

        /// <summary>
        /// 导出Excel按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnExcel_Click(object sender, EventArgs e)
        {
            try
            {
                string name = txtName.Text.Trim();
                string startTime = start.Text.Trim();
                string endTime = end.Text.Trim();
                // Starting from " 1=1 " lets every optional filter be appended with " and "
                // without checking whether it is the first one.
                string where = " 1=1 ";
                List<SqlParameter> parameters = new List<SqlParameter>();
                //姓名
                if (name != "")
                {
                    where += " and name like @name";
                    // The wildcards go into the parameter value, not the SQL text, so "Li" becomes
                    // "%Li%" and matches any name containing it.
                    parameters.Add(new SqlParameter("@name", "%" + name + "%"));
                }
                
                //时间拼接
                if (startTime != "")
                {
                    where = where + " and insDateTime >= @startTime";
                    parameters.Add(new SqlParameter("@startTime", startTime));
                }
                if (endTime != "")
                {
                    where = where + " and insDateTime <= @endTime";
                    // A day-only end value is extended to the last second of that day, so rows
                    // stamped during the end day are still included.
                    parameters.Add(new SqlParameter("@endTime", endTime + " 23:59:59"));
                }

                string sql = "";
                // Only the fixed clause text is concatenated here; the user's values travel in the
                // parameter list.
                sql += "SELECT * FROM Sys_FeedBack where "+where;

                List<FeedBackExcel> rows = db.Database.SqlQuery<FeedBackExcel>(sql, parameters.ToArray()).ToList();
                DataTable dt = ToDataTable.LINQToDataTable1(rows);

                MelsaVex.Util.ExcelConfig ec = new MelsaVex.Util.ExcelConfig();

                ec.Title = "客户反馈数据";
                ec.IsAllSizeColumn = true;
                ec.TitlePoint = 14;
                ec.TitleHeight = 20;
                ec.HeadPoint = 12;
                string fileName = "客户反馈列表.xlsx";
                ec.FileName = fileName;

                List<MelsaVex.Util.ColumnModel> models = new List<MelsaVex.Util.ColumnModel>();

                //实体类成员反射
                var type = typeof(FeedBackExcel);
                System.Reflection.PropertyInfo[] properties = type.GetProperties();

                // One ColumnModel is made per public property, pairing the DataTable column (the
                // property name) with its header text.
                foreach (var item in properties)
                {
                    string attributeName = item.Name;
                    MelsaVex.Util.ColumnModel model = new MelsaVex.Util.ColumnModel();
                    model.Column = attributeName;
                    model.ExcelColumn = SetLog.GetAttributeDesc(item);
                    models.Add(model);
                }
                ec.ColumnEntity = models;
                MelsaVex.Util.ExcelHelper.ExcelDownload(dt, ec);
                // The page name is the referrer's last path segment without its query string, so
                // ".../feedBack_list.aspx?a=1" gives "feedBack_list.aspx". With no referrer, the
                // null-conditional passes null.
                SetLog.SetOperLog<Model.Sys_FeedBack>(operLog, Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "客户反馈列表", (int)OperLogEnum.流水导出);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "导出失败，请重试！");
            }
        }
    }
}
