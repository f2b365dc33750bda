/*
 * Serves the admin investment list page's AJAX calls. The act request parameter selects one of
 * four actions on Sys_Investment rows: a paged and filtered list, a single delete, a bulk delete
 * or an edit. Each action reads request fields and works either through one
 * BaseDao<Sys_Investment> or through raw SQL on the inherited db context. It then writes a single
 * JSON reply and records an operation log through SetLog, naming the referring page by its file
 * name without the query string. The list builds its SQL text from validated sort fields and page
 * numbers, while filter values travel as SqlParameters made by ToSqlParameters.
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

namespace quaveria.admin.page.ashx.investment
{
    public class investment : BaseHandle
    {

        /// <summary>
        /// 权限模块 false 不检查权限，true 检查权限
        /// </summary>
        bool isCheck = true;


        /// <summary>
        /// Dispatches on act with separate if blocks. Since act holds one value, at most one block
        /// runs, and an unknown or missing act writes nothing, leaving an empty text/plain body.
        /// CheckRole runs first for every act with the list page's path, so all four actions share
        /// that page's role check. The delete and edit blocks also need a button id in
        /// permission.buttonIds when isCheck is true.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            // Used by del, delRange and edit; getList queries db directly with SQL text instead.
            BaseDao<Sys_Investment> bll = new BaseDao<Sys_Investment>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/investment/investment_list.aspx", isCheck);

            // 获取列表
            if (act == "getList")
            {
                // A failure in parsing, querying or serializing lands in the catch. The catch logs
                // it and writes a ResultData with the server-error status instead of the grid
                // shape.
                try
                {

                    //获取查询参数
                    int pageIndex = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    // Convert.ToInt32 turns a missing value into 0. No pageSize gives TOP 0 and an
                    // empty page. No pageNumber gives page 0, whose offset of -pageSize lets the
                    // first page through. Non-numeric text throws and ends in the catch.
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string name = (context.Request.Params["name"] ?? "").Trim();
                    // Blank region values become "0", which the filters below read as no filter
                    // for that level.
                    string prov = string.IsNullOrEmpty(context.Request.Params["prov"]) ? "0" : context.Request.Params["prov"];
                    string city = string.IsNullOrEmpty(context.Request.Params["city"]) ? "0" : context.Request.Params["city"];
                    string area = string.IsNullOrEmpty(context.Request.Params["area"]) ? "0" : context.Request.Params["area"];
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    // sortName is spliced into ORDER BY, so it must look like a plain or dotted
                    // identifier such as i.name. Anything else is blanked, and the default order
                    // is used.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                    {
                        sortName = "";
                    }
                    // Only asc or desc in any letter case is kept. A valid sortName with a blank
                    // order leaves ORDER BY without a direction, which SQL Server sorts ascending.
                    if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, "^(?i:asc|desc)$"))
                    {
                        sortOrder = "";
                    }
                    // Starting with 1=1 lets every filter append its own " and ..." clause without
                    // tracking whether it is the first.
                    string whereString = " 1=1 ";
                    var sqlParams = new Dictionary<string, object>();
                    if (name != "")
                    {
                        // The name filter uses the i alias of the inner query and wraps the value
                        // in %, so "ab" is bound as "%ab%" and matches anywhere in the name.
                        whereString += " and i.name like @name";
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

                    // ROW_NUMBER numbers the filtered rows in sort order, and the outer TOP takes
                    // one page after skipping pageSize*(pageIndex-1) of them. For example,
                    // pageSize 10 and pageNumber 3 keep rownumber 21 to 30. Without a valid
                    // sortName the order is i.Id desc and sortOrder is ignored.
                    string pageString = "";
                    pageString += "SELECT TOP " + pageSize + " * FROM ";
                    pageString += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "i.Id" : sortName) + " " + (string.IsNullOrEmpty(sortName) ? "desc" : sortOrder) + " ) AS rownumber,i.* ";
                    pageString += " FROM Sys_Investment i ";
                    pageString += " where " + whereString;
                    pageString += ")A where rownumber > " + pageSize * (pageIndex - 1) + " order by rownumber";

                    // Rows are materialized as CityResult, which adds provName to the
                    // Sys_Investment properties.
                    List<CityResult> rows = db.Database.SqlQuery<CityResult>(pageString, ToSqlParameters(sqlParams)).ToList();
                    // The count shares the where clause but has no paging, so total counts every
                    // matching row rather than the page.
                    string totalString = "SELECT COUNT(*) FROM Sys_Investment i where  " + whereString;
                    // A fresh parameter array is built for this second query because a
                    // SqlParameter already attached to one command cannot be added to another.
                    int total = db.Database.SqlQuery<int>(totalString, ToSqlParameters(sqlParams)).FirstOrDefault();

                    // The rows array is serialized on its own and spliced into the hand-built
                    // reply below.
                    string obj = JsonConvert.SerializeObject(rows);
                    // This is the { total, rows } shape the list grid reads. On an exception
                    // the client gets code 500 instead.
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + obj + "}");

                    //保存操作日志
                    SetLog.SetOperLog<Sys_Investment>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "招商人员列表", OperTypeEnum.列表);
                }
                catch (Exception e)
                {
                    LogHelper.ErrorLog(GetType(), e);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                }
            }

            //删除
            if (act == "del")
            {
                // resultData starts as ok and is overwritten only on the permission or error path.
                // The finally block writes whatever it holds, so exactly one JSON reply goes out
                // on every path.
                var resultData = new ResultData();
                resultData.statusCode = (int)StatusCodeEnum.ok;
                resultData.info = StatusCodeEnum.ok.GetEnumText();
                try
                {
                    // When isCheck is true the delete button id must be present. Otherwise
                    // NoPermission is returned and nothing is loaded or removed.
                    if (isCheck == false || permission.buttonIds.Contains(OperTypeEnum.删除.ToString()))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        // The row is loaded before deletion so the log can record what was
                        // removed.
                        var oldModel = bll.GetById(id);
                        bll.Delete(oldModel);
                        //保存操作日志
                        SetLog.SetOperLog<Sys_Investment>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "招商人员列表", OperTypeEnum.删除, oldModel);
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
                // Same reply pattern as del: ok by default, replaced on permission failure or
                // exception, written in finally.
                var resultData = new ResultData();
                resultData.statusCode = (int)StatusCodeEnum.ok;
                resultData.info = StatusCodeEnum.ok.GetEnumText();
                try
                {
                    if (isCheck == false || permission.buttonIds.Contains(OperTypeEnum.删除.ToString()))
                    {
                        // data is a comma-separated id list. An empty string skips the whole
                        // branch yet still replies ok.
                        string data = context.Request.Form["data"];
                        if (data != "")
                        {
                            // Each piece is parsed as an int and rejoined, so "3, 7,,12" becomes
                            // "3,7,12" and only digits reach the IN list below. A non-numeric
                            // piece throws before any SQL runs and ends as error.
                            string ids = string.Join(",", data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => Convert.ToInt32(v.Trim())));
                            string findSql = "select * from Sys_Investment where id in (" + ids + ")";
                            // The rows are read before DeleteRange removes them so the bulk-delete
                            // log can hold their contents.
                            var oldList = db.Database.SqlQuery<Sys_Investment>(findSql).ToList();
                            bll.DeleteRange(ids);
                            //保存操作日志
                            SetLog.SetOperLog<Sys_Investment>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "招商人员列表", OperTypeEnum.批量删除, null, null, oldList);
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
                    // Edit is gated on the edit button id, not the delete one.
                    if (isCheck == false || permission.buttonIds.Contains(OperTypeEnum.编辑.ToString()))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        // A missing name field makes Trim throw, which the catch reports as error.
                        string name = context.Request.Form["name"].Trim();
                        var oldModel = bll.GetById(id);
                        // The copy is taken before the loop below mutates oldModel in place, so
                        // the log receives both the new and the pre-edit values.
                        var oldModelClone = BindHelper.CloneV2<Sys_Investment, Sys_Investment>.Trans(oldModel);//克隆的原始数据
                        var isExitModel = db.Sys_Investment.FirstOrDefault(b => b.name == name);
                        // Editing is allowed when no row uses the trimmed name or the edited row
                        // already has it. Keeping row 5's own name passes; renaming row 5 to a
                        // name held by row 7 returns code 1001.
                        if (isExitModel == null || oldModel.name == name)
                        {
                            var t = typeof(Sys_Investment);
                            var properties = t.GetProperties();
                            // Each public property is set from the form field of the same name,
                            // except name, which takes the trimmed value. Missing or empty fields
                            // keep the old value, so no property can be cleared to empty here.
                            foreach (var item in properties)
                            {
                                var attributeName = item.Name;
                                var value = attributeName == "name" ? name : context.Request.Form[attributeName];
                                if (value != null && value.ToString() != "")
                                {
                                    // int and decimal properties, nullable or not, are parsed from
                                    // the text. An unparsable value throws, and the edit ends as
                                    // error before Update runs.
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
                                        // Any other property receives the raw string, so the
                                        // posted field must target a string property; SetValue
                                        // throws for a string into a property of another type.
                                        item.SetValue(oldModel, value);
                                    }
                                }
                            }
                            // Persists the changed oldModel. The log below then gets the updated
                            // instance and the pre-edit clone.
                            bll.Update(oldModel);
                            //保存操作日志
                            SetLog.SetOperLog<Sys_Investment>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "招商人员列表", OperTypeEnum.编辑, oldModel, oldModelClone);
                        }
                        else
                        {
                            // 1001 is a literal code for the duplicate-name case, not taken from
                            // StatusCodeEnum.
                            resultData.statusCode = 1001;
                            resultData.info = "市名称已存在";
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
        /// Wraps each name and value pair in a new SqlParameter. An empty dictionary gives an empty
        /// array, so an unfiltered query runs without parameters.
        /// </summary>
        private static object[] ToSqlParameters(Dictionary<string, object> sqlParams)
        {
            return sqlParams.Select(p => (object)new SqlParameter(p.Key, p.Value)).ToArray();
        }

        /// <summary>
        /// 接收查询数据的模型
        /// </summary>
        public class CityResult : Sys_Investment
        {
            /// <summary>
            /// Extra property the list rows carry beyond the Sys_Investment columns.
            /// </summary>
            public string provName { get; set; }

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
