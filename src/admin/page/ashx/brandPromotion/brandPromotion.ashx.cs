/*
 * Serves the brand-promotion list page's AJAX calls: a paged list with title search, single
 * delete, batch delete and edit, chosen by the "act" value. The branch layout matches the admin
 * handler: CheckRole first, then a button-permission check on each write, a JSON ResultData reply,
 * and an operation log entry through the inherited operLog. Edit checks that the trimmed title is
 * unique, then copies every non-empty form field onto the loaded entity by reflection before
 * saving. There is no logout branch, and an unrecognised act writes nothing.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;

namespace quaveria.admin.page.ashx.brandPromotion
{
    public class brandPromotion : BaseHandle
    {
        bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_BrandPromotion> baseDao = new BaseDao<Sys_BrandPromotion>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];

            // This gates every act in this handler against the brand-promotion list page, passing
            // isCheck along.
            CheckRole("/admin/page/brandPromotion/brandPromotion_list.aspx", isCheck);
            if (act == "getList")
            {
                try
                {
                    // Missing paging values convert to 0; pageSize 0 yields TOP 0, which returns
                    // an empty page while total still counts every match.
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string title = (context.Request.Params["title"] ?? "").Trim();
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];

                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z0-9_.]+$"))
                    {
                        sortName = "";
                    }
                    if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, @"^(?i:asc|desc)$"))
                    {
                        sortOrder = "";
                    }

                    // The 1=1 base lets the title filter be appended with a plain " and " whether
                    // or not it is used.
                    string where = " 1=1 ";
                    if (title != "")
                    {
                        where += " and title like @title";
                    }

                    string sql = "";
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    // Without a valid sortName the rows are ordered by Id descending, newest ids
                    // first, and any sortOrder sent is ignored.
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "Id" : sortName) + " " + (string.IsNullOrEmpty(sortName) ? "desc" : sortOrder) + " ) AS rownumber,* ";
                    sql += " FROM Sys_BrandPromotion ";
                    sql += " where " + where ;
                    sql += ")A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";
                    // The title is bound as a parameter wrapped in % wildcards, so "sale" matches
                    // any title containing it; the parameter is passed even when the where clause
                    // does not use it.
                    var ls = db.Database.SqlQuery<Sys_BrandPromotion>(sql, new SqlParameter("@title", "%" + title + "%")).ToList();

                    string sqlCount = "SELECT COUNT(*) FROM Sys_BrandPromotion where  " + where ;
                    // The same where clause and parameter give the count, so total matches the
                    // filtered list that is being paged.
                    int count = db.Database.SqlQuery<int>(sqlCount, new SqlParameter("@title", "%" + title + "%")).FirstOrDefault();
                    string jsonStr = JsonConvert.SerializeObject(ls);
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + jsonStr + "}");
                    SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "品牌推广列表", OperTypeEnum.列表);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(GetType(), ex);
                    // The error branch sends a ResultData object instead of the total/rows shape,
                    // so the client must handle both.
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                }
            }

            if (act == "del")
            {
                ResultData resultData = new ResultData();
                int statusCode = (int)StatusCodeEnum.ActionSuccess;
                string info = StatusCodeEnum.ActionSuccess.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Contains(OperTypeEnum.删除.ToString()))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        // The record is loaded first so the deleted values can go into the log.
                        var tmp = baseDao.GetById(id);
                        baseDao.Delete(tmp);
                        SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "品牌推广列表", OperTypeEnum.删除, tmp);
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.Auth;
                        info = StatusCodeEnum.Auth.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    statusCode = (int)StatusCodeEnum.ServerError;
                    info = StatusCodeEnum.ServerError.GetEnumText();
                    LogHelper.ErrorLog(GetType(), ex);
                }
                finally
                {
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }

            //批量删除
            if (act == "delRange")
            {
                ResultData resultData = new ResultData();
                int statusCode = (int)StatusCodeEnum.ActionSuccess;
                string info = StatusCodeEnum.ActionSuccess.GetEnumText();
                try
                {
                    // Batch delete here is gated by the same single-delete button id as del.
                    if (!isCheck || permission.buttonIds.Contains(OperTypeEnum.删除.ToString()))
                    {
                        var id = context.Request.Form["data"];
                        // A null data field passes this test and fails in Split, so the client
                        // gets a server error. An empty string deletes nothing and still reports
                        // success.
                        if (id != "")
                        {
                            // Parsing each part to int and rejoining means only digits and commas
                            // reach the IN list; for example "4, 9" becomes "4,9".
                            id = string.Join(",", id.Split(',').Select(s => Convert.ToInt32(s.Trim())));
                            string sql = "select * from Sys_BrandPromotion where id in (" + id + ")";
                            // The rows are fetched before DeleteRange removes them, so the log
                            // receives their full contents.
                            var tmps = db.Database.SqlQuery<Sys_BrandPromotion>(sql).ToList();
                            baseDao.DeleteRange(id);
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "品牌推广列表", OperTypeEnum.批量删除, null, null, tmps);
                        }

                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.Auth;
                        info = StatusCodeEnum.Auth.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    statusCode = (int)StatusCodeEnum.ServerError;
                    info = StatusCodeEnum.ServerError.GetEnumText();
                    LogHelper.ErrorLog(GetType(), ex);
                }
                finally
                {
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            if (act == "edit")
            {
                ResultData resultData = new ResultData();
                int statusCode = (int)StatusCodeEnum.ActionSuccess;
                string info = StatusCodeEnum.ActionSuccess.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Contains(OperTypeEnum.编辑.ToString()))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        // The title is required; a missing field throws here and is reported as a
                        // server error.
                        string title = context.Request.Form["title"].Trim();
                        var tmp = baseDao.GetById(id);
                        // The pre-edit copy is taken before reflection changes the entity and is
                        // logged as the old state.
                        var old = BindHelper.CloneV2<Sys_BrandPromotion, Sys_BrandPromotion>.Trans(tmp);
                        var exist = db.Sys_BrandPromotion.Where(g => g.title == title).FirstOrDefault();
                        // Saving only goes ahead when no promotion has this title or it is already
                        // this record's title. Another record with the same title gives status
                        // 1001.
                        if (exist == null || tmp.title == title)
                        {
                            Type type = typeof(Sys_BrandPromotion);
                            PropertyInfo[] propertys = type.GetProperties();
                            foreach (var pi in propertys)
                            {
                                string name = pi.Name;
                                // The title property takes the trimmed value read above, so stored
                                // titles have no surrounding spaces; all other fields are used as
                                // sent.
                                var obj = name == "title" ? title : context.Request.Form[name];
                                if (obj != null && obj.ToString() != "")
                                {
                                    // Only int, decimal and their nullable forms are converted.
                                    // Empty or absent fields are skipped, so they keep their
                                    // current values.
                                    if (pi.PropertyType == typeof(int) || pi.PropertyType == typeof(int?))
                                    {
                                        pi.SetValue(tmp, Convert.ToInt32(obj));
                                    }
                                    else if (pi.PropertyType == typeof(decimal) || pi.PropertyType == typeof(decimal?))
                                    {
                                        pi.SetValue(tmp, Convert.ToDecimal(obj));
                                    }
                                    else
                                    {
                                        // Any other property type is set to the raw string, which
                                        // only succeeds for string properties; otherwise SetValue
                                        // throws and the edit is reported as a server error.
                                        pi.SetValue(tmp, obj);
                                    }
                                }
                            }
                            baseDao.Update(tmp);
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "品牌推广列表", OperTypeEnum.编辑, tmp, old);
                        }
                        else
                        {
                            statusCode = 1001;
                            info = "标题已存在";
                        }

                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.Auth;
                        info = StatusCodeEnum.Auth.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    statusCode = (int)StatusCodeEnum.ServerError;
                    info = StatusCodeEnum.ServerError.GetEnumText();
                    LogHelper.ErrorLog(GetType(), ex);
                }
                finally
                {
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultData));

            }
        }

        /// <summary>
        /// Always reports false.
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
