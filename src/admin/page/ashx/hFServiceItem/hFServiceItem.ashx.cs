/*
 * Backs the admin service-item list with four acts chosen by the act request value. getList pages
 * the rows whose isDelete equals 2, optionally filtered by name; del flags one item as deleted
 * through baseDao; delRange flags a comma-separated id list with one UPDATE; edit updates an item
 * from form fields after a duplicate-name check. Every request first passes CheckRole, and the
 * write acts also require the matching operation id in permission.buttonIds unless isCheck is
 * false. Each act answers with JSON, logs the operation, and turns exceptions into an error
 * status.
 */
using System;
using System.Web;
using Model;
using Common;
using Common.Define;
using Common.API;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Reflection;

namespace quaveria.admin.page.ashx.hFServiceItem
{
    /// <summary>
    /// hFServiceItem 的摘要说明
    /// </summary>
    public class hFServiceItem : BaseHandle
    {

        /// <summary>
        /// When false, del, delRange and edit skip their button-permission test; it is also handed
        /// to CheckRole.
        /// </summary>
        bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_HFServiceItem> baseDao = new BaseDao<Sys_HFServiceItem>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/hFServiceItem/hFServiceItem_list.aspx", isCheck);

            #region：列表数据
            //【2015-09-09】list.url = "/xxxx/?sort=abc.sys001&act=getList&orderDir=asc" ;
            if (act == "getList")//列表记录
            {
                try
                {
                    //接收查询条件
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);//当前页数
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);//每页条数
                    string name = (context.Request.Params["name"] ?? "").Trim();
                    string orderByColumn = context.Request.Params["sortName"];//排序字段
                    string orderDir = context.Request.Params["sortOrder"];//升降序
                    // Both sort values end up in SQL text, so an unmatched column falls back to Id
                    // desc and an unmatched direction becomes empty, meaning ascending.
                    if (!string.IsNullOrEmpty(orderByColumn) && !Regex.IsMatch(orderByColumn, @"^[\w.]+$")) orderByColumn = null;
                    if (!string.IsNullOrEmpty(orderDir) && !Regex.IsMatch(orderDir, "^(?i:asc|desc)$")) orderDir = "";

                    // Both the page query and the count start from this filter, so only rows with
                    // isDelete 2 are listed or counted.
                    string whereSql = " isDelete = 2 ";
                    List<SqlParameter> paras = new List<SqlParameter>();
                    if (name != "")
                    {
                        whereSql = whereSql + " and name like @name";
                        paras.Add(new SqlParameter("@name", "%" + name + "%"));
                    }

                    //查询数据
                    string sql = "";
                    sql += "SELECT TOP " + pageSize + " * FROM ";//总行数+每页记录条数 （toppage）
                    // For pageNumber 2 and pageSize 15, the outer query keeps rownumber above 15
                    // and TOP 15 returns rows 16 to 30 of the sorted matches.
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(orderByColumn) == true ? "Id" : orderByColumn) + " " + (string.IsNullOrEmpty(orderByColumn) == true ? "desc" : orderDir) + " ) AS rownumber, *"; 
                    sql += " FROM Sys_HFServiceItem ";//( 排序字段+排序方式 ) AS 行数（rownumber）
                    sql += " where " + whereSql;
                    sql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";//大于【每页条数*(当前页数-1)的记录】
                    // Parameters are copied per query because a SqlParameter cannot sit in two
                    // commands' collections at once.
                    var query = db.Database.SqlQuery<Sys_HFServiceItem>(sql, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).ToList();

                    //查询总条数
                    string sql2 = "SELECT COUNT(*) FROM  Sys_HFServiceItem where  " + whereSql;
                    int total = db.Database.SqlQuery<int>(sql2, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).FirstOrDefault();

