/*
 * Serves the admin-account list page's AJAX calls, picking one branch by the "act" request value:
 * a paged, filtered, sortable list, single delete, batch delete, edit, and logout. CheckRole runs
 * first for every act. The write branches then check the inherited permission's button ids before
 * touching data. Each data branch writes one JSON reply and an operation log entry, built with the
 * inherited db context, operLog and permission. Errors are caught inside each branch and answered
 * with a server-error status, so an unknown act produces an empty response.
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

namespace quaveria.admin.page.ashx.admin
{
    public class admin : BaseHandle
    {
        /// <summary>
        /// When false, the per-button permission checks in del, delRange and edit are skipped; it
        /// is true here and also passed to CheckRole.
        /// </summary>
        bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_Admin> baseDao = new BaseDao<Sys_Admin>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];


            // This runs before any act is dispatched, loginOut included, so each branch below
            // depends on whatever state CheckRole sets up, such as permission.
            CheckRole("/admin/page/admin/admin_list.aspx", isCheck);
            if (act == "getList")
            {
                try
                {
                    // Convert.ToInt32 turns a missing value into 0; with pageNumber 0 the lower
                    // bound becomes negative, so the first page is returned.
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    string adminName = (context.Request.Params["adminName"] ?? "").Trim();
                    int roleId = string.IsNullOrEmpty(context.Request.Params["roleId"])
                    ? 0
                        : Convert.ToInt32(context.Request.Params["roleId"]);

                    // sortName is pasted into ORDER BY, so anything other than letters, digits,
                    // underscore and dot is dropped, and the query falls back to a.Id desc.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z0-9_.]+$"))
                    {
                        sortName = "";
                    }
                    // Only asc or desc in any case survives. A valid sortName with an empty
                    // sortOrder leaves the direction blank, so SQL Server sorts ascending.
                    if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, @"^(?i:asc|desc)$"))
                    {
                        sortOrder = "";
                    }

                    // Rows with roleId 2 are always excluded from both the page and the total.
                    string where = " a.roleId != 2 ";
                    if (!string.IsNullOrEmpty(adminName))
                    {
                        where += " and a.adminName like @adminName";
                    }

                    // roleId is already an int here, so only digits reach the string; 0 means no
                    // role filter.
                    if (roleId != 0)
                    {
                        where += " and a.roleId ='" + roleId + "'";
                    }

                    string sql = "";
                    // With pageSize 10 and pageNumber 3, the inner query numbers every matching
                    // row, the outer filter keeps rownumber > 20, and TOP 10 returns rows 21 to 30
                    // in sort order.
                    sql += "SELECT TOP " + pageSize + " * FROM  ";
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "a.Id" : sortName) + " " + (string.IsNullOrEmpty(sortName) ? "desc" : sortOrder) + " ) AS rownumber,a.*,r.roleName";
                    sql += " from [Sys_Admin] a inner join Sys_Role r on r.id=a.roleId ";
                    sql += " where " + where;
                    sql += ")A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";
                    // @adminName is supplied even when the name filter is absent, so the same call
                    // serves both cases; the wildcards make it a contains-match.
                    var list = db.Database.SqlQuery<AdminResult>(sql, new SqlParameter("@adminName", "%" + adminName + "%")).ToList();

                    string jsonStr = JsonConvert.SerializeObject(list);

                    //查询总数
                    string sqlCount = "SELECT COUNT(*) FROM Sys_Admin a inner join Sys_Role r on r.id=a.roleId where " + where;
                    // The count reuses the same where clause and parameter, so total describes the
                    // filtered set rather than the current page.
                    int count = db.Database.SqlQuery<int>(sqlCount, new SqlParameter("@adminName", "%" + adminName + "%")).FirstOrDefault();

                    // The client expects {"total":n,"rows":[...]}; rows carry every Sys_Admin
                    // column plus roleName from the join.
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + jsonStr + "}");
                    SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "客户列表页面", OperTypeEnum.列表);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(GetType(), ex);
                    // On failure no total/rows object is written, only a ResultData with the
                    // server-error status.
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.ServerError, info = StatusCodeEnum.ServerError.GetEnumText() }));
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
                        // The entity is loaded before deletion so its values can be passed to the
                        // operation log afterwards.
                        var tmp = baseDao.GetById(id);
                        baseDao.Delete(tmp);
                        SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "管理员列表页面", OperTypeEnum.删除, tmp);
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
                    if (!isCheck || permission.buttonIds.Contains(OperTypeEnum.批量删除.ToString()))
                    {
                        var id = context.Request.Form["data"];
                        // A missing data field makes id null, which passes this test and then
                        // throws in Split, so it is reported as a server error. An empty string
                        // does nothing and still returns success.
                        if (id != "")
                        {
                            // Each id is parsed and rejoined, so " 3, 5 ,7" becomes "3,5,7". Any
                            // non-numeric part throws FormatException before anything is deleted.
                            id = string.Join(",", id.Split(',').Select(s => Convert.ToInt32(s.Trim())));
                            string sql = "select * from  Sys_Admin where Id in (" + id + ")";
                            // The rows are read before DeleteRange so the log can record what was
                            // removed.
                            var tmps = db.Database.SqlQuery<Sys_Admin>(sql).ToList();
                            baseDao.DeleteRange(id);
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "管理员列表页面", OperTypeEnum.批量删除, null, null, tmps);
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
                        int id = Convert.ToInt32(context.Request.Form["id"].Trim());
                        // Throws if adminName is absent from the form, which ends up as a server
                        // error.
                        string adminName = context.Request.Form["adminName"].Trim();

                        var tmp = baseDao.GetById(id);
                        // A copy of the entity is taken before the form values are applied, so the
                        // log gets both the before and after states.
                        var old = BindHelper.CloneV2<Sys_Admin, Sys_Admin>.Trans(tmp);

                        var exist = db.Sys_Admin.Where(g => g.adminName == adminName).FirstOrDefault();
                        // The name passes if no admin has it, or if it is the record's current
                        // name. Otherwise status 1001 is returned and nothing is saved.
                        if (exist == null || tmp.adminName == adminName)
                        {
                            Type type = typeof(Sys_Admin);
                            PropertyInfo[] propertys = type.GetProperties();
                            // Every public property whose form field is present and non-empty is
                            // overwritten, including Id, and omitted or empty fields keep their
                            // stored values. For example, posting only id and phone changes phone
                            // alone.
                            foreach (var pi in propertys)
                            {
                                string name = pi.Name;
                                var obj = context.Request.Form[name];
                                if (obj != null && obj.ToString() != "")
                                {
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
                                        // Other property types receive the raw string; SetValue
                                        // throws ArgumentException for a non-string property,
                                        // which is reported as a server error.
                                        pi.SetValue(tmp, obj);
                                    }
                                }
                            }

                            baseDao.Update(tmp);
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "管理员列表页面", OperTypeEnum.编辑, tmp, old);
                        }
                        else
                        {
                            statusCode = 1001;
                            info = "名称已存在";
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
            //退出登录
            if (act == "loginOut")
            {
                try
                {
                    // The session is cleared first so its values are gone in this request too;
                    // Abandon then ends the session. On failure the error is only logged and no
                    // reply is written.
                    context.Session.Clear();
                    context.Session.Abandon();
                    context.Response.Write("success");
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(GetType(), ex);
                }
            }
        }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Lets SqlQuery map the joined r.roleName column, which Sys_Admin has no property for;
        /// columns are matched by name.
        /// </summary>
        public class AdminResult : Sys_Admin
        {
            public string roleName { get; set; }
        }
    }
}
