/*
 * Serves the admin menu list page's AJAX calls on Sys_Menu rows, with the act parameter choosing
 * the branch: getList returns a sorted, filtered page of menus as JSON, del removes one menu, and
 * edit overwrites a menu's fields from posted form values. CheckRole runs on every request before
 * any branch. While isCheck is true, del and edit also need their operator code in
 * permission.buttonIds. Each successful action is recorded through SetLog.SetOperLog, with the
 * page name taken from the referrer. Failures go to the error log and are answered with a
 * ResultData JSON that carries an error status code.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using Common;
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using OperatorType = Common.Define.Configure.OperatorType;

namespace quaveria.admin.page.ashx.menu
{
    /// <summary>
    /// menu 的摘要说明
    /// </summary>
    public class menu : BaseHandle
    {
        /// <summary>
        /// When true, it is handed to CheckRole, and del and edit must find their operator code in
        /// permission.buttonIds; when false, that button check is skipped.
        /// </summary>
        bool isCheck = true;
        /// <summary>
        /// Loads, deletes and updates single Sys_Menu rows for the del and edit branches.
        /// </summary>
        BaseDao<Sys_Menu> dao = new BaseDao<Sys_Menu>();
        public override void AjaxProcess(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            //获取页面参数
            string act = context.Request.Params["act"];
            //判断该用户是否有权限登录该页面
            CheckRole("/admin/page/menu/menu_list.aspx", isCheck);
            if (act == "getList")//获取列表
            {
                try
                {
                    //获取页面传来的表格配置参数：当前页，每页大小，排序字段，排序方式
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    // Convert.ToInt32 turns a missing value into 0 and throws on non-numeric text,
                    // which the catch answers with a server error. A pageSize of 0 gives TOP 0 and
                    // an empty array.
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    // A missing menuName parameter lists all menus.
                    string menuName = (context.Request.Params["menuName"] ?? "").Trim(); //名字
                    // Only a plain column name, optionally dotted, is placed into ORDER BY.
                    // Example: sortName "menuName" with sortOrder "DESC" sorts by menuName desc,
                    // while "menuName desc" fails the pattern and falls back to s.sort asc.
                    bool validSort = !string.IsNullOrEmpty(sortName) && Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_.]*$");
                    string direction = "desc".Equals(sortOrder, StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
                    //SQL语句
                    string strSql = "";
                    strSql += "SELECT TOP " + pageSize + " * FROM  ";
                    strSql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (validSort ? sortName : "s.sort") + " " + (validSort ? direction : "asc") + " ) AS rownumber,s.*";
                    strSql += " from [Sys_Menu] s where 1=1 ";
                    List<object> parameters = new List<object>();
                    //查询条件
                    if (!string.IsNullOrEmpty(menuName))
                    {
                        // The name is bound as a parameter and wrapped in %, so it matches
                        // anywhere in menuName; a % or _ typed by the user still acts as a LIKE
                        // wildcard.
                        strSql += " and s.menuName like @menuName";
                        parameters.Add(new SqlParameter("@menuName", "%" + menuName + "%"));
                    }
                    // Rows before the page are skipped and TOP takes one page. Example: pageSize 10,
                    // pageNumber 3 returns rows 21 to 30. A pageNumber of 0 gives a negative offset
                    // and returns the first page.
                    strSql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";
                    // The reply is a bare JSON array of MenuResult rows with no total count,
                    // unlike the log handlers, which wrap rows with a total.
                    List<MenuResult> data = db.Database.SqlQuery<MenuResult>(strSql, parameters.ToArray()).ToList();//执行SQL
                    string dataString = JsonConvert.SerializeObject(data);//序列化返回结果
                    context.Response.Write(dataString);//json串传回页面
                    // The page name logged is the last path segment of the referrer, without its
                    // query string; a request with no referrer logs no page name.
                    string pname = context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First();
                    SetLog.SetOperLog(operLog, "Sys_Menu", pname,"菜单列表页面", (int)OperatorType.GetList);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);//异常信息写到指定的文本文件txt
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.ServerError, info = StatusCodeEnum.ServerError.GetEnumText() }));
                }
            }

            if (act == "del")//删除菜单
            {
                ResultData result = new ResultData();
                //获取页面参数
                int statusCode = (int)Common.API.StatusCodeEnum.正常;
                string info = Common.API.StatusCodeEnum.正常.GetEnumText();
                try
                {

                    // With isCheck true, deleting needs the Remove operator code, as text, inside
                    // permission.buttonIds.
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.Remove).ToString()))
                    {
                        var id = Convert.ToInt32(context.Request.Form["id"]); //获取菜单Id
                        // A null result here makes the parentSn read throw, and the catch reports
                        // that as an internal server error.
                        var menu = dao.GetById(id);
                        // Only a menu with no parentSn is treated as a parent, and it is deleted
                        // only when no menu names its menuSn as parentSn. A menu with a parentSn
                        // is deleted without further checks.
                        if (string.IsNullOrEmpty(menu.parentSn))
                        {
                            var childMenu = db.Sys_Menu.FirstOrDefault(b => b.parentSn == menu.menuSn);
                            if (childMenu == null)
                            {
                                dao.Delete(menu);
                                //操作日志
                                string pname = context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First();
                                Common.Define.SetLog.SetOperLog(operLog, pname, "菜单列表页面", (int)OperatorType.Remove, menu);
                            }
                            else
                            {
                                // The refusal reuses the server-error status with a message asking
                                // for the submenus to be deleted first. Nothing is removed and
                                // nothing is logged.
                                statusCode = (int)Common.API.StatusCodeEnum.服务器错误;
                                info = "请先删除该菜单下的子菜单";
                            }
                        }
                        else
                        {
                            dao.Delete(menu);
                            //操作日志
                            string pname = context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First();
                            Common.Define.SetLog.SetOperLog(operLog, pname, "菜单列表页面", (int)OperatorType.Remove, menu);
                        }
                            
                    }
                    else
                    {
                        statusCode = (int)Common.API.StatusCodeEnum.无访问权限;
                        info = Common.API.StatusCodeEnum.无访问权限.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    statusCode = (int)Common.API.StatusCodeEnum.内部服务器错误;
                    info = Common.API.StatusCodeEnum.内部服务器错误.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);//异常信息写到指定的文本文件txt
                }
                finally
                {
                    result.statusCode = statusCode;
                    result.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(result));//json串传回页面
            }

            if (act == "edit")//修改
            {
                ResultData result = new ResultData();
                //获取页面参数
                int statusCode = (int)Common.API.StatusCodeEnum.正常;
                string info = Common.API.StatusCodeEnum.正常.GetEnumText();
                try
                {
                    // With isCheck true, editing needs the Edit operator code, as text, inside
                    // permission.buttonIds.
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.Edit).ToString()))
                    {
                        var id = Convert.ToInt32(context.Request.Form["id"]); //获取菜单Id
                        var menu = dao.GetById(id);//得到该条数据
                        //复制修改前的数据
                        Sys_Menu oldModel = BindHelper.CloneV2<Sys_Menu, Sys_Menu>.Trans(menu);
                        Type t = typeof(Sys_Menu);
                        System.Reflection.PropertyInfo[] pi = t.GetProperties();
                        // Every public property of Sys_Menu, id and menuSn included, is looked up
                        // in the form by its exact name. Any property the form posts is
                        // overwritten.
                        foreach (System.Reflection.PropertyInfo p in pi)
                        {
                            string name = p.Name;//获取属性名称
                            var value = context.Request.Form[name];//获取属性值
                            // An absent or empty form field leaves its property unchanged, so this
                            // action cannot clear a field to empty.
                            if (value != null && value.ToString() != "")
                            {
                                if (p.PropertyType == typeof(int) || p.PropertyType == typeof(int?))
                                {
                                    p.SetValue(menu, Convert.ToInt32(value), null);
                                }
                                else if (p.PropertyType == typeof(decimal) || p.PropertyType == typeof(decimal?))
                                {
                                    p.SetValue(menu, Convert.ToDecimal(value), null);
                                }
                                else
                                {
                                    // Any other property type receives the raw string. If the
                                    // property cannot take a string, SetValue throws before Update
                                    // runs, and the edit is reported as an internal server error.
                                    p.SetValue(menu, value, null);
                                }
                            }
                        }
                        dao.Update((menu));
                        //操作日志
                        string pname = context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First();
                        Common.Define.SetLog.SetOperLog(operLog, pname, "菜单列表页面", (int)OperatorType.Edit, menu, oldModel);
                    }
                    else
                    {
                        statusCode = (int)Common.API.StatusCodeEnum.无访问权限;
                        info = Common.API.StatusCodeEnum.无访问权限.GetEnumText();
                    }

                }
                catch (Exception ex)
                {
                    statusCode = (int)Common.API.StatusCodeEnum.内部服务器错误;
                    info = Common.API.StatusCodeEnum.内部服务器错误.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);//异常信息写到指定的文本文件txt
                }
                finally
                {
                    result.statusCode = statusCode;
                    result.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(result));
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
        /// Row type for getList. SqlQuery fills the inherited Sys_Menu columns, and the two extra
        /// properties are computed each time they are read. Their empty setters discard any
        /// assigned value.
        /// </summary>
        public class MenuResult : Sys_Menu
        {
            public string buttonNames
            {
                get
                {
                    string buttonNames = "";
                    if (!string.IsNullOrEmpty(this.buttonIds))
                    {
                        // buttonIds is a comma-separated list of operator codes; each must parse
                        // as an int or Convert.ToInt32 throws. Example: "1,3" gives the two enum
                        // names, each followed by a space; null or "" gives no names.
                        string[] array = this.buttonIds.Split(',');
                        if (array.Length == 0)
                        {
                            buttonNames = "";
                        }
                        else
                        {
                            for (int i = 0; i < array.Length; i++)
                            {
                                // Enum.GetName returns null for a code with no OperatorType
                                // member, which concatenates as nothing and leaves only the space.
                                buttonNames = buttonNames + Enum.GetName(typeof(Common.Define.Configure.OperatorType), Convert.ToInt32(array[i])) + " ";
                            }
                        }
                    }
                    else
                    {
                        buttonNames = "";
                    }
                    return buttonNames;
                }
                set { }
            }

            public string parentNames
            {
                get
                {
                    string parentNames = "";
                    // An empty but non-null parentSn still runs the lookup, and that lookup finds
                    // a name only if some menu's menuSn is empty.
                    if (this.parentSn != null)
                    {
                        BaseDao<Sys_Menu> menuDao = new BaseDao<Sys_Menu>();
                        // One query runs per read, so serializing a page of N rows makes N extra
                        // lookups. Single quotes in parentSn are doubled to keep the SQL literal
                        // intact.
                        List<Sys_Menu> L = menuDao.GetListBySql("select *from Sys_Menu where menuSn='" + this.parentSn.Replace("'", "''") + "'");

                        // If several menus share the parentSn, the last row returned supplies the
                        // name; with no match the name stays empty.
                        foreach (var i in L)
                        {
                            parentNames = i.menuName;
                        }
                    }
                    else
                    {
                        parentNames = "";
                    }
                    return parentNames;
                }
                set { }
            }
        }
    }
}
