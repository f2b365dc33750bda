/*
 * Answers the AJAX calls of the admin join-application list page. The act parameter selects a
 * paged search, single delete, bulk delete or edit of Sys_JoinApply rows. The search adds optional
 * name, region and insDateTime range filters as SqlParameters, then runs a ROW_NUMBER page query
 * and a matching count and writes them as {total, rows}. The other actions go through one
 * BaseDao<Sys_JoinApply>, reply with a serialized ResultData from a finally block, and log the
 * affected rows, with before and after copies for an edit. Delete and edit need a button id in
 * permission.buttonIds unless isCheck is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Model;
using Common;
using Common.Define;
using Common.API;

namespace quaveria.admin.page.ashx.joinApply
{
    public class joinApply : BaseHandle
    {

        /// <summary>
        /// 权限模块 false 不检查权限，true 检查权限
        /// </summary>
        bool isCheck = true;


        /// <summary>
        /// Only the block whose act matches runs; any other act produces an empty reply. CheckRole
        /// is called first with the join-application list page's path, so every action is checked
        /// against that page.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            // Shared by del, delRange and edit; the search uses SQL text on db instead.
            BaseDao<Sys_JoinApply> bll = new BaseDao<Sys_JoinApply>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/joinApply/joinApply_list.aspx", isCheck);

            // 获取列表
            if (act == "getList")
            {
                // Parsing, query or serialization failures go to the catch, which logs and replies
                // with a ResultData instead of {total, rows}.
                try
                {

                    //获取查询参数
                    int pageIndex = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    // Missing values become 0 through Convert.ToInt32. A pageSize of 0 yields an
                    // empty page, and a pageNumber of 0 behaves like the first page because the
                    // offset turns negative.
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string name = (context.Request.Params["name"] ?? "").Trim();
                    // A blank prov, city or area becomes "0", meaning that level is not filtered.
                    string prov = string.IsNullOrEmpty(context.Request.Params["prov"]) ? "0" : context.Request.Params["prov"];
                    string city = string.IsNullOrEmpty(context.Request.Params["city"]) ? "0" : context.Request.Params["city"];
                    string area = string.IsNullOrEmpty(context.Request.Params["area"]) ? "0" : context.Request.Params["area"];
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    // The sort column is concatenated into SQL, so only identifier-shaped text
                    // survives. Anything else is blanked and the Id desc default applies.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                    {
                        sortName = "";
                    }
                    // Only asc or desc, in any case, is kept. A blank direction leaves the
                    // database's ascending default.
                    if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, "^(?i:asc|desc)$"))
                    {
                        sortOrder = "";
                    }
                    // 1=1 lets each optional filter below start with " and".
                    string whereString = " 1=1 ";
                    var sqlParams = new Dictionary<string, object>();
                    if (name != "")
                    {
                        // The name filter has no table alias because this query reads
                        // Sys_JoinApply without a join; the value is bound as "%name%" for a
                        // contains match.
                        whereString += " and name like @name";
                        sqlParams["@name"] = "%" + name + "%";
                    }
                    if (prov != "0")
                    {
                        whereString += " and prov = @prov";
                        sqlParams["@prov"] = prov;
                    }
                    if (city != "0")
                    {
                        whereString += " and city = @city";
                        sqlParams["@city"] = city;
                    }
                    if (area != "0")
                    {
                        whereString += " and area = @area";
                        sqlParams["@area"] = area;
                    }
                    // start and end are sent as string parameters and compared with insDateTime by
                    // the database, giving an inclusive range.
                    if (start != "")
                    {
                        whereString += " and insDateTime >= @start";
                        sqlParams["@start"] = start ?? "";
                    }
                    // end is extended with 23:59:59 so a date-only value covers that whole day. An
                    // end date D is bound as "D 23:59:59", and rows inserted during D still match.
                    if (!string.IsNullOrEmpty(end))
                    {
                        whereString += " and insDateTime <= @end";
                        sqlParams["@end"] = (end ?? "") + " 23:59:59";
                    }
                    string pageString = "";
                    pageString += "SELECT TOP " + pageSize + " * FROM ";
                    // Rows are numbered by the chosen column and direction, or by Id desc when no
                    // valid sortName was sent. The outer query keeps rownumber from
                    // pageSize*(pageIndex-1)+1 onward, limited to TOP pageSize.
                    pageString += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "Id" : sortName) + " " + (string.IsNullOrEmpty(sortName) ? "desc" : sortOrder) + " ) AS rownumber,* ";
                    pageString += " FROM Sys_JoinApply ";
                    pageString += " where " + whereString;
                    pageString += ")A where rownumber > " + pageSize * (pageIndex - 1) + " order by rownumber";

                    // Rows are read straight into Sys_JoinApply.
                    List<Sys_JoinApply> rows = db.Database.SqlQuery<Sys_JoinApply>(pageString, ToSqlParameters(sqlParams)).ToList();
                    // The count reuses the where clause without paging, so total covers every
                    // match for the grid's page count.
                    string totalString = "SELECT COUNT(*) FROM Sys_JoinApply where  " + whereString;
                    // A new parameter array is needed here because SqlParameter objects from the
                    // page query are already bound to that command.
                    int total = db.Database.SqlQuery<int>(totalString, ToSqlParameters(sqlParams)).FirstOrDefault();

                    // The rows are serialized alone and spliced into the hand-built {total, rows}
                    // text below.
                    string obj = JsonConvert.SerializeObject(rows);
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + obj + "}");

                    //保存操作日志
                    SetLog.SetOperLog<Sys_JoinApply>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "加盟申请列表", OperTypeEnum.列表);
                }
                catch (Exception e)
                {
                    LogHelper.ErrorLog(GetType(), e);
                    // The failure reply carries StatusCodeEnum.error, the same status the other
                    // actions use for exceptions.
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.error, info = StatusCodeEnum.error.GetEnumText() }));
                }
            }

            //删除
            if (act == "del")
            {
                // The reply defaults to ok and is overwritten on the permission or error paths.
                // The finally block always writes exactly one ResultData.
                var resultData = new ResultData();
                resultData.statusCode = (int)StatusCodeEnum.ok;
                resultData.info = StatusCodeEnum.ok.GetEnumText();
                try
                {
                    // With isCheck true the delete button id is required; without it NoPermission
                    // is returned and nothing changes.
                    if (isCheck == false || permission.buttonIds.Contains(OperTypeEnum.删除.ToString()))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        // The row is fetched before deletion so the log can keep its contents.
                        var oldModel = bll.GetById(id);
                        bll.Delete(oldModel);
                        //保存操作日志
                        SetLog.SetOperLog<Sys_JoinApply>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "加盟申请列表", OperTypeEnum.删除, oldModel);
                    }
                    else
                    {
                        resultData.statusCode = (int)StatusCodeEnum.NoPermission;
                        resultData.info = StatusCodeEnum.NoPermission.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    resultData.statusCode = (int)StatusCodeEnum.error;
                    resultData.info = StatusCodeEnum.error.GetEnumText();
                    LogHelper.ErrorLog(GetType(), e);
                }
                finally
                {
                    context.Response.Write(JsonConvert.SerializeObject(resultData));
                }
            }

            //批量删除
            if (act == "delRange")
            {
                // Same reply handling as del.
                var resultData = new ResultData();
                resultData.statusCode = (int)StatusCodeEnum.ok;
                resultData.info = StatusCodeEnum.ok.GetEnumText();
                try
                {
                    if (isCheck == false || permission.buttonIds.Contains(OperTypeEnum.删除.ToString()))
                    {
                        // data carries comma-separated ids. An empty string skips all work but
                        // still answers ok.
                        string data = context.Request.Form["data"];
                        if (data != "")
                        {
                            // Parsing every piece to int before rejoining means only digits and
                            // commas reach the IN list. For example, " 4,9 " becomes "4,9", and a
                            // non-numeric piece throws and ends as error with nothing deleted.
                            string ids = string.Join(",", data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => Convert.ToInt32(v.Trim())));
                            string findSql = "select * from Sys_JoinApply where id in (" + ids + ")";
                            // Rows are fetched before DeleteRange so the bulk-delete log records
                            // what was removed.
                            var oldList = db.Database.SqlQuery<Sys_JoinApply>(findSql).ToList();
                            bll.DeleteRange(ids);
                            //保存操作日志
                            SetLog.SetOperLog<Sys_JoinApply>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "加盟申请列表", OperTypeEnum.批量删除, null, null, oldList);
                        }
                    }
                    else
                    {
                        resultData.statusCode = (int)StatusCodeEnum.NoPermission;
                        resultData.info = StatusCodeEnum.NoPermission.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    resultData.statusCode = (int)StatusCodeEnum.error;
                    resultData.info = StatusCodeEnum.error.GetEnumText();
                    LogHelper.ErrorLog(GetType(), e);
                }
                finally
                {
                    context.Response.Write(JsonConvert.SerializeObject(resultData));
                }
            }

            //修改
            if (act == "edit")
            {
                var resultData = new ResultData();
                resultData.statusCode = (int)StatusCodeEnum.ok;
                resultData.info = StatusCodeEnum.ok.GetEnumText();
                try
                {
                    // Edit checks the edit button id, not the delete one.
                    if (isCheck == false || permission.buttonIds.Contains(OperTypeEnum.编辑.ToString()))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        // A missing name field throws at Trim and ends as error.
                        string name = context.Request.Form["name"].Trim();
                        var oldModel = bll.GetById(id);
                        // Taken before the property loop mutates oldModel, so the log can compare
                        // pre-edit and post-edit values.
                        var oldModelClone = BindHelper.CloneV2<Sys_JoinApply, Sys_JoinApply>.Trans(oldModel);//克隆的原始数据
                        var isExitModel = db.Sys_JoinApply.FirstOrDefault(b => b.name == name);
                        // Passes when no row has the trimmed name, or when the edited row already
                        // has it. Renaming to a name another row holds returns 1001 and leaves the
                        // row untouched.
                        if (isExitModel == null || oldModel.name == name)
                        {
                            var t = typeof(Sys_JoinApply);
                            var properties = t.GetProperties();
                            // Copies each public property from the same-named form field. Missing
                            // or empty fields keep their current value, so none can be cleared
                            // here.
                            foreach (var item in properties)
                            {
                                var attributeName = item.Name;
                                // Every value, name included, comes raw from the form, so the
                                // stored name keeps any surrounding spaces that the duplicate
                                // check trimmed away.
                                var value = context.Request.Form[attributeName];
                                if (value != null && value.ToString() != "")
                                {
                                    // int and decimal properties, nullable or not, are converted
                                    // from the text. A bad number throws before Update, so nothing
                                    // is saved.
                                    if (item.PropertyType == typeof(int) || item.PropertyType == typeof(int?))
                                    {
                                        item.SetValue(oldModel, Convert.ToInt32(value));
                                    }
                                    else if (item.PropertyType == typeof(decimal) || item.PropertyType == typeof(decimal?))
                                    {
                                        item.SetValue(oldModel, Convert.ToDecimal(value));
                                    }
                                    else
                                    {
                                        // Other properties take the raw string, so a posted field
                                        // must target a string property; SetValue throws for a
                                        // string into any other type.
                                        item.SetValue(oldModel, value);
                                    }
                                }
                            }
                            // Saves the mutated oldModel, then the log gets it together with the
                            // pre-edit clone.
                            bll.Update(oldModel);
                            //保存操作日志
                            SetLog.SetOperLog<Sys_JoinApply>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "加盟申请列表", OperTypeEnum.编辑, oldModel, oldModelClone);
                        }
                        else
                        {
                            // 1001 is a literal status for the duplicate-name case, outside
                            // StatusCodeEnum.
                            resultData.statusCode = 1001;
                            resultData.info = "门店名称已存在";
                        }
                    }
                    else
                    {
                        resultData.statusCode = (int)StatusCodeEnum.NoPermission;
                        resultData.info = StatusCodeEnum.NoPermission.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    resultData.statusCode = (int)StatusCodeEnum.error;
                    resultData.info = StatusCodeEnum.error.GetEnumText();
                    LogHelper.ErrorLog(GetType(), e);
                }
                finally
                {
                    context.Response.Write(JsonConvert.SerializeObject(resultData));
                }

            }
        }

        /// <summary>
        /// Builds a fresh SqlParameter per dictionary entry on each call. No filters give an empty
        /// array.
        /// </summary>
        private static object[] ToSqlParameters(Dictionary<string, object> sqlParams)
        {
            return sqlParams.Select(p => (object)new SqlParameter(p.Key, p.Value)).ToArray();
        }

        /// <summary>
        /// Constant false, so a handler instance is not declared reusable across requests.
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
