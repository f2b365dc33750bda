/*
 * Serves the admin feedback list as one filtered, sorted, paged JSON response. AjaxProcess reads
 * the act parameter, and only "getList" does any work. That action builds a single WHERE clause
 * with numbered placeholders from the name and date filters. A ROW_NUMBER page query and a COUNT
 * query then share that clause and its argument list. The sort column and direction are spliced
 * into the SQL text, so they are kept only if they match fixed patterns, and the result is written
 * as a total plus the current page's rows.
 */
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Text.RegularExpressions;
using Common;

namespace quaveria.admin.page.ashx.feedBack
{
    public class feedBack : BaseHandle  
    {
        bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            var dao = new BaseDao<Sys_FeedBack>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/feedBack/feedBack_list.aspx", isCheck);
            if (act == "getList")
            {
                try
                {
                    // Convert.ToInt32 turns a missing value into 0, so a missing pageNumber gives
                    // currentPage 0, which still selects the first rows. A missing pageSize gives
                    // TOP 0 and an empty page.
                    int currentPage = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string nickName = (context.Request.Params["name"] ?? "").Trim();
                    string searchTimeStart = context.Request.Params["start"];
                    string searchTimeEnd = context.Request.Params["end"];
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    // sortName is concatenated into ORDER BY, so only a plain or dotted identifier
                    // such as "f.insDateTime" survives. Anything else becomes empty, and the
                    // default f.Id desc is used.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                    {
                        sortName = "";
                    }
                    // A rejected direction becomes empty. With a valid sortName that leaves ORDER
                    // BY with no direction, which SQL Server reads as ascending.
                    if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, @"^(?i)(asc|desc)$"))
                    {
                        sortOrder = "";
                    }
                    // "1=1" gives every optional filter a clause it can extend with " and ...".
                    string search = "1=1";
                    var args = new List<object>();
                    if (nickName != "")
                    {
                        // The placeholder number is args.Count taken just before the matching Add,
                        // so each {n} points at its own argument. For example, a name and a start
                        // date give {0} and {1}, which Entity Framework sends as SQL parameters.
                        search += " and name like {" + args.Count + "}";
                        args.Add("%" + nickName + "%");
                    }
                    // A missing or empty "start" or "end" parameter adds no date condition.
                    if (!string.IsNullOrEmpty(searchTimeStart))
                    {
                        search += " and f.insDateTime >= {" + args.Count + "}";
                        args.Add(searchTimeStart);
                    }
                    if (!string.IsNullOrEmpty(searchTimeEnd))
                    {
                        search += " and f.insDateTime <= {" + args.Count + "}";
                        // The end date gets the day's last second, so records from anywhere on the
                        // end day still match.
                        args.Add(searchTimeEnd + " 23:59:59");
                    }
                    string sql = "";

                    // Rows numbered above pageSize * (currentPage - 1) are kept, then TOP pageSize
                    // cuts the page. For example, page 3 with size 10 returns rownumbers 21 to 30.
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "f.Id" : sortName) + " "
                        + (string.IsNullOrEmpty(sortName) ? "desc" : sortOrder) + " ) AS rownumber,f.* ";
                    sql += " FROM Sys_FeedBack f ";
                    sql += " where " + search;
                    sql += ")A where rownumber > " + pageSize * (currentPage - 1) + " order by rownumber";
                    var list = db.Database.SqlQuery<FeedBackResult>(sql, args.ToArray()).ToList();


                    // The count reuses the same clause and arguments without paging, so total is
                    // the whole filtered count the client pages over.
                    string sqlCount = "SELECT COUNT(*) FROM Sys_FeedBack f where  " + search;
                    int totalCount = db.Database.SqlQuery<int>(sqlCount, args.ToArray()).FirstOrDefault();
                    string jsonStr = JsonConvert.SerializeObject(list);
                    context.Response.Write("{\"total\":" + totalCount + ",\"rows\":" + jsonStr + "}");
                    // The log page name is the last URL segment of the referrer with its query
                    // string removed; a request without a referrer logs no page name.
                    SetLog.SetOperLog<Sys_FeedBack>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "客户反馈列表", OperTypeEnum.列表);
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and the client gets a server-error status.
                    LogHelper.ErrorLog(this.GetType(), ex);                  
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                }
            }
        }
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Row type for the list query: every Sys_FeedBack column plus a nickName property.
        /// </summary>
        public class FeedBackResult : Sys_FeedBack
        {
            public string nickName{get;set;}
        }

    }
}
