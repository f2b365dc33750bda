/*
 * Serves the admin service-category page's AJAX calls for Sys_ServiceType records, chosen by act:
 * a paged, filtered and sorted list, soft delete of one category or several, and edit. Each call
 * runs CheckRole on the category list page, the write actions test a button id in permission while
 * isCheck is set, and the work goes through this.db with SQL or through a BaseDao. Both deletes
 * first look in Sys_Service and refuse while any live service still belongs to a category being
 * deleted. Edit refuses a name used by another live category. Each action logs the operation keyed
 * by the referring page and writes JSON back, turning exceptions into the server-error status.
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

namespace quaveria.admin.page.ashx.serviceType
{
    /// <summary>
    /// serviceType 的摘要说明
    /// </summary>
    public class serviceType : BaseHandle
    {
        // 设置默认需要验证
        bool isCheck = true;
        #region ajax处理
        /// <summary>
        /// Picks the action from act; a missing or unknown act falls to default and writes nothing.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            // A new BaseDao for each request, used by del and edit to load and save by id.
            Common.BaseDao<Model.Sys_ServiceType> baseDao = new Common.BaseDao<Model.Sys_ServiceType>();

            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];

            // Runs for every act before the switch, the list included.
            CheckRole("/admin/page/serviceType/serviceType_list.aspx", isCheck);
            switch (act)
            {
                #region 获取列表
                //获取数据
                case "getList":
                    {
                        try
                        {
                            // Convert.ToInt32 turns a missing value into 0 and throws on text that
                            // is not a number, which the catch below answers.
                            int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                            int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                            // A missing serviceTypeName counts as empty, so no name filter is
                            // applied.
                            string ServiceTypeName = (context.Request.Params["serviceTypeName"] ?? "").Trim();
                            // Zero or a missing value means no isView filter.
                            int isView = string.IsNullOrEmpty(context.Request.Params["isView"])?0:Convert.ToInt32(context.Request.Params["isView"]);          
                            string sortName = context.Request.Params["sortName"];
                            string sortOrder = context.Request.Params["sortOrder"];
                            // Only rows with isDelete = 2 are listed; the batch delete below
                            // writes 1.
                            string whereParam = " isDelete = 2 ";
                            if (ServiceTypeName != "")
                            {
                                // The name stays a parameter and is matched anywhere in
                                // serviceTypeName through the % added around it.
                                whereParam += " and serviceTypeName like @serviceTypeName";
                            }

                            if (isView!=0)
                            {
                                // isView is an int by now, so only digits are added to the SQL.
                                whereParam += " and isView =" + isView;
                            }

                            // sortName goes into ORDER BY as text, so it is kept only when it
                            // names a public Sys_ServiceType property in any letter case;
                            // otherwise the default order is used.
                            if (!string.IsNullOrEmpty(sortName) && typeof(Sys_ServiceType).GetProperty(sortName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) == null)
                            {
                                sortName = null;
                            }
                            // Anything but desc in any case, including no value, becomes asc.
                            sortOrder = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";

                            string sql = "";
                            sql = "SELECT TOP " + pageSize + " * FROM ";
                            // The inner query has no table alias, so the default order is Id desc
                            // and sortName is used as a bare column name.
                            sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "Id" : sortName) + " " + (string.IsNullOrEmpty(sortName) ? "desc" : sortOrder) + " ) AS rownumber, *";
                            sql += " FROM Sys_ServiceType ";
                            sql += " where " + whereParam;
                            // Example: pageNumber 2 and pageSize 15 keep rownumber > 15, and TOP
                            // 15 returns rows 16 to 30.
                            sql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";

                            // Rows map straight onto Sys_ServiceType; the parameter is passed
                            // whether or not the name filter uses it.
                            List<Sys_ServiceType> rows = this.db.Database.SqlQuery<Sys_ServiceType>(sql, new SqlParameter("@serviceTypeName", "%" + ServiceTypeName + "%")).ToList();

                            string sqlCount = "SELECT COUNT(*) FROM  Sys_ServiceType where  " + whereParam;
                            // Same filter without paging, so total counts every match.
                            int total = this.db.Database.SqlQuery<int>(sqlCount, new SqlParameter("@serviceTypeName", "%" + ServiceTypeName + "%")).FirstOrDefault();
                            string obj = JsonConvert.SerializeObject(rows);
                            // The reply is built by hand as an object holding total and the
                            // serialised rows.
                            context.Response.Write("{\"total\":" + total + ",\"rows\":" + obj + "}");

                            // The operation log key is the last path segment of the referring page
                            // with its query string removed; a request with no Referer header
                            // logs no page.
                            this.operLog.SetOperLog<Sys_ServiceType>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务分类列表", (int)Common.Define.Configure.OperType.Query, null, null, null);
                        }
                        catch (Exception ex)
                        {
                            // Errors in the list are logged and answered with code 500.
                            LogHelper.ErrorLog(GetType(), ex);
                            context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                        }
                        break;
                    }
                #endregion

                #region 删除一行
                // Soft delete of one category, refused while it still holds live services.
                case "del":
                    {
                        ResultData resData = new ResultData();
                        int statusCode = (int)StatusCodeEnum.正确;
                        string info = Common.API.StatusCodeEnum.正确.GetEnumText();
                        try
                        {
                            // Needs the Delete button id in permission.buttonIds while isCheck is
                            // set.
                            if (isCheck && !permission.buttonIds.Contains(((int)(Common.Define.Configure.Permission.Delete)).ToString()))
                            {
                                statusCode = (int)StatusCodeEnum.无权限;
                                info = Common.API.StatusCodeEnum.无权限.GetEnumText();
                            }
                            else
                            {
                                int id = Convert.ToInt32(context.Request.Form["id"]);
                                // Any service in this category whose isDelete is IsDelete.N blocks
                                // the delete.
                                var serv = this.db.Sys_Service.Where(s => s.serviceTypeId == id && s.isDelete == (int)IsDelete.N).FirstOrDefault();
                                if (serv == null)
                                {
                                    // Loaded through BaseDao and saved with isDelete set to
                                    // IsDelete.Y; the row stays in the table.
                                    Sys_ServiceType serviceType = baseDao.GetById(id);
                                    serviceType.isDelete = (int)IsDelete.Y;
                                    baseDao.Update(serviceType);
                                    this.operLog.SetOperLog<Sys_ServiceType>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务分类列表", (int)Common.Define.Configure.OperType.Delete, serviceType, null, null);
                                }
                                else
                                {
                                    // Literal code 3005 with a prompt to delete the category's
                                    // services first; nothing is changed.
                                    statusCode = 3005;
                                    info = "请先删除服务分类下的服务";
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
                            // finally copies whichever status was settled on, so a body is written
                            // in every case.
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
                            if (isCheck && !permission.buttonIds.Contains(((int)(Common.Define.Configure.Permission.Delete)).ToString()))
                            {
                                statusCode = (int)StatusCodeEnum.无权限;
                                info = Common.API.StatusCodeEnum.无权限.GetEnumText();
                            }
                            else
                            {
                                string idsStr = context.Request.Form["data"];
                                // Split runs before the empty check: "" gives one empty piece, and
                                // the check below keeps it from being used; a missing field is
                                // null and fails here as a server error.
                                string[] ids = idsStr.Split(',');
                                if (idsStr != "")
                                {
                                    // One live service in any listed category blocks the whole
                                    // batch; the ids are compared as text with serviceTypeId.
                                    var serv = this.db.Sys_Service.Where(b => ids.Contains(b.serviceTypeId.ToString()) && b.isDelete == (int)IsDelete.N).FirstOrDefault();
                                    if (serv == null)
                                    {
                                        // Every piece is parsed to int before the update: "2,5"
                                        // stays "2,5", while "2,x" throws and nothing is changed.
                                        string safeIds = string.Join(",", ids.Select(x => Convert.ToInt32(x)));
                                        string queryListSql = "select * from Sys_ServiceType where id in (" + safeIds + ")";
                                        // The rows are read before the update so the log holds
                                        // them as they were.
                                        List<Sys_ServiceType> queryList = this.db.Database.SqlQuery<Sys_ServiceType>(queryListSql).ToList();
                                        string sql = "update Sys_ServiceType set isDelete = 1 where id in (" + safeIds + ")";
                                        // One statement marks every listed id; ids with no row
                                        // match nothing.
                                        this.db.Database.ExecuteSqlCommand(sql);

                                        this.operLog.SetOperLog<Sys_ServiceType>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务分类列表", (int)Common.Define.Configure.OperType.BatchDelete, null, null, queryList);
                                    }
                                    else {
                                        // Same literal 3005 reply as the single delete; no
                                        // category in the batch is changed.
                                        statusCode = 3005;
                                        info = "请先删除服务分类下的服务";
                                    }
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
                // Updates one category from the form after checking that its new name is not taken
                // by another live category.
                case "edit":
                    {
                        ResultData resData = new ResultData();
                        int statusCode = (int)StatusCodeEnum.正确;
                        string info = Common.API.StatusCodeEnum.正确.GetEnumText();
                        try
                        {
                            if (isCheck && !permission.buttonIds.Contains(((int)(Common.Define.Configure.Permission.Update)).ToString()))
                            {
                                statusCode = (int)StatusCodeEnum.无权限;
                                info = Common.API.StatusCodeEnum.无权限.GetEnumText();
                            }
                            else
                            {
                                    // The name is trimmed before the duplicate check and stored
                                    // trimmed, so names differing only by surrounding spaces count
                                    // as the same.
                                    int id = Convert.ToInt32(context.Request.Form["id"]);
                                    // A missing serviceTypeName field throws at Trim and is
                                    // reported as a server error.
                                    string ServiceTypeName = context.Request.Form["serviceTypeName"].Trim();
                                    var serviceType = baseDao.GetById(id);//正确的话，这里将对象返回，
                                    // Copy taken before any change, so the log can hold the old
                                    // values beside the new ones.
                                    Sys_ServiceType oldServiceType = Common.Define.BindHelper.CloneV2<Sys_ServiceType, Sys_ServiceType>.Trans(serviceType);

                                    // Any not-deleted category with this trimmed name, which may
                                    // be the edited row itself.
                                    Sys_ServiceType serv = this.db.Sys_ServiceType.Where(b => b.serviceTypeName == ServiceTypeName&&b.isDelete==(int)IsDelete.N).FirstOrDefault();
                                    // Allowed when no live row has the name or the edited row
                                    // already has it; renaming to a name held only by another live
                                    // category returns 1001.
                                    if (serv == null || serviceType.serviceTypeName == ServiceTypeName)
                                    {
                                        Type t = typeof(Sys_ServiceType);
                                        // Every public property is filled from the form except id
                                        // and isDelete, so the form cannot move or restore a row.
                                        PropertyInfo[] pList = t.GetProperties();
                                        foreach (var p in pList)
                                        {
                                            string propName = p.Name;
                                            if (string.Equals(propName, "id", StringComparison.OrdinalIgnoreCase) || string.Equals(propName, "isDelete", StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }
                                            // Form keys must match property names exactly as
                                            // spelled; serviceTypeName takes the trimmed value
                                            // checked above.
                                            object propValue = propName == "serviceTypeName" ? ServiceTypeName : context.Request.Form[propName];
                                            // Absent or empty values are skipped, so a field keeps
                                            // its stored value and cannot be cleared here.
                                            if (propValue != null && propValue.ToString() != "")
                                            {
                                                {
                                                    // Form text is converted for int and decimal
                                                    // properties; any other type receives the raw
                                                    // string, which fails for non-string types and ends
                                                    // in the catch.
                                                    if (p.PropertyType == typeof(int) || p.PropertyType == typeof(Nullable<int>))
                                                    {
                                                        p.SetValue(serviceType, Convert.ToInt32(propValue));
                                                    }
                                                    else if (p.PropertyType == typeof(decimal) || p.PropertyType == typeof(Nullable<decimal>))
                                                    {
                                                        p.SetValue(serviceType, Convert.ToDecimal(propValue));
                                                    }
                                                    else
                                                    {
                                                        p.SetValue(serviceType, propValue);
                                                    }
                                                }
                                            }
                                        }

                                        // Saved only after every property is set; a conversion
                                        // error above skips the save.
                                        baseDao.Update(serviceType);
                                        this.operLog.SetOperLog<Sys_ServiceType>(context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "服务分类列表", (int)Common.Define.Configure.OperType.Update, serviceType, oldServiceType, null);
                                    }
                                    else
                                    {
                                        // A literal status code for the name clash, not taken from
                                        // StatusCodeEnum.
                                        statusCode = 1001;
                                        info = "服务分类名称已存在";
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
    }
}
