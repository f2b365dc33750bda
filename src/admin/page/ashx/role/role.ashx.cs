/*
 * Serves the role-management admin page through a single AJAX entry point that branches on the
 * "act" request parameter to list, delete, bulk-delete or edit roles, or to return a role's menu
 * permission tree. Each branch is a separate if, so an unknown act gets an empty response, and
 * every branch writes one JSON body. The page-level check runs first and loads the permission data
 * the delete and edit branches then test for button rights. Database access goes through both the
 * shared db context and a BaseDao for Sys_Role, and each successful change is recorded with
 * SetLog, with before and after copies where relevant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using Common;
using Model;
using Newtonsoft.Json;
using System.Reflection;
using System.Data.SqlClient;
using Common.Define;
using Common.Define.Configure;
using Common.API;

namespace quaveria.admin.page.ashx.role
{
    /// <summary>
    /// role 的摘要说明
    /// </summary>
    public class role : BaseHandle
    {
        /// <summary>
        /// Starts as true and is never reassigned in this class, so the "!isCheck ||" guards below
        /// always fall through to the button-rights test.
        /// </summary>
        private bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            // Generic data-access helper used for single-entity GetById, Update and Delete and for
            // DeleteRange on an id list; raw queries go through db instead.
            var dao = new BaseDao<Sys_Role>();
            // Every branch writes JSON text, but it is sent with a plain-text content type.
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            // permission check
            // Access to every action is checked against the role list page; the button-level
            // checks below then rely on permission.buttonIds loaded for that page.
            CheckRole("/admin/page/role/role_list.aspx", isCheck);
            // Paged list: builds a ROW_NUMBER query so the client gets one page of rows plus the
            // total count of matching rows.
            if (act == "getList")//列表
            {
                try
                {
                    // Convert.ToInt32 turns a missing value into 0 and throws on non-numeric text,
                    // which lands in the catch and returns a ServerError result.
                    var pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    var pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    // A missing roleName parameter lists all roles.
                    var roleName = (context.Request.Params["roleName"] ?? "").Trim();
                    var sortName = context.Request.Params["sortName"];
                    var sortOrder = context.Request.Params["sortOrder"];
                    // A sort column is kept only if it names a public instance property of
                    // Sys_Role (case-insensitive), which limits what can be placed into the ORDER
                    // BY text; any other name falls back to the default ordering.
                    if (!string.IsNullOrEmpty(sortName) && typeof(Sys_Role).GetProperty(sortName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) == null)
                    {
                        sortName = null;
                    }
                    if (!string.IsNullOrEmpty(sortOrder))
                    {
                        // Any value other than "desc" is normalised to "asc". If sortOrder is
                        // absent it stays empty and the ORDER BY gets no direction, so SQL Server
                        // sorts ascending.
                        sortOrder = sortOrder.Trim().Equals("desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
                    }

                    // The role with Id 2 is excluded from both the page and the count, so the two
                    // queries share this same filter string.
                    string str = " id != 2 ";
                    if (roleName != "")
                    {
                        // The name filter is a parameterised LIKE; the value is wrapped in %
                        // below, so "adm" matches any roleName containing "adm".
                        str += " and roleName like @roleName";
                    }
                    string sql = ""; //拼接分页SQL语句
                    sql = sql + "SELECT TOP " + pageSize + " * FROM ";
                    // With no valid sortName the order is Id desc whatever sortOrder says;
                    // otherwise the chosen column and normalised direction are used.
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "Id" : sortName) + " " + (string.IsNullOrEmpty(sortName) ? "desc" : sortOrder) + " ) AS rownumber,* ";
                    sql += " FROM Sys_Role ";

                    sql = sql + " where " + str;

                    // Keeps rows after the previous pages. Example: pageNumber 3, pageSize 10
                    // skips rownumber 1–20 and TOP 10 returns rows 21–30 in row-number order.
                    sql = sql + ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";

                    // The @roleName parameter is passed even when the filter clause is absent; a
                    // fresh SqlParameter is built for each query because an ADO.NET parameter
                    // cannot belong to two commands.
                    var list = db.Database.SqlQuery<Sys_Role>(sql, new SqlParameter("@roleName", "%" + roleName + "%")).ToList();

                    string sqlCount = "SELECT COUNT(*) FROM Sys_Role where  " + str;

                    var total = db.Database.SqlQuery<int>(sqlCount, new SqlParameter("@roleName", "%" + roleName + "%")).FirstOrDefault();


                    var jsonStr = JsonConvert.SerializeObject(list);
                    // The response is assembled by hand as {"total":n,"rows":[...]}, with total
                    // counting all matching roles and rows holding only the current page.
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + jsonStr + "}");

                    //记录日志
                    SetLog.SetOperLog<Sys_Role>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "权限列表页面", (int)OperatorType.Query, null, null);
                }
                catch (Exception err)
                {
                    LogHelper.ErrorLog(GetType(), err);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.ServerError, info = StatusCodeEnum.ServerError.GetEnumText() }));
                }
            }
            // Single delete: requires the Delete button right and refuses when any administrator
            // still has this role.
            if (act == "del") //删除
            {
                ResultData resultData = new ResultData();
                int statusCode = (int)StatusCodeEnum.Success;
                string info = StatusCodeEnum.Success.GetEnumText();
                try
                {
                    // Rights are tested by looking for the numeric value of OperatorType.Delete in
                    // the buttonIds loaded by CheckRole for the role list page.
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.Delete).ToString()))
                    {
                        var id = Convert.ToInt32(context.Request.Form["id"]);
                        // Only the first administrator with this roleId is fetched, which is
                        // enough to decide whether the role is still in use.
                        var admin = db.Sys_Admin.FirstOrDefault(j => j.roleId == id);
                        if(admin==null)
                        {
                            var role = dao.GetById(id);
                            // The deleted entity is passed to the log afterwards as the record of
                            // what was removed.
                            dao.Delete(role);
                            //记录日志
                            SetLog.SetOperLog<Sys_Role>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "权限列表页面", (int)OperatorType.Delete, role, null);
                        }
                        else
                        {
                            // A role still assigned to a user yields a Warning with a message, not
                            // an error, and nothing is deleted.
                            statusCode = (int)StatusCodeEnum.Warning;
                            info = "请先删除该角色下的用户";
                        }
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.NoPermission;
                        info = StatusCodeEnum.NoPermission.GetEnumText();
                    }
                }
                catch (Exception err)
                {
                    statusCode = (int)StatusCodeEnum.Error;
                    info = StatusCodeEnum.Error.GetEnumText();
                    LogHelper.ErrorLog(GetType(), err);
                }
                finally
                {
                    // The finally block copies whatever status the path set into the result, so
                    // success, warning, no-permission and error all share the single Write below.
                    resultData.statusCode = statusCode;
                    resultData.info = info; 
                }
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            // Bulk delete of a comma-separated id list from the "data" parameter, refused as a
            // whole if any listed role is still assigned to an administrator.
            if (act == "delRange") //批量删除
            {
                ResultData resultData = new ResultData();
                int statusCode = (int)StatusCodeEnum.Success;
                string info = StatusCodeEnum.Success.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.Delete).ToString()))
                    {
                        var ids = context.Request.Params["data"];
                        // An empty list does nothing and still reports Success; an absent
                        // parameter makes Split throw and the catch reports Error.
                        if (ids != "")
                        {
                            // Each id is trimmed and parsed to an integer and the list rejoined,
                            // so the IN lists below contain only numbers, e.g. " 3, 5" becomes
                            // "3,5"; any non-numeric entry throws and nothing is deleted.
                            ids = string.Join(",", ids.Split(',').Select(x => Convert.ToInt32(x.Trim())));
                            var adminSql = "select * from Sys_Admin where roleId in (" + ids + ")";
                            var list = db.Database.SqlQuery<Sys_Admin>(adminSql).ToList();
                            if (list.Count == 0)
                            {
                                // The roles are read before DeleteRange so the log can still
                                // record the removed rows after they are gone.
                                var selSql = "select * from Sys_Role where Id in (" + ids + ")";
                                //获取要删除的数据
                                var roleList = db.Database.SqlQuery<Sys_Role>(selSql).ToList();
                                //执行删除操作
                                dao.DeleteRange(ids);
                                //记录日志
                                SetLog.SetOperLog<Sys_Role>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "权限列表页面", (int)OperatorType.DeleteRange, null, null, roleList);
                            }
                            else
                            {
                                statusCode = (int)StatusCodeEnum.Warning;
                                info = "请先删除引用该权限的用户";
                            }
                        }
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.NoPermission;
                        info = StatusCodeEnum.NoPermission.GetEnumText();
                    }
                }
                catch (Exception err)
                {
                    statusCode = (int)StatusCodeEnum.Error;
                    info = StatusCodeEnum.Error.GetEnumText();
                    LogHelper.ErrorLog(GetType(), err);
                }
                finally
                {
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            // Edit: copies posted form fields onto the stored role after checking that the new
            // name is not taken by another role.
            if (act == "edit")
            {
                ResultData resultData = new ResultData();
                int statusCode = (int)StatusCodeEnum.Success;
                string info = StatusCodeEnum.Success.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.Update).ToString()))
                    {
                        var id = Convert.ToInt32(context.Request.Form["id"]);
                        // A missing roleName field makes Trim throw, which is caught and reported
                        // as Error.
                        var roleName = context.Request.Form["roleName"].Trim();

                        var role = dao.GetById(id);
                        // A copy is taken before any property is changed so the log receives both
                        // the new and the previous state.
                        var oldRole = BindHelper.CloneV2<Sys_Role, Sys_Role>.Trans(role);

                        var r = db.Sys_Role.FirstOrDefault(g => g.roleName == roleName);
                        // The name passes if no role has it, or if the edited role already has it
                        // (the name is unchanged); otherwise a Warning is returned and nothing is
                        // saved.
                        if (r == null || role.roleName == roleName)
                        {
                            Type type = typeof(Sys_Role);    //取得类型
                            PropertyInfo[] p = type.GetProperties();
                            // Every public property of Sys_Role is matched to a form field of the
                            // same name; fields that are absent or empty leave the stored value as
                            // it was.
                            foreach (PropertyInfo item in p)
                            {
                                string filed = item.Name;
                                var val = context.Request.Form[filed];
                                if (val != null && val.ToString() != "")
                                {
                                    // Only int and decimal (and their nullable forms) are
                                    // converted; any other property type receives the raw string,
                                    // so a property of a different type makes SetValue throw and
                                    // the whole edit is reported as Error.
                                    if (item.PropertyType == typeof(int) || item.PropertyType == typeof(int?))
                                    {
                                        item.SetValue(role, Convert.ToInt32(val));
                                    }
                                    else if (item.PropertyType == typeof(decimal) || item.PropertyType == typeof(decimal?))
                                    {
                                        item.SetValue(role, Convert.ToDecimal(val));
                                    }
                                    else
                                    {
                                        item.SetValue(role, val);
                                    }
                                }
                            }
                            dao.Update(role);
                            //记录日志
                            SetLog.SetOperLog<Sys_Role>(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "权限列表页面", (int)OperatorType.Update, role, oldRole);
                        }
                        else
                        {
                            statusCode = (int)StatusCodeEnum.Warning;
                            info = "权限名称已存在";
                        }
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.NoPermission;
                        info = StatusCodeEnum.NoPermission.GetEnumText();
                    }
                }
                catch (Exception err)
                {
                    statusCode = (int)StatusCodeEnum.Error;
                    info = StatusCodeEnum.Error.GetEnumText();
                    LogHelper.ErrorLog(GetType(), err);
                }
                finally
                {
                    resultData.statusCode = statusCode;
                    resultData.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultData));
            }
            // Builds the permission tree for one role: top-level menus, their second-level menus
            // and each menu's buttons, each node flagged checked, unchecked or indeterminate for
            // the role's stored permissions. Only the page-level CheckRole gates this branch.
            if (act == "getPermission")
            {
                ResultObj<ResultObj> resultObj = new ResultObj<ResultObj>();
                int statusCode = (int)StatusCodeEnum.Success;
                string info = StatusCodeEnum.Success.GetEnumText();
                try
                {
                    int roleId = Convert.ToInt32(context.Request.Params["roleId"]);
                    var permissionList = db.Sys_Permission.Where(s => s.roleId == roleId).ToList(); //获取角色已配置的权限
                    int permissionButtonCount = 0;
                    foreach (Sys_Permission permission in permissionList) //统计权限按钮
                    {
                        // Total buttons granted to the role across all its permission rows;
                        // compared with the total buttons across all menus to set the root flag.
                        permissionButtonCount += string.IsNullOrEmpty(permission.buttonIds) ? 0 : permission.buttonIds.Split(',').Count();
                    }

                    ResultObj obj = new ResultObj();
                    List<MenuPResult> objList = new List<MenuPResult>();
                    var menuList = db.Sys_Menu.Select(m => m).ToList(); //获取功能菜单
                    int menuButtonCount = 0;
                    foreach (Sys_Menu menu in menuList) //统计菜单按钮(含有按钮)
                    {
                        // Every menu's buttons are counted here, including top-level menus, while
                        // the per-top-menu totals below count only second-level menus.
                        menuButtonCount += string.IsNullOrEmpty(menu.buttonIds) ? 0 : menu.buttonIds.Split(',').Count();
                    }
                    // Top-level menus are those with a null parentSn, ordered by sort.
                    var menuPList = menuList.Where(m => m.parentSn == null).OrderBy(m => m.sort).ToList(); //获取顶级菜单

                    foreach (var menuP in menuPList) //顶级菜单名及权限
                    {
                        MenuPResult menuPResult = new MenuPResult();
                        menuPResult.menuSn = menuP.menuSn;
                        menuPResult.menuName = menuP.menuName;
                        menuPResult.parentSn = menuP.parentSn;
                        menuPResult.sort = menuP.sort;
                        // The role's permission row for this top menu is found first; its menuSn
                        // then selects the child permission rows.
                        var permissionP = permissionList.FirstOrDefault(s => s.menuSn == menuP.menuSn && s.parentSn == null); //查询权限表中的对应权限
                        List<Sys_Permission> permissionPList = new List<Sys_Permission>();
                        if (permissionP != null) //存在子权限
                        {
                            permissionPList = permissionList.Where(s => s.parentSn == permissionP.menuSn).ToList(); //通过父菜单查询权限表中的对应子权限
                        }
                        int permissionChildButtonCount = 0;
                        foreach (Sys_Permission permission in permissionPList) //统计子权限按钮
                        {
                            permissionChildButtonCount += string.IsNullOrEmpty(permission.buttonIds) ? 0 : permission.buttonIds.Split(',').Count();
                        }
                        // Child menus whose buttonIds is empty are skipped entirely, so they
                        // appear neither in the output nor in menuChildButtonCount.
                        var menusP = menuList.Where(m => m.parentSn == menuP.menuSn).OrderBy(m => m.sort).ToList(); //获取二级菜单
                        List<MenuResult> menuListResult = new List<MenuResult>();
                        int menuChildButtonCount = 0;

                        foreach (var menu in menusP) //二级菜单名及权限
                        {
                            if (string.IsNullOrEmpty(menu.buttonIds)) //在菜单表中,当按钮id为空时跳过
                            {
                                continue;
                            }
                            else
                            {
                                // int.Parse throws on a non-numeric entry in a menu's buttonIds,
                                // which fails the whole request with an Error result.
                                int[] buttonIds = Array.ConvertAll<string, int>(menu.buttonIds.Split(','), int.Parse); //所有按钮ID
                                menuChildButtonCount += buttonIds.Count();
                                MenuResult menuResult = new MenuResult();
                                menuResult.menuSn = menu.menuSn;
                                menuResult.menuName = menu.menuName;
                                menuResult.parentSn = menu.parentSn;
                                menuResult.sort = menu.sort;
                                List<MenuButtonResult> menuButtonResultList = new List<MenuButtonResult>();
                                var permission = permissionPList.FirstOrDefault(s => s.menuSn == menu.menuSn);//获取权限表中对应的权限
                                foreach (int buttonId in buttonIds)
                                {
                                    MenuButtonResult menuButtonResult = new MenuButtonResult();
                                    menuButtonResult.buttonId = buttonId;
                                    // The name is the OperatorType member with this value;
                                    // Enum.GetName returns null if no member matches.
                                    menuButtonResult.buttonName = Enum.GetName(typeof(OperatorType), buttonId);
                                    menuButtonResult.menuSn = menu.menuSn;
                                    // The stored id string is split on commas, so only an id listed
                                    // in it counts as checked, not one whose digits appear inside a
                                    // longer id.
                                    if (permission != null && permission.buttonIds.Split(',').Contains(buttonId.ToString()))
                                    {
                                        menuButtonResult.checkFlag = "checked";
                                    }
                                    else
                                    {
                                        menuButtonResult.checkFlag = "unchecked";
                                    }
                                    menuButtonResultList.Add(menuButtonResult);
                                }
                                menuResult.menuButtonList = menuButtonResultList;

                                // Flags compare counts only. Example: a menu offering "1,2,3" with
                                // a permission row holding "1,3" gives 2 of 3, so "indeterminate";
                                // "1,2,3" gives "checked"; no permission row gives "unchecked".
                                int buttonCount = (permission == null || string.IsNullOrEmpty(permission.buttonIds)) ? 0 : permission.buttonIds.Split(',').Count(); //设置二级菜单选项
                                if (permission != null)
                                {
                                    if (buttonCount == buttonIds.Count()) //全选
                                    {
                                        menuResult.checkFlag = "checked";
                                    }
                                    else if (buttonCount == 0) //未选
                                    {
                                        menuResult.checkFlag = "unchecked";
                                    }
                                    else //部分
                                    {
                                        menuResult.checkFlag = "indeterminate";
                                    }
                                }
                                else
                                {
                                    menuResult.checkFlag = "unchecked";
                                }
                                menuListResult.Add(menuResult);
                            }
                        }
                        menuPResult.menuList = menuListResult;

                        // Same count rule one level up. Example: children offering "1,2,3" and
                        // "1,2" make 5 buttons; child permissions "1,2,3" and "1" make 4, so
                        // "indeterminate". A top menu with no child buttons and no child
                        // permissions compares 0 with 0 and is "checked".
                        if (permissionChildButtonCount == menuChildButtonCount) //设置一级菜单选项
                        {
                            menuPResult.checkFlag = "checked";
                        }
                        else if (permissionChildButtonCount == 0)
                        {
                            menuPResult.checkFlag = "unchecked";
                        }
                        else
                        {
                            menuPResult.checkFlag = "indeterminate";
                        }

                        objList.Add(menuPResult);
                    }
                    obj.menuPList = objList;

                    // The root flag uses the two grand totals gathered before the loop, so it
                    // reflects all menus and all permission rows of the role.
                    if (permissionButtonCount == menuButtonCount) //设置总选项
                    {
                        obj.checkFlag = "checked";
                    }
                    else if (permissionButtonCount == 0)
                    {
                        obj.checkFlag = "unchecked";
                    }
                    else
                    {
                        obj.checkFlag = "indeterminate";
                    }
                    resultObj.body = obj;
                }
                catch (Exception err)
                {
                    statusCode = (int)StatusCodeEnum.Error;
                    info = StatusCodeEnum.Error.GetEnumText();
                    LogHelper.ErrorLog(GetType(), err);
                }
                finally
                {
                    // As in the other branches, the status is filled in the finally block so the
                    // serialized result always carries a code and message.
                    resultObj.statusCode = statusCode;
                    resultObj.info = info;
                }
                context.Response.Write(JsonConvert.SerializeObject(resultObj));
            }
        }

        /// <summary>
        /// Returns false, which under ASP.NET's handler contract means an instance is not reused
        /// for later requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// 菜单权限页面
        /// </summary>
        public class ResultObj
        {
            private string _checkFlag;
            private List<MenuPResult> _menuPList;
            public string checkFlag
            {
                get { return _checkFlag; }
                set { _checkFlag = value; }
            }
            public List<MenuPResult> menuPList
            {
                get { return _menuPList; }
                set { _menuPList = value; }
            }
        }

        /// <summary>
        /// Top-level menu node; inheriting Sys_Menu puts its properties in the JSON, though
        /// getPermission fills only menuSn, menuName, parentSn and sort.
        /// </summary>
        public class MenuPResult : Sys_Menu
        {
            private string _checkFlag;
            private List<MenuResult> _menuList;
            public string checkFlag
            {
                get { return _checkFlag; }
                set { _checkFlag = value; }
            }
            public List<MenuResult> menuList
            {
                get { return _menuList; }
                set { _menuList = value; }
            }
        }

        /// <summary>
        /// Second-level menu node carrying its own tri-state flag and the list of its buttons.
        /// </summary>
        public class MenuResult : Sys_Menu
        {
            private string _checkFlag;
            private List<MenuButtonResult> _menuButtonList;
            public string checkFlag
            {
                get { return _checkFlag; }
                set { _checkFlag = value; }
            }
            public List<MenuButtonResult> menuButtonList
            {
                get { return _menuButtonList; }
                set { _menuButtonList = value; }
            }
        }

        /// <summary>
        /// One button of a second-level menu; checkFlag is "checked" only when the role's
        /// permission row lists this exact id.
        /// </summary>
        public class MenuButtonResult
        {
            private string _checkFlag;
            private int _buttonId;
            private string _buttonName;
            private string _menuSn;
            public string checkFlag
            {
                get { return _checkFlag; }
                set { _checkFlag = value; }
            }
            public int buttonId
            {
                get { return _buttonId; }
                set { _buttonId = value; }
            }
            public string buttonName
            {
                get { return _buttonName; }
                set { _buttonName = value; }
            }
            public string menuSn
            {
                get { return _menuSn; }
                set { _menuSn = value; }
            }
        }
    }
}
