/*
 * Answers the admin pages that list operation log entries and their detail rows. operLog's getList
 * builds one WHERE clause from the request filters. It uses that clause both for a ROW_NUMBER page
 * of Sys_OperLog rows joined to Sys_Admin and for a matching COUNT, and replies with JSON holding
 * total and rows. operLogDtl does the same for Sys_OperLogDtl rows, optionally limited to one
 * operLogId. Both call CheckRole first and record the listing through SetLog.SetOperLog; on an
 * exception they write the error log and reply with a ResultData error instead.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using OperatorType = Common.Define.Configure.OperatorType;

namespace quaveria.admin.page.ashx.operLog
{
    /// <summary>
    /// operLog 的摘要说明
    /// </summary>
    public class operLog : BaseHandle
    {
        bool isCheck = true;
        BaseDao<Sys_OperLog> dao = new BaseDao<Sys_OperLog>();
        public override void AjaxProcess(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            //获取页面参数
            string act = context.Request.Params["act"];
            //判断该用户是否有权限登录该页面
            CheckRole("/admin/page/operLog/operLog_list.aspx", isCheck);
            if (act == "getList")//获取列表
            {
                try
                {
                    //获取页面传来的表格配置参数：当前页，每页大小
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    // A missing or empty type or operatorId becomes 0, and 0 means that column is
                    // not filtered. Non-numeric text throws and is answered by the catch.
                    int type = string.IsNullOrEmpty(context.Request.Params["type"]) ? 0 : Convert.ToInt32(context.Request.Params["type"]);
                    int operatorId = string.IsNullOrEmpty(context.Request.Params["operatorId"]) ? 0 : Convert.ToInt32(context.Request.Params["operatorId"]);//操作员id
                    string pageName = context.Request.Params["pageName"];
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];
                    int adminsId = this.sessionModel.id;
                    //SQL语句
                    string strWhere = "1=1";
                    if (operatorId != 0)
                    {
                        strWhere += " and s.operatorId ='" + operatorId + "'";
                    }
                    // Unless the signed-in admin's id is 1, entries whose operatorId is 1 are left
                    // out of both the page and the count.
                    if (adminsId != 1)
                    {
                        strWhere += " and s.operatorId not like '1' ";
                    }
                    //查询条件
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        strWhere += " and s.pageName like @pageName";
                    }
                    // type and operatorId are ints, so they are concatenated into the clause; the
                    // free-text filters go through parameters instead.
                    if (type != 0)
                    {
                        strWhere += " and s.type ='" + type + "'";
                    }
                    // A missing or empty start or end adds no filter.
                    if (!string.IsNullOrEmpty(start))
                    {
                        strWhere += " and s.operatorDateTime >= @start";
                    }
                    if (!string.IsNullOrEmpty(end))
                    {
                        strWhere += " and s.operatorDateTime <= @end";
                    }

                    string strSql = "";
                    strSql = "SELECT TOP " + pageSize + " * FROM ";
                    strSql += "(SELECT ROW_NUMBER() OVER ( ORDER BY s.Id desc ) AS rownumber, s.id,s.operatorId,a.adminName,s.page,s.tableName,s.pageName,s.operatorDateTime,s.type ";
                    // The inner join supplies adminName and drops log entries whose operatorId has
                    // no Sys_Admin row, from both the page and the count.
                    strSql += " FROM Sys_OperLog s inner join Sys_Admin a  on s.operatorId  = a.id ";
                    strSql += " where " + strWhere;
                    // Example: pageSize 20 and pageNumber 2 keep rownumber 21 to 40, numbered from
                    // the highest id down.
                    strSql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";

                    // BuildParameters is called once per query because a SqlParameter cannot
                    // belong to two commands at once. All three are passed even when strWhere
                    // names fewer.
                    List<OperLogResult> data = db.Database.SqlQuery<OperLogResult>(strSql, BuildParameters(pageName, start, end)).ToList();//执行SQL

                    //分页总条数
                    string tstring = "SELECT COUNT(*) FROM  Sys_OperLog s inner join Sys_Admin a  on s.operatorId  = a.id where  " + strWhere;
                    // The count reuses strWhere, so total always matches the filters that produced
                    // the page.
                    int total = db.Database.SqlQuery<int>(tstring, BuildParameters(pageName, start, end)).FirstOrDefault();

                    string dataString = JsonConvert.SerializeObject(data);//序列化返回结果
                    // The reply is an object with total and rows, not a bare array.
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + dataString + "}");//json串传回页面
                    string pname = context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First();
                    Common.Define.SetLog.SetOperLog<Sys_OperLog>(operLog, pname, "操作日志列表页面", (int)OperatorType.Query);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);//异常信息写到指定的文本文件txt
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                }
            }
        }

        /// <summary>
        /// pageName is wrapped in % for a contains match. end gets " 23:59:59" appended, so an end
        /// given as a date alone takes in the whole of that day. Each value only takes effect when
        /// strWhere references it, which happens only when it is non-empty.
        /// </summary>
        private static object[] BuildParameters(string pageName, string start, string end)
        {
            return new object[]
            {
                new SqlParameter("@pageName", "%" + pageName + "%"),
                new SqlParameter("@start", start ?? ""),
                new SqlParameter("@end", end + " 23:59:59")
            };
        }



        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 操作日志返回类用于读取操作员姓名
        /// </summary>
        public class OperLogResult : Sys_OperLog
        {
            /// <summary>
            /// Filled from the adminName column that the joined query selects.
            /// </summary>
            public string adminName { get; set; }

            public string operatorTypeName
            {
                get
                {
                    string operatorTypeName = string.Empty;
                    if (this.type != null)
                    {
                        // Enum.GetName returns null for a code with no OperatorType member, so
                        // such a row serializes a null name.
                        operatorTypeName = Enum.GetName(typeof(Common.Define.Configure.OperatorType), this.type);
                    }
                    else
                    {
                        operatorTypeName = null;
                    }

                    return operatorTypeName;

                }
                set { }
            }
        }
    }


    /// <summary>
    /// operLog 的摘要说明
    /// </summary>
    public class operLogDtl : BaseHandle
    {
        bool isCheck = true;
        BaseDao<Sys_OperLogDtl> dao = new BaseDao<Sys_OperLogDtl>();
        public override void AjaxProcess(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            //获取页面参数
            string act = context.Request.Params["act"];
            //判断该用户是否有权限登录该页面
            CheckRole("/admin/page/operLogDtl/operLogDtl_list.aspx", isCheck);
            if (act == "getList")//获取列表
            {
                try
                {
                    //获取页面传来的表格配置参数：当前页，每页大小
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    // A missing, empty or 0 operLogId lists the detail rows of every log entry.
                    int operLogId = string.IsNullOrEmpty(context.Request.Params["operLogId"]) ? 0 : Convert.ToInt32(context.Request.Params["operLogId"]);

                    string sort = " order by id desc";
                    //SQL语句
                    string strWhere = "";
                    if (operLogId != 0)
                    {
                        strWhere += " and operLogId ='" + operLogId + "'";
                    }

                    string strSql = "";
                    // The 1=1 lets strWhere begin with " and". Rows are numbered from the highest
                    // id down, and the page uses the same offset rule as the log list.
                    strSql = "SELECT TOP " + pageSize + " * FROM (SELECT ROW_NUMBER() OVER (" + sort + ") AS rownumber,* FROM [Sys_OperLogDtl] where 1=1" + strWhere;
                    strSql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";

                    List<Sys_OperLogDtl> data = db.Sys_OperLogDtl.SqlQuery(strSql).ToList();//执行SQL

                    //分页总条数
                    string tstring = "SELECT COUNT(*) FROM [Sys_OperLogDtl] where 1=1 " + strWhere;
                    // The count uses the same strWhere and needs no parameters, since operLogId is
                    // an int concatenated into the clause.
                    int total = db.Database.SqlQuery<int>(tstring).FirstOrDefault();

                    string dataString = JsonConvert.SerializeObject(data);//序列化返回结果
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + dataString + "}");//json串传回页面
                    string pname = context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First();
                    Common.Define.SetLog.SetOperLog<Sys_OperLogDtl>(operLog, pname, "操作日志详情页面", (int)OperatorType.GetList);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);//异常信息写到指定的文本文件txt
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
    }
}
