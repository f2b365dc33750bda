/*
 * Exports join applications from Sys_JoinApply as an Excel download. btnExcel_Click reads the
 * name, date and province/city/area filters and builds a parameterized WHERE clause. It loads
 * matching rows as JoinApplyExcel objects, turns them into a DataTable and hands that to
 * ExcelHelper.ExcelDownload, with column headers built from JoinApplyExcel's properties. The
 * export is logged only after the download call returns, and any exception is logged and shown as
 * an alert instead.
 */
using Common.Define;
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using Common.Class;
using MelsaVex.Util;
using Model;
using Common.Define.Configure;
using System.ComponentModel;
using System.Reflection;

namespace quaveria.admin.page.joinApply
{
    public partial class joinApply_list : BasePage
    {
        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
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

            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        protected void btnExcel_Click(object sender, EventArgs e)
        {
            try
            {
                string name = txtName.Text.Trim();
                string i_start = start.Text.Trim();
                string i_end = end.Text.Trim();
                // Reads the raw posted value by the control's UniqueID instead of SelectedValue,
                // which reflects only items the server bound; a missing or empty value becomes
                // "0", meaning no filter on that field.
                string i_prov = string.IsNullOrEmpty(Request.Form[ddlProv.UniqueID]) ? "0" : Request.Form[ddlProv.UniqueID];
                string i_city = string.IsNullOrEmpty(Request.Form[ddlCity.UniqueID]) ? "0" : Request.Form[ddlCity.UniqueID];
                string i_area = string.IsNullOrEmpty(Request.Form[ddlArea.UniqueID]) ? "0" : Request.Form[ddlArea.UniqueID];
                // Starting from " 1=1 " lets every filter be appended as " and ..." whether or not
                // one came before; with no filters the query returns all rows.
                string sqlWhere = " 1=1 ";
                List<SqlParameter> parameters = new List<SqlParameter>();
                       
                        {



                            if (name != "")
                            {
                                // User text goes in only as SqlParameter values, and only fixed
                                // fragments are concatenated; a name of "abc" becomes "%abc%" and
                                // matches it anywhere in the column.
                                sqlWhere += " and name like @name";
                                parameters.Add(new SqlParameter("@name", "%" + name + "%"));
                            }
                            // "0" is the no-selection value set above, so only a chosen province
                            // adds a condition; city and area follow the same rule.
                            if (i_prov != "0")
                            {
                                sqlWhere += " and prov = @prov";
                                parameters.Add(new SqlParameter("@prov", i_prov));
                            }
                            if (i_city != "0")
                            {
                                sqlWhere += " and city = @city";
                                parameters.Add(new SqlParameter("@city", i_city));
                            }
                            if (i_area != "0")
                            {
                                sqlWhere += " and area = @area";
                                parameters.Add(new SqlParameter("@area", i_area));
                            }
                            if (i_start != "")
                            {
                                sqlWhere += " and insDateTime >= @start";
                                parameters.Add(new SqlParameter("@start", i_start));
                            }
                            if (i_end != "")
                            {
                                sqlWhere += " and insDateTime <= @end";
                                // An end value D is sent as "D 23:59:59", so the <= comparison
                                // keeps rows from the whole last day rather than stopping at its
                                // midnight.
                                parameters.Add(new SqlParameter("@end", i_end + " 23:59:59"));
                            }
                
                
                    

                        }
                   
                

                    

                        string sql = "";
                        sql += "SELECT * FROM Sys_JoinApply ";

                        sql = sql + " where " + sqlWhere;



                        // SqlQuery maps result columns to JoinApplyExcel properties by name, so
                        // only columns named like those properties reach the export.
                        List<JoinApplyExcel> list = db.Database.SqlQuery<JoinApplyExcel>(sql, parameters.ToArray()).ToList();
                        DataTable dt = Common.Class.ToDataTable.LINQToDataTable1<JoinApplyExcel>(list);

                        MelsaVex.Util.ExcelConfig excelconfig = new MelsaVex.Util.ExcelConfig();
                        excelconfig.Title = "加盟申请数据";
                        excelconfig.IsAllSizeColumn = true;
                        excelconfig.TitlePoint = 14;
                        excelconfig.TitleHeight = 20;
                        excelconfig.HeadPoint = 12;

                        string uploadPath = "加盟申请列表.xlsx";
                        excelconfig.FileName = uploadPath;

                        List<ColumnModel> ColumnList = new List<ColumnModel>();
                        Type listType = typeof(JoinApplyExcel);
                        // One ColumnModel is made per public property, with the property name as
                        // Column and SetLog.GetAttributeDesc's result as the header; column order
                        // follows GetProperties, which .NET does not guarantee to match
                        // declaration order.
                        PropertyInfo[] properties = listType.GetProperties();
                        foreach (PropertyInfo item in properties)
                        {
                            string str_name = item.Name;
                            ColumnModel cm = new ColumnModel();
                            cm.Column = str_name;
                            string cName = SetLog.GetAttributeDesc(item);
                            cm.ExcelColumn = cName;
                            ColumnList.Add(cm);
                        }


                        


                        excelconfig.ColumnEntity = ColumnList;


                        ExcelHelper.ExcelDownload(dt, excelconfig);



                        // Reached only if ExcelDownload returned without throwing; with no Referer
                        // header, ?. passes null as the page name instead of throwing.
                        operLog.SetOperLog<Sys_JoinApply>(Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "加盟申请列表", (int)OperatorType.导出);//导出记录



                        
               
                   

                   
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "导出失败，请重试！");
            }
        }
        //导出列表结构
        public class JoinApplyExcel
        {
            /// <summary>
            /// The Description text on each property is what the export passes through
            /// GetAttributeDesc for the header, and the property names must match Sys_JoinApply
            /// columns to be filled.
            /// </summary>
            [Description("姓名")]
            public string name { get; set; }
            [Description("手机号码")]
            public string phone { get; set; }
            [Description("省")]
            public string prov { get; set; }
            [Description("市")]
            public string city { get; set; }
            [Description("区")]
            public string area { get; set; }
            [Description("详细地址")]
            public string address { get; set; }
            [Description("插入时间")]
            public string insDateTime { get; set; }

        }
    }
}
