/*
 * Serves the admin list of Sys_HFApply records as JSON when the act value is getList. It reads
 * paging, sort and filter values from the request, builds a parameterized WHERE clause, and runs a
 * ROW_NUMBER page query plus a COUNT over the same filter. Rows are read as HFApplyResult, whose
 * serviceNames property turns the stored comma-separated hfsiIds into item names when the result
 * is serialized. A visit is logged after success; any exception is logged and answered with a
 * server-error status object instead of the list.
 */
using System;
using System.Web;
using Model;
using Common;
using Common.API;
using Common.Define;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace quaveria.admin.page.ashx.hFApply
{
    /// <summary>
    /// hFApply 的摘要说明
    /// </summary>
    public class hFApply : BaseHandle
    {

        /// <summary>
        /// Handed to CheckRole below; nothing else in this class reads it.
        /// </summary>
        bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_HFApply> baseDao = new BaseDao<Sys_HFApply>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            // Runs before act is examined, so every request to this handler goes through it,
            // whatever act it names.
            CheckRole("/admin/page/hFApply/hFApply_list.aspx", isCheck);

            #region：列表
            //【2015-09-09】list.url = "/xxxx/?sort=abc.sys001&act=getList&orderDir=asc" ;
            if (act == "getList")//列表记录
            {
                try
                {
                    //接收查询条件
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);//当前页数
                    // Missing values convert to 0, so a request without pageSize gets TOP 0 and an
                    // empty rows array, while total still counts all matches.
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);//每页条数


                    string pName = (context.Request.Params["name"] ?? "").Trim();//名称
                    // An empty or missing prov, city or area becomes "0", which the filters below
                    // treat as no restriction.
                    string provStr = string.IsNullOrEmpty(context.Request.Params["prov"]) == true ? "0" : context.Request.Params["prov"];
                    string cityStr = string.IsNullOrEmpty(context.Request.Params["city"]) == true ? "0" : context.Request.Params["city"];
                    string areaStr = string.IsNullOrEmpty(context.Request.Params["area"]) == true ? "0" : context.Request.Params["area"];
                    string startDateTime = context.Request.Params["start"];
                    string endDateTime = context.Request.Params["end"];
                    string orderByColumn = context.Request.Params["sortName"];//排序字段
                    string orderDir = context.Request.Params["sortOrder"];//升降序
                    // Sort name and direction are spliced into SQL text, so they are narrowed
                    // first: a column must be word characters and dots, else the default Id desc
                    // applies; a direction other than asc or desc becomes empty, which SQL Server
                    // reads as ascending.
                    if (!string.IsNullOrEmpty(orderByColumn) && !Regex.IsMatch(orderByColumn, @"^[\w.]+$")) orderByColumn = null;
                    if (!string.IsNullOrEmpty(orderDir) && !Regex.IsMatch(orderDir, "^(?i:asc|desc)$")) orderDir = "";

                    //设置查询条件
                    string whereSql = " 1=1 ";
                    List<SqlParameter> paras = new List<SqlParameter>();
                    if (pName != "")
                    {
                        whereSql = whereSql + " and name like @name";
                        // The wildcards go into the parameter value, so the SQL text stays fixed
                        // and a search for "rose" matches any name containing it.
                        paras.Add(new SqlParameter("@name", "%" + pName + "%"));
                    }
                    if (provStr != "0")
                    {
                        whereSql = whereSql + " and prov = @prov";
                        paras.Add(new SqlParameter("@prov", provStr));
                    }
                    if (cityStr != "0")
                    {
                        whereSql = whereSql + " and city = @city";
                        paras.Add(new SqlParameter("@city", cityStr));
                    }
                    if (areaStr != "0")
                    {
                        whereSql = whereSql + " and area = @area";
                        paras.Add(new SqlParameter("@area", areaStr));
                    }
                    if (startDateTime != "")
                    {
                        whereSql = whereSql + " and insDateTime >= @start";
                        paras.Add(new SqlParameter("@start", startDateTime ?? ""));
                    }
                    if (!string.IsNullOrEmpty(endDateTime))
                    {
                        whereSql = whereSql + " and insDateTime <= @end";
                        // Appending the time makes a date-only end value cover that whole day, up
                        // to its last second.
                        paras.Add(new SqlParameter("@end", endDateTime + " 23:59:59"));
                    }

                    //查询条数
                    string sql = "";
                    // Paging by row number: with pageNumber 3 and pageSize 10, the inner query
                    // numbers all matches in sort order, the outer one keeps rownumber above 20,
                    // and TOP 10 returns rows 21 to 30.
                    sql += "SELECT TOP " + pageSize + " * FROM ";//总行数+每页记录条数 （toppage）
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(orderByColumn) == true ? "Id" : orderByColumn) + " " + (string.IsNullOrEmpty(orderByColumn) == true ? "desc" : orderDir) + " ) AS rownumber,* ";//( 排序字段+排序方式 ) AS 行数（rownumber）
                    sql += " FROM Sys_HFApply ";
                    sql += " where " + whereSql;
                    sql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";//大于【每页条数*(当前页数-1)的记录】
                    // Each query gets fresh SqlParameter copies because ADO.NET rejects a
                    // parameter object that already belongs to another command's collection.
                    var query = db.Database.SqlQuery<HFApplyResult>(sql, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).ToList();

                    //查询总条数
                    string sql2 = "SELECT COUNT(*) FROM Sys_HFApply where  " + whereSql;
                    // Uses the same WHERE text and parameters, so total describes the filtered set
                    // the page was cut from.
                    int total = db.Database.SqlQuery<int>(sql2, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).FirstOrDefault();

                    string s = JsonConvert.SerializeObject(query);
                    // The envelope is built by hand as {"total":n,"rows":[...]}; serializing the
                    // rows is what triggers each serviceNames lookup.
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + s + "}");

                    // The logged page name is the referrer's last path segment without its query,
                    // e.g. .../hFApply_list.aspx?x=1 gives hFApply_list.aspx; with no referrer,
                    // null is passed.
                    SetLog.SetOperLog<Sys_HFApply>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "婚房定制申请列表", (int)Enums.OperType.Visit, null, null, null);

                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);
                    // On failure the body is a ResultData object, not the total/rows shape, so
                    // callers must tell the two apart.
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                }
            }
            #endregion
        }
        /// <summary>
        /// 预约记录对象
        /// </summary>
        public class HFApplyResult : Sys_HFApply
        {
            /// <summary>
            /// Worked out per row while serializing, from the comma-separated ids in hfsiIds. Each
            /// row with ids opens (and disposes) its own context and runs one extra query.
            /// </summary>
            public string serviceNames
            {
                get
                {
                    string s = string.Empty;
                    // Entries are trimmed and only all-digit ones kept, so " 3, x,5," becomes
                    // "3,5", and only digits and commas reach the IN list.
                    string ids = string.Join(",", (hfsiIds ?? "").Split(',').Select(x => x.Trim()).Where(x => x != "" && x.All(char.IsDigit)));
                    if (ids == "")
                    {
                        return s;
                    }
                    string sql = "select * from Sys_HFServiceItem where id in (" + ids + ")";
                    List<Sys_HFServiceItem> list;
                    using (var db = new quaveriaEntities())
                        list = db.Database.SqlQuery<Sys_HFServiceItem>(sql).ToList();
                    // Each name is followed by a space, in whatever order the query returns them,
                    // e.g. "Flowers Lights ".
                    foreach (var item in list)
                    {
                        s += item.name + " ";
                    }
                    return s;
                }
                // Assigned values are dropped, so the value is always computed from hfsiIds when
                // read.
                set { }
            }
        }
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