                    string s = JsonConvert.SerializeObject(query);
                    // The response is a hand-built {"total":n,"rows":[...]} envelope; the catch
                    // below returns a ResultData object instead.
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + s + "}");

                    SetLog.SetOperLog<Sys_HFServiceItem>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "婚房服务项列表", (int)Enums.OperType.Visit, null, null, null);

                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.服务器错误, info = StatusCodeEnum.服务器错误.GetEnumText() }));
                }
            }
            #endregion

            #region：删除数据
            //示例数据：
            //list.url = "/xxxx/?sort=abc.sys001&act=del&id=2&orgID=1" ;
            if (act == "del")//删除记录
            {
                ResultData resultData = new ResultData();
                // Starts as OK; the branches below only overwrite code and msg, and finally copies
                // whichever pair is current into resultData before it is written.
                int code = (int)StatusCodeEnum.OK; string msg = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    // The Delete operation's numeric value, as text, must appear in
                    // permission.buttonIds; otherwise NoAuthorization is returned and nothing
                    // changes.
                    if (isCheck == false || permission.buttonIds.Contains(((int)Enums.OperType.Delete).ToString()) == true)//有权限
                    {
                        // A non-numeric id makes Convert.ToInt32 throw, which the catch reports as
                        // Error.
                        int Id = Convert.ToInt32(context.Request.Form["id"]);
                        Sys_HFServiceItem serviceItem = baseDao.GetById(Id);
                        // The row is kept; only its isDelete flag changes.
                        serviceItem.isDelete = (int)IsDelete.Y;
                        baseDao.Update(serviceItem);

                        SetLog.SetOperLog<Sys_HFServiceItem>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "婚房服务项列表", (int)Enums.OperType.Delete, serviceItem, null, null);//添加操作日志
                    }
                    else
                    {
                        code = (int)StatusCodeEnum.NoAuthorization; msg = StatusCodeEnum.NoAuthorization.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, whether from parsing, loading or saving, becomes the generic
                    // Error status, and details go only to the error log.
                    code = (int)StatusCodeEnum.Error; msg = StatusCodeEnum.Error.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    resultData.statusCode = code;
                    resultData.info = msg;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            #endregion

            #region：批量删除数据
            if (act == "delRange")//批量删除
            {
                ResultData resultData = new ResultData();
                int code = (int)StatusCodeEnum.OK; string msg = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    if (isCheck == false || permission.buttonIds.Contains(((int)Enums.OperType.Delete).ToString()) == true)//有权限
                    {
                        string ids = context.Request.Form["data"];
                        // A missing data field makes Split throw on null, and the act reports
                        // Error.
                        string[] idStrs = ids.Split(',');
                        // An empty data value changes nothing and still returns OK.
                        if (ids != "")
                        {
                            // Every entry is parsed to int before it is joined into SQL, so "3, 5"
                            // becomes "3,5", while "3,a" or a trailing comma throws and nothing is
                            // updated.
                            ids = string.Join(",", idStrs.Select(x => Convert.ToInt32(x)));
                            //定义对象数组
                            string sql0 = "select * from Sys_HFServiceItem where id in (" + ids + ")";
                            // Rows are read before the update, so the log records them as they
                            // were.
                            var list = db.Database.SqlQuery<Sys_HFServiceItem>(sql0).ToList();
                            // One statement flags all listed ids; ids with no row simply match
                            // nothing.
                            string sql = "update Sys_HFServiceItem set isDelete = 1 where id in (" + ids + ")";
                            db.Database.ExecuteSqlCommand(sql);

                            SetLog.SetOperLog<Sys_HFServiceItem>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "婚房服务项列表", (int)Enums.OperType.DeleteRange, null, null, list);
                        }

                    }
                    else
                    {
                        code = (int)StatusCodeEnum.NoAuthorization; msg = StatusCodeEnum.NoAuthorization.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    code = (int)StatusCodeEnum.Error; msg = StatusCodeEnum.Error.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    resultData.statusCode = code;
                    resultData.info = msg;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            #endregion

            #region：修改
            if (act == "edit")
            {
                ResultData resultData = new ResultData();
                int code = (int)StatusCodeEnum.OK; string msg = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    if (isCheck == false || permission.buttonIds.Contains(((int)Enums.OperType.Edit).ToString()) == true)//有权限
                    {
                        int Id = Convert.ToInt32(context.Request.Form["id"]);
                        // A missing name field throws here, and the act reports Error.
                        var name = context.Request.Form["name"].Trim();

                        Sys_HFServiceItem model = baseDao.GetById(Id);
                        // Copied before any property changes, so the log can show both old and new
                        // values.
                        Sys_HFServiceItem oldModel = BindHelper.CloneV2<Sys_HFServiceItem, Sys_HFServiceItem>.Trans(model);

                        // Looks for any item with this trimmed name whose isDelete equals
                        // IsDelete.N.
                        var exist = db.Sys_HFServiceItem.FirstOrDefault(b => b.name == name && b.isDelete == (int)IsDelete.N);
                        // The edit proceeds if no such item exists or the item already has this
                        // name; renaming item 4 to a name held by item 7 ends in code 1001
                        // instead.
                        if (exist == null || model.name == name)
                        {
                            #region 得到属性信息 公共部分
                            Type type = typeof(Sys_HFServiceItem);
                            PropertyInfo[] properties = type.GetProperties();

                            // Each public property of Sys_HFServiceItem is matched to a form field
                            // of the same name; a missing or empty field leaves the loaded value
                            // in place, so a value cannot be cleared to empty this way.
                            foreach (PropertyInfo pi in properties)
                            {
                                //得到属性的名称
                                var attributeName = pi.Name;
                                var value = attributeName == "name" ? name : context.Request.Form[attributeName];
                                if (value != null && value.ToString() != "")
                                {
                                    // int and decimal properties, nullable or not, are converted
                                    // from text; a value that does not parse throws, and the edit
                                    // ends with Error before Update runs.
                                    if (pi.PropertyType == typeof(int) || pi.PropertyType == typeof(int?))
                                    {
                                        pi.SetValue(model, Convert.ToInt32(value));
                                    }
                                    else if (pi.PropertyType == typeof(decimal) || pi.PropertyType == typeof(decimal?))
                                    {
                                        pi.SetValue(model, Convert.ToDecimal(value));
                                    }
                                    else
                                    {
                                        // All other property types receive the raw form string, so
                                        // this branch fits string properties; SetValue throws for
                                        // a property whose type cannot take a string.
                                        pi.SetValue(model, value);
                                    }
                                }
                            }
                            #endregion

                            baseDao.Update(model);

                            SetLog.SetOperLog<Sys_HFServiceItem>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "婚房服务项列表", (int)Enums.OperType.Edit, model, oldModel, null);
                        }
                        else
                        {
                            // 1001 is a local code for the duplicate-name case, paired with a
                            // fixed message rather than an enum text.
                            code = 1001;
                            msg = "服务分类名称已存在";
                        }
                    }
                    else
                    {
                        code = (int)StatusCodeEnum.NoAuthorization; msg = StatusCodeEnum.NoAuthorization.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    code = (int)StatusCodeEnum.Error; msg = StatusCodeEnum.Error.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    resultData.statusCode = code;
                    resultData.info = msg;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            #endregion
        }
        /// <summary>
        /// Reports the handler as not reusable across requests.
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
