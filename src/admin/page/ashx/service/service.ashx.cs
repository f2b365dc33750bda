/*
 * Serves the admin service list page's AJAX calls for Sys_Service records, choosing an action from
 * the act parameter: a paged, filtered and sorted list, soft delete of one row or of many, and
 * edit. Every call first runs CheckRole against the list page path, and the write actions then
 * also need the matching button id in permission while isCheck is set. Each action reads query or
 * form values, works on the database through this.db with SQL or through a BaseDao, records an
 * operation log keyed by the referring page, and writes JSON back. Exceptions inside an action are
 * caught, logged and answered with the server-error status instead of reaching the client.
 */
using Common.API;
using Common.BindTools;
using Common.Define;
using Common.HttpHelper;
using Common.Ioc;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;

namespace quaveria.admin.page.ashx.service
{
    /// <summary>
    /// service 的摘要说明
    /// </summary>
    public class service : BaseHandle
    {
        // 设置默认需要验证
        bool isCheck = true;
        #region ajax处理
        /// <summary>
        /// Picks the action from act; a missing or unknown act matches default, writes nothing and
        /// leaves an empty text/plain reply.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            // A new BaseDao for each request, used by del and edit to load and save by id; the
            // list and batch delete use this.db with SQL instead.
            Common.BaseDao<Model.Sys_Service> baseDao = new Common.BaseDao<Model.Sys_Service>();

            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];

            // Runs before the switch for every act, the list included; the write actions below
            // then test permission themselves, treating a null permission as no rights.
            CheckRole("/admin/page/service/service_list.aspx", isCheck);
            switch (act)
            {
                #region 获取列表
                //获取数据
                case "getList":
                {
                    try
                    {
                        // Convert.ToInt32 turns a missing value into 0 and throws on text that is
                        // not a number, which lands in the catch below.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                        
                        // Zero or a missing value means no service type filter.
                        int serviceTypeIdP = string.IsNullOrEmpty(context.Request.Params["serviceTypeIdP"]) ?0: Convert.ToInt32(context.Request.Params["serviceTypeIdP"]);
                        // A missing serviceName counts as empty, so no name filter is applied.
                        string serviceName = (context.Request.Params["serviceName"] ?? "").Trim();
                        // Same rule for isShelves: 0 or absent lists rows of every shelf state.
                        int isShelves= string.IsNullOrEmpty(context.Request.Params["isShelves"])?0:Convert.ToInt32(context.Request.Params["isShelves"]);
 
                        string sortName = context.Request.Params["sortName"];
                        string sortOrder = context.Request.Params["sortOrder"];
                        // Only rows with isDelete = 2 are listed; the batch delete below writes 1,
                        // which drops rows from this list.
                        string whereParam = " s.isDelete = 2 ";

 
                        if (serviceTypeIdP!=0)
                        {
                            // serviceTypeIdP is an int by now, so the text added here is only
                            // digits.
                            whereParam +=  " and s.serviceTypeId =" + serviceTypeIdP + "";
                        }

                        if (serviceName != "")
                        {
                            // The name stays a parameter; both queries pass @serviceName wrapped
                            // in %, so it matches anywhere in the name, e.g. "wash" matches "car
                            // wash plus".
                            whereParam += " and s.serviceName like @serviceName";
                        }

                        if (isShelves != 0)
                        {
                            whereParam +=  " and s.isShelves =" + isShelves + "";
                        }

                        // sortName is placed into ORDER BY as text, so it is kept only when it
                        // names a public Sys_Service property in any letter case; anything else
                        // falls back to the default order.
                        if (!string.IsNullOrEmpty(sortName) && typeof(Sys_Service).GetProperty(sortName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) == null)
                        {
                            sortName = null;
                        }
                        // Anything other than desc in any case, including no value, becomes asc.
                        sortOrder = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";

                        // ROW_NUMBER numbers the filtered rows in the chosen order; with no usable
                        // sortName the order is s.Id desc, highest id first, and sortOrder is not
                        // used.
                        string sql = "SELECT TOP " + pageSize + " * FROM (SELECT ROW_NUMBER() OVER (ORDER BY " + (string.IsNullOrEmpty(sortName) ? "s.Id" : sortName) + " " + (string.IsNullOrEmpty(sortName) ? "desc" : sortOrder) + ") AS rownumber,s.*,";
                        // Correlated subquery adds the type's name to each row; it is null when no
                        // Sys_ServiceType row has that id.
                        sql += " (select serviceTypeName from Sys_ServiceType t where t.id = s.serviceTypeId) as serviceTypeName ";
                        sql += " FROM [Sys_Service] s where " + whereParam;
                        // Example: pageNumber 3 and pageSize 10 keep rownumber > 20, and TOP 10
                        // returns rows 21 to 30; pageNumber 1 gives rownumber > 0, the first page.
                        sql += ") A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";

                        // Rows map onto serviceResult so the extra serviceTypeName column has a
                        // property to fill; the parameter is passed whether or not the name filter
                        // uses it.
                        List<serviceResult> rows = this.db.Database.SqlQuery<serviceResult>(sql, new SqlParameter("@serviceName", "%" + serviceName + "%")).ToList();

                        // Same filter without paging, so total counts every match and not just
                        // this page.
                        string sqlCount = "SELECT COUNT(*) FROM  Sys_Service s where " + whereParam;
                        int total = this.db.Database.SqlQuery<int>(sqlCount, new SqlParameter("@serviceName", "%" + serviceName + "%")).FirstOrDefault();
                        string obj = JsonConvert.SerializeObject(rows);
                        // The reply is built by hand as an object holding total and the serialised
                        // rows.
                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + obj + "}");

                        // The log key comes from the Referer path; without that header the log
                        // gets no page.
                        this.operLog.SetOperLog<Sys_Service>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务列表", (int)Common.Define.Configure.OperType.Query, null, null, null);
                    }
                    catch (Exception ex)
                    {                      
                        // If the log call throws after the list was written, this error body is
                        // appended to the same response.
                        LogHelper.ErrorLog(GetType(), ex);
                        context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                    }                  
                    break;
                }
                #endregion

