/*
 * Filters service orders and exports them to an Excel file. On first load, it fills the
 * order-state dropdown from Configure.OrderState and the shop dropdown from Sys_Shop, each with a
 * Configure.ChooseItem.请选择 entry. The export handler builds a WHERE clause from the filter
 * controls and the session role. It runs a raw SQL join of orders with shop names into
 * ServiceOrderExcel rows and converts them to a DataTable. It then derives column headers from
 * each property's attribute text, sends the workbook and writes an operation log.
 */
using Common.API;
using Common.Class;
using Common.Define;
using Configure = Common.Define.Configure;
using MelsaVex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;

namespace quaveria.admin.page.serviceOrder
{
    public partial class serviceOrder_list : BasePage
    {
        /// <summary>
        /// Passed to CheckRole for this page's access check.
        /// </summary>
        private bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);//权限校验
            // Binding only on first load keeps the user's dropdown choices across postbacks, so
            // btnExcel_Click reads what was selected.
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 数据绑定
        /// </summary>
        private void Bind()
        {
            try
            {
                ddlOrderState.DataSource = ListTypeForEnum<Configure.OrderState>();
                ddlBind(ddlOrderState, "text", "value", ((int)Configure.ChooseItem.请选择).ToString());
                // Shops are listed by sort in descending order, showing shopName and posting id.
                ddlShopId.DataSource = db.Sys_Shop.Select(s => s).OrderByDescending(s => s.sort).ToList();
                ddlBind(ddlShopId, "shopName", "id", ((int)Configure.ChooseItem.请选择).ToString());
            }
            catch (Exception exp)
            {
                LogHelper.ErrorLog(this.GetType(), exp);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        protected void btnExcel_Click(object sender, EventArgs e)
        {
            try
            {
                string orderNO = txtOrderNO.Text.Trim();
                string name = txtName.Text.Trim();
                string startDate = start.Text.Trim();
                string endDate = end.Text.Trim();
                // In the handler, a selected value of 0 in either dropdown means no filter on that
                // field.
                int shopId = Convert.ToInt32(ddlShopId.SelectedValue);
                int orderState = Convert.ToInt32(ddlOrderState.SelectedValue);
                // Starting with 1=1 lets every filter append " and ..." without tracking whether
                // it is the first condition.
                string sqlWhere = " 1=1 ";
                List<SqlParameter> sqlParams = new List<SqlParameter>();
                // For role 2, the shop whose name equals the signed-in admin name always replaces
                // the dropdown choice; if none matches, no order is exported.
                if (sessionModel.roleId == (int)RoleEnum.Type.门店)
                {
                    var shop = db.Sys_Shop.FirstOrDefault(s => s.shopName == sessionModel.adminName);
                    if (shop != null)
                    {
                        sqlWhere += " and o.shopId = " + shop.id;
                    }
                    else
                    {
                        sqlWhere += " and 1=0";
                    }
                }
                else
                {
                    // Roles other than 门店 filter by the dropdown shop, and 0 exports all shops.
                    if (shopId != 0)
                    {
                        sqlWhere += " and o.shopId = " + "'" + shopId + "'";
                    }
                }
                // Text filters match substrings, so orderNO 123 becomes @orderNO = %123% and
                // matches any order number containing 123.
                if (orderNO != "")
                {
                    sqlWhere += " and o.orderNO like @orderNO";
                    sqlParams.Add(new SqlParameter("@orderNO", "%" + orderNO + "%"));
                }
                if (name != "")
                {
                    sqlWhere += " and o.name like @name";
                    sqlParams.Add(new SqlParameter("@name", "%" + name + "%"));
                }
                if (orderState != 0)
                {
                    sqlWhere += " and o.orderState =" + "'" + orderState + "'";
                }
                // Dates go to SQL as the typed text. The end date has 23:59:59 appended, so an end
                // of D becomes "D 23:59:59" and includes the whole of day D.
                if (startDate != "")
                {
                    sqlWhere += " and o.insDateTime >= @startDate";
                    sqlParams.Add(new SqlParameter("@startDate", startDate));
                }
                if (endDate != "")
                {
                    sqlWhere += " and o.insDateTime <= @endDate";
                    sqlParams.Add(new SqlParameter("@endDate", endDate + " 23:59:59"));
                }
                string sqlText = "";
                sqlText += "SELECT o.*,s.shopName FROM Sys_ServiceOrder o inner join Sys_Shop s on s.id=o.shopId ";
                sqlText += " where " + sqlWhere;
                // SqlQuery maps result columns to ServiceOrderExcel properties by name, with
                // shopName coming from the join. The inner join leaves out orders whose shopId has
                // no Sys_Shop row.
                List<ServiceOrderExcel> list = db.Database.SqlQuery<ServiceOrderExcel>(sqlText, sqlParams.ToArray()).ToList();
                DataTable dt = ToDataTable.LINQToDataTable1(list);

                ExcelConfig excelconfig = new ExcelConfig();
                excelconfig.Title = "服务订单数据";
                excelconfig.IsAllSizeColumn = true;
                excelconfig.TitlePoint = 14;
                excelconfig.TitleHeight = 20;
                excelconfig.HeadPoint = 12;
                excelconfig.FileName = "服务订单列表.xlsx";
                List<ColumnModel> columns = new List<ColumnModel>();//excel表头的列名
                Type type = typeof(ServiceOrderExcel);
                // Every public property, including the computed orderStateName, becomes a column.
                // The raw orderState is skipped, so the sheet shows the state name under the same
                // header text.
                PropertyInfo[] pi = type.GetProperties();
                foreach (PropertyInfo p in pi)
                {
                    string Column = p.Name;
                    if (p.Name != "orderState")
                    {
                        ColumnModel columnModel = new ColumnModel();
                        columnModel.Column = Column;
                        // Header text comes from the property's attribute through
                        // SetLog.GetAttributeDesc.
                        columnModel.ExcelColumn = SetLog.GetAttributeDesc(p);
                        columns.Add(columnModel);
                    }
                }
                excelconfig.ColumnEntity = columns;
                // The workbook is built from dt using the configured title, file name and columns.
                ExcelHelper.ExcelDownload(dt, excelconfig);
                // The export is logged after the file is written, using the referring page name; a
                // missing referrer logs no page name.
                SetLog.SetOperLog<Model.Sys_ServiceOrder>(operLog, Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务订单列表", (int)Configure.OperatorType.导出, null);
            }
            catch (Exception exp)
            {
                LogHelper.ErrorLog(this.GetType(), exp);
                PageHelper.Alert("错误！", "导出失败，请重试！");
            }
        }
        /// <summary>
        /// One exported row; property names must match the SQL column names to be filled, and the
        /// time columns are read as strings.
        /// </summary>
        public class ServiceOrderExcel
        {
            [Description("订单编号")]
            public string orderNO { get; set; }
            [Description("门店")]
            public string shopName { get; set; }
            [Description("订单状态")]
            public int? orderState { get; set; }
            [Description("订单状态")]
            public string orderStateName
            {
                get
                {
                    string result = string.Empty;
                    // A null or undefined state gives null (Enum.GetName throws on null), so an empty
                    // cell.
                    result = this.orderState == null ? null : Enum.GetName(typeof(Configure.OrderState), this.orderState);
                    return result;
                }
                // The setter discards any value, so orderStateName always reflects orderState.
                set { }
            }
            [Description("创建时间")]
            public string insDateTime { get; set; }
            [Description("到店时间")]
            public string shopDateTime { get; set; }
            [Description("结束服务时间")]
            public string jieshuDateTime { get; set; }
            [Description("取货时间")]
            public string pickUpDateTime { get; set; }
            [Description("评价时间")]
            public string evaluateDateTime { get; set; }
            [Description("取消时间")]
            public string cancelDateTime { get; set; }
            [Description("总价")]
            public decimal? totalPrice { get; set; }
            [Description("备注")]
            public string remark { get; set; }
            [Description("姓名")]
            public string name { get; set; }
            [Description("手机号")]
            public string phone { get; set; }
            [Description("评分")]
            public int? score { get; set; }
            [Description("评价内容")]
            public string evaluationContent { get; set; }
        }
    }
}