                #region 删除一行
                // Soft delete of one service by the form's id.
                case "del":
                    {
                        ResultData resData = new ResultData();
                        int statusCode = (int)StatusCodeEnum.正确;
                        string info = Common.API.StatusCodeEnum.正确.GetEnumText();
                        try
                        {
                            // Without the Delete button id, or with no permission at all, nothing
                            // is changed and 无权限 is returned.
                            if (isCheck && ((permission == null) || !permission.buttonIds.Contains(((int)(Common.Define.Configure.Permission.Delete)).ToString()))) 
                            {
                                statusCode = (int)StatusCodeEnum.无权限;
                                info = Common.API.StatusCodeEnum.无权限.GetEnumText();
                            }
                            else
                            {
                                int id = Convert.ToInt32(context.Request.Form["id"]);
                                // Loaded through BaseDao and saved with isDelete set to
                                // IsDelete.Y; the row stays in the table.
                                Sys_Service service = baseDao.GetById(id);
                                service.isDelete = (int)IsDelete.Y;
                                baseDao.Update(service);
                                // The changed entity is passed to the log as the record of this
                                // delete.
                                this.operLog.SetOperLog<Sys_Service>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务列表", (int)Common.Define.Configure.OperType.Delete, service, null, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            statusCode = (int)StatusCodeEnum.服务器错误;
                            info = Common.API.StatusCodeEnum.服务器错误.GetEnumText();                           
                            LogHelper.ErrorLog(GetType(), ex);
                        }
                        finally
                        {
                            // finally copies whichever status the try or catch settled on, so a
                            // body is written in every case.
                            resData.statusCode = statusCode;
                            resData.info = info;
                        }
                        context.Response.Write(JsonConvert.SerializeObject(resData));
                        break;                  
                    }
                #endregion

                #region 删除多行
                // Batch soft delete from a comma-separated id list in the form field data.
                case "delRange":
                    {
                        ResultData resData = new ResultData();
                        int statusCode = (int)StatusCodeEnum.正确;
                        string info = Common.API.StatusCodeEnum.正确.GetEnumText();
                        try
                        {
                            if (isCheck && ((permission == null) || !permission.buttonIds.Contains(((int)(Common.Define.Configure.Permission.Delete)).ToString())))
                            {
                                statusCode = (int)StatusCodeEnum.无权限;
                                info = Common.API.StatusCodeEnum.无权限.GetEnumText();
                            }
                            else
                            {
                                string idsStr = context.Request.Form["data"];
                                // An empty string changes nothing and still reports success; a
                                // missing field is null, fails at Split and reports a server
                                // error.
                                if (idsStr != "")
                                {
                                    // Every piece is parsed to int before any SQL runs: "4,7"
                                    // stays "4,7", while "4,x" throws and nothing is updated.
                                    string safeIds = string.Join(",", idsStr.Split(',').Select(x => Convert.ToInt32(x)));
                                    string queryListSql = "select * from Sys_Service where id in (" + safeIds + ")";
                                    // The rows are read before the update so the log holds them as
                                    // they were.
                                    List<Sys_Service> queryList = this.db.Database.SqlQuery<Sys_Service>(queryListSql).ToList();
                                    // One statement marks every listed id; ids with no row simply
                                    // match nothing.
                                    string sql = "update Sys_Service set isDelete = 1 where id in (" + safeIds + ")";
                                    this.db.Database.ExecuteSqlCommand(sql);

                                    this.operLog.SetOperLog<Sys_Service>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务列表", (int)Common.Define.Configure.OperType.BatchDelete, null, null, queryList);
                                }                               
                            }
                        }
                        catch (Exception ex)
                        {
                            statusCode = (int)StatusCodeEnum.服务器错误;
                            info = Common.API.StatusCodeEnum.服务器错误.GetEnumText();
                            LogHelper.ErrorLog(GetType(), ex);
                        }
                        finally
                        {
                            resData.statusCode = statusCode;
                            resData.info = info;
                        }
                        context.Response.Write(JsonConvert.SerializeObject(resData));
                        break;                       
                    }
                #endregion

                #region 编辑
                // Updates one service from the form after checking that its new name is not taken
                // by another live service.
                case "edit":
                    {
                        ResultData resData = new ResultData();
                        int statusCode = (int)StatusCodeEnum.正确;
                        string info = Common.API.StatusCodeEnum.正确.GetEnumText();
                        try
                        {
                            if (isCheck && ((permission == null) || !permission.buttonIds.Contains(((int)(Common.Define.Configure.Permission.Update)).ToString())))
                            {
                                statusCode = (int)StatusCodeEnum.无权限;
                                info = Common.API.StatusCodeEnum.无权限.GetEnumText();
                            }
                            else
                            {                            
                                int id = Convert.ToInt32(context.Request.Form["id"]);
                                // serviceName is required: a missing field throws at Trim and is
                                // reported as a server error.
                                string serviceName = context.Request.Form["serviceName"].Trim();
                                var production = baseDao.GetById(id);//正确的话，这里将对象返回，
                                // Copy taken before any change, so the log can hold the old values
                                // beside the new ones.
                                Sys_Service oldService = Common.Define.BindHelper.CloneV2<Sys_Service, Sys_Service>.Trans(production);

                                // Any not-deleted service with this trimmed name, which may be the
                                // edited row itself.
                                Sys_Service pro = this.db.Sys_Service.Where(g => g.serviceName == serviceName && g.isDelete == (int)IsDelete.N).FirstOrDefault();
                                // Allowed when no live row has the name or the edited row already
                                // has it; renaming to a name held only by another live service
                                // returns 1001.
                                if (pro==null||production.serviceName==serviceName)
                                {
                                    Type t = typeof(Sys_Service);
                                    // Every public property is filled from the form except id and
                                    // isDelete, so the form cannot move or restore a row.
                                    PropertyInfo[] pList = t.GetProperties();
                                    foreach (var p in pList)
                                    {
                                        string propName = p.Name;
                                        if (string.Equals(propName, "id", StringComparison.OrdinalIgnoreCase) || string.Equals(propName, "isDelete", StringComparison.OrdinalIgnoreCase))
                                        {
                                            continue;
                                        }
                                        // Form keys must match property names exactly as spelled;
                                        // serviceName takes the trimmed value checked above.
                                        object propValue = propName == "serviceName" ? serviceName : context.Request.Form[propName];
                                        // Absent or empty form values are skipped, so a field
                                        // keeps its stored value and cannot be cleared through
                                        // this form.
                                        if (propValue != null && propValue.ToString() != "")
                                        {
                                            {
                                                // Text from the form is converted for int and
                                                // decimal fields; the name is the trimmed one that
                                                // was checked; other types receive the raw string,
                                                // which fails for any other non-string type.
                                                if (p.PropertyType == typeof(int) || p.PropertyType == typeof(Nullable<int>))
                                                {
                                                    p.SetValue(production, Convert.ToInt32(propValue));
                                                }
                                                else if (p.PropertyType == typeof(decimal) || p.PropertyType == typeof(Nullable<decimal>))
                                                {
                                                    p.SetValue(production, Convert.ToDecimal(propValue));
                                                }
                                                else
                                                {
                                                    p.SetValue(production, propValue);
                                                }
                                            }
                                        }
                                    }

                                    // Saved only after every property is set; a conversion error
                                    // above skips the save and reports a server error.
                                    baseDao.Update(production);
                                    this.operLog.SetOperLog<Sys_Service>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务列表", (int)Common.Define.Configure.OperType.Update, production, oldService, null);
                                }
                                else {
                                    // A literal status code for the name clash, not taken from
                                    // StatusCodeEnum.
                                    statusCode = 1001;
                                    info = "商品名称已存在";
                                }                              
                            }
                        }
                        catch (Exception ex)
                        {
                            statusCode = (int)StatusCodeEnum.服务器错误;
                            info = Common.API.StatusCodeEnum.服务器错误.GetEnumText();
                            LogHelper.ErrorLog(GetType(), ex);
                        }
                        finally
                        {
                            resData.statusCode = statusCode;
                            resData.info = info;
                        }
                        context.Response.Write(JsonConvert.SerializeObject(resData));
                        break;                       
                    }
                #endregion
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// False asks ASP.NET for a new handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Row shape for the list query: Sys_Service plus the subquery's serviceTypeName and a
        /// shelf label, both serialised with each row.
        /// </summary>
        public class serviceResult : Sys_Service
        {
            public string serviceTypeName { get; set; }
            public string isShelvesName
            {
                get
                {
                    string label = string.Empty;
                    if (this.isShelves != null)
                    {
                        // Maps the stored number to its IsShelves member name; Enum.GetName gives
                        // null for a number with no member.
                        label = Enum.GetName(typeof(Common.Define.Configure.IsShelves), this.isShelves);
                    }
                    else {
                        label = null;
                    }
                    return label;
                }
                // The empty setter ignores any value assigned, so the label is always computed
                // from isShelves.
                set
                { }
            }                       
        }      
    }
}
