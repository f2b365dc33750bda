/*
 * Serves AJAX requests for the department admin page, choosing an action from the "act" parameter:
 * list departments, delete one or many, edit one, or build a permission tree for a department.
 * Each action writes a single JSON body, either a ResultData/ResultObj status wrapper or, for
 * getList, the raw list. Every action first passes through CheckRole for the department list page.
 * The mutating actions also need the matching button id in the inherited permission's buttonIds
 * unless isCheck is false. Successful views and changes are recorded through SetLog.SetOperLog,
 * together with the entity before or after the change.
 */
using quaveria.admin.page.ashx;
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Model;
using Common.API;
using Common.Define;
using Common.Define.Configure;
using System.Reflection;
using System.Data.SqlClient;

namespace quaveria.admin.page.ashx.dept
{
    public class dept : BaseHandle
    {
        /// <summary>
        /// When false, the delete and edit actions skip the buttonIds test, and CheckRole receives
        /// false.
        /// </summary>
        private bool isCheck = true;//检测权限
        /// <summary>
        /// The act branches are separate if blocks rather than else-if, but the act values differ,
        /// so one request runs at most one branch; an unknown act writes nothing.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_Dept> dao = new BaseDao<Sys_Dept>();
            // The body is JSON, yet the content type is plain text.
            context.Response.ContentType = "text/plain";
            var act = context.Request.Params["act"];
            CheckRole("/admin/page/dept/dept_list.aspx", isCheck);
            //1.获取全部记录
            if (act == "getList")
            {
                try
                {
                    var sql = @"select * from Sys_Dept";
                    // Rows are mapped by column name onto deptResult, so the serialized list also
                    // carries the computed isViewName for each row.
                    var deptList = db.Database.SqlQuery<deptResult>(sql).ToList();
                    var s = JsonConvert.SerializeObject(deptList);
                    context.Response.Write(s);
                
                    // The page name logged is the referrer's last path segment with the query cut
                    // off: a referrer ending in /dept/dept_list.aspx?id=3 gives dept_list.aspx.
                    // With no referrer, null is logged.
                    SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "部门列表页面", (int)OperatorType.查看, null, null, null);
                }
                catch (Exception e)
                {
                    LogHelper.ErrorLog(GetType(), e);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.ERROR, info = StatusCodeEnum.ERROR.GetEnumText() }));
                }
            }
            //3.根据id删除指定记录
            if (act == "del")
            {
                // code and msg start as success and are overwritten only by the permission branch
                // or the catch. The finally block always copies them into result before it is
                // written.
                ResultData result = new ResultData();
                int code = (int)StatusCodeEnum.SUCCESS;
                string msg = StatusCodeEnum.SUCCESS.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.删除).ToString()))
                    {
                        var _id = Convert.ToInt32(context.Request.Form["id"]);
                        // The fetched entity is passed to the log after deletion, so the log
                        // records what was removed.
                        var oldEntity = dao.GetById(_id);
                        dao.Delete(oldEntity);
                        SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "部门列表页面", (int)OperatorType.删除, oldEntity, null, null);
                    }
                    else
                    {
                        code = (int)StatusCodeEnum.NoPermissionLessButton;
                        msg = StatusCodeEnum.NoPermissionLessButton.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    code = (int)StatusCodeEnum.ERROR;
                    msg = StatusCodeEnum.ERROR.GetEnumText();
                    LogHelper.ErrorLog(GetType(), e);
                }
                finally
                {
                    result.statusCode = code;
                    result.info = msg;
                }
                var s = JsonConvert.SerializeObject(result);
                context.Response.Write(s);
            }
            //批量删除部门
            if (act == "delRange")
            {
                ResultData result = new ResultData();
                int code = (int)StatusCodeEnum.SUCCESS;
                string msg = StatusCodeEnum.SUCCESS.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.删除).ToString()))
                    {
                        var _data = context.Request.Form["data"];
                        // An empty data field skips the deletion entirely and still reports
                        // success. A null field passes this test and then fails on Split, which
                        // ends in the ERROR response.
                        if (_data != "")
                        {
                            // Each comma-separated entry is trimmed and parsed as an int, then
                            // rejoined; " 3, 7" becomes "3,7". Any non-numeric entry throws a
                            // FormatException before anything is deleted.
                            var ids = string.Join(",", _data.Split(',').Select(x => Convert.ToInt32(x.Trim())));
                            var sql = "select * from Sys_Dept where id in (" + ids + ")";

                            // The rows are read before DeleteRange, so the batch-delete log can
                            // record the departments that were removed.
                            var oldlist = db.Database.SqlQuery<Sys_Dept>(sql).ToList();
                            dao.DeleteRange(ids);

                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "部门列表页面", (int)OperatorType.批量删除, null, null, oldlist);
                        }
                    }
                    else
                    {
                        code = (int)StatusCodeEnum.NoPermissionLessButton;
                        msg = StatusCodeEnum.NoPermissionLessButton.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    code = (int)StatusCodeEnum.ERROR;
                    msg = StatusCodeEnum.ERROR.GetEnumText();
                    LogHelper.ErrorLog(GetType(), e);
                }
                finally
                {
                    result.statusCode = code;
                    result.info = msg;
                }
                var s = JsonConvert.SerializeObject(result);
                context.Response.Write(s);
            }
            //5.编辑记录
            if (act == "edit")
            {
                ResultData result = new ResultData();
                int code = (int)StatusCodeEnum.SUCCESS;
                string msg = StatusCodeEnum.SUCCESS.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Contains(((int)OperatorType.编辑).ToString()))
                    {
                        var _id = Convert.ToInt32(context.Request.Form["id"]);
                        // Indexing the form field and trimming throws when deptName is absent;
                        // that failure is caught and reported as ERROR.
                        var _deptName = context.Request.Form["deptName"].Trim();
                        var entity = dao.GetById(_id);
                        // The untouched copy is taken before the reflection loop changes entity,
                        // so the log gets both the before and after states.
                        var oldEntity = BindHelper.CloneV2<Sys_Dept, Sys_Dept>.Trans(entity);

                        var _has = db.Sys_Dept.FirstOrDefault(b => b.deptName == _deptName);
                        // The rename is allowed if no department has that name, or if the name is
                        // unchanged. Keeping "Sales" as "Sales" passes even though _has is the
                        // record itself; taking another department's name yields code 1001.
                        if (_has == null || entity.deptName == _deptName)
                        {
                            Type type = typeof(Sys_Dept);//对应到具体的类
                            PropertyInfo[] propertyInfo = type.GetProperties();
                            // Each Sys_Dept property with a same-named, non-empty form field is
                            // overwritten, so a blank field leaves the stored value unchanged. Int
                            // and decimal properties are converted from the string. Every other
                            // property receives the raw form string.
                            foreach (PropertyInfo info in propertyInfo)
                            {
                                string name = info.Name;
                                object value = context.Request.Form[name];
                                if (value != null && value.ToString() != "")
                                {
                                    if (info.PropertyType == typeof(int) || info.PropertyType == typeof(int?))
                                    {
                                        info.SetValue(entity, Convert.ToInt32(value));
                                    }
                                    else if (info.PropertyType == typeof(decimal) || info.PropertyType == typeof(decimal?))//修改double为decimal类型值保存到数据库引起的错误
                                    {
                                        info.SetValue(entity, Convert.ToDecimal(value));
                                    }
                                    else
                                    {
                                        info.SetValue(entity, value);
                                    }
                                }
                            }
                            dao.Update(entity);
                            SetLog.SetOperLog(operLog, context.Request.UrlReferrer?.ToString().Split('/').Last().Split('?').First(), "部门列表页面", (int)OperatorType.编辑, entity, oldEntity, null);
                        }
                        else
                        {
                            code = 1001;
                            msg = "部门名称已存在";
                        }

                    }
                    else
                    {
                        code = (int)StatusCodeEnum.NoPermissionLessButton;
                        msg = StatusCodeEnum.NoPermissionLessButton.GetEnumText();
                    }
                }
                catch (Exception e)
                {
                    code = (int)StatusCodeEnum.ERROR;
                    msg = StatusCodeEnum.ERROR.GetEnumText();
                    LogHelper.ErrorLog(GetType(), e);
                }
                finally
                {
                    result.statusCode = code;
                    result.info = msg;
                }
                var s = JsonConvert.SerializeObject(result);
                context.Response.Write(s);
            }
            if (act == "getPermission")
            {
                ResultObj<ResultObj> result = new ResultObj<ResultObj>();
                int code = (int)StatusCodeEnum.SUCCESS;
                string msg = StatusCodeEnum.SUCCESS.GetEnumText();
                try
                {
                    var resultObj = new ResultObj();
                    // Convert.ToInt32 turns a missing parameter into 0. A missing pId therefore
                    // falls to the all-menus query below.
                    int deptId = Convert.ToInt32(context.Request.Params["deptId"]);
                    int pId = Convert.ToInt32(context.Request.Params["pId"]);

                    // Permission rows are keyed by roleId, and the department id is used as that
                    // key.
                    var permissionList = db.Sys_Permission.Where(s => s.roleId == deptId).ToList();

                    int permissionCount = 0;
                    foreach (var p in permissionList)
                    {
                        // permissionCount is the total number of buttons granted to this
                        // department across all its rows. For rows "1,2" and "5" it is 3.
                        permissionCount += string.IsNullOrEmpty(p.buttonIds) ? 0 : p.buttonIds.Split(',').Count();
                    }
                    var menuPList = new List<MenuPResult>();
                    var sql = "";
                    //如果没有上级菜单则显示全部菜单
                    if (pId != 0)
                    {
                        sql += "select p.id,p.menuSn,p.menuUrl,p.menuName,p.sort,p.parentSn,p.buttonIds from Sys_Dept d ";
                        sql += " inner join Sys_Permission p on d.id=p.roleId ";
                        sql += " inner join Sys_Menu m on p.menuSn=m.menuSn ";
                        sql += " where d.id= " + pId;
                    }
                    else
                    {
                        sql = "select id,menuSn,menuUrl,menuName,sort,parentSn,buttonIds from Sys_Menu";
                    }
                    var allMenuList = db.Database.SqlQuery<AllMenu>(sql).ToList();

                    int menuCount = 0;
                    foreach (var m in allMenuList)
                    {
                        // menuCount totals every available button. It is compared with
                        // permissionCount at the end to set the root check state.
                        menuCount += string.IsNullOrEmpty(m.buttonIds) ? 0 : m.buttonIds.Split(',').Count();
                    }
                    // Rows with a null parentSn are the top-level menus, ordered by sort; children
                    // are found below by matching parentSn to a top-level menuSn.
                    var menuPSqlList = allMenuList.Where(m => m.parentSn == null).OrderBy(m => m.sort).ToList();

                    foreach (var menuP in menuPSqlList)
                    {
                        var menuPResult = new MenuPResult();
                        menuPResult.menuSn = menuP.menuSn;
                        menuPResult.menuName = menuP.menuName;
                        menuPResult.parentSn = menuP.parentSn;
                        menuPResult.sort = menuP.sort;
                        var permissionP = permissionList.FirstOrDefault(s => s.menuSn == menuP.menuSn && s.parentSn == null);
                        var permissionPSonList = new List<Sys_Permission>();

                        // If the department has no top-level row for this menu, no child
                        // permissions are looked up. Every child and button under it then shows as
                        // unchecked.
                        if (permissionP != null)
                        {
                            permissionPSonList = permissionList.Where(s => s.parentSn == permissionP.menuSn).ToList();
                        }
                        //获取上级菜单权限按钮的总数
                        int permissionPSonCount = 0;
                        foreach (var permissionPSon in permissionPSonList)
                        {
                            permissionPSonCount += string.IsNullOrEmpty(permissionPSon.buttonIds) ? 0 : permissionPSon.buttonIds.Split(',').Count();
                        }

                        var menuSonSqlList = allMenuList.Where(m => m.parentSn == menuP.menuSn).OrderBy(m => m.sort).ToList();
                        var menuSonList = new List<MenuResult>();
                        int menuPSonCount = 0;
                        foreach (var menu in menuSonSqlList)
                        {
                            // A child menu without buttonIds is left out of the tree and adds
                            // nothing to menuPSonCount.
                            if (string.IsNullOrEmpty(menu.buttonIds))
                            {
                                continue;
                            }
                            // int.Parse throws on any non-numeric id, which turns the whole
                            // response into ERROR.
                            var menuSonButtonIds = menu.buttonIds.Split(',').Select(int.Parse).ToArray();
                            menuPSonCount += menuSonButtonIds.Count();
                            var menuResult = new MenuResult();
                            menuResult.menuSn = menu.menuSn;
                            menuResult.menuName = menu.menuName;
                            menuResult.parentSn = menu.parentSn;
                            menuResult.sort = menu.sort;
                            var menuSonButtonList = new List<MenuButtonResult>();
                            var permissionMenuSon = permissionPSonList.FirstOrDefault(s => s.menuSn == menu.menuSn);
                            foreach (var menuSonButton in menuSonButtonIds)
                            {
                                var menuButtonResult = new MenuButtonResult();
                                menuButtonResult.buttonId = menuSonButton;
                                // The label is the OperatorType member name for the id, or null
                                // when the enum defines no such value.
                                menuButtonResult.buttonName = Enum.GetName(typeof(OperatorType), menuSonButton);
                                menuButtonResult.menuSn = menu.menuSn;

                                if (permissionMenuSon != null && permissionMenuSon.buttonIds.Split(',').Contains(menuSonButton.ToString()))
                                {
                                    menuButtonResult.checkFlag = "checked";
                                }
                                else
                                {
                                    menuButtonResult.checkFlag = "unchecked";
                                }
                                menuSonButtonList.Add(menuButtonResult);

                            }
                            menuResult.menuButtonList = menuSonButtonList;

                            // A child's state compares only counts, not which ids match. Available
                            // "1,2,3" with granted "1,3" gives 2 of 3, so the child is
                            // indeterminate; granted "1,2,3" gives checked.
                            var permissionCheckedcount = permissionMenuSon == null || string.IsNullOrEmpty(permissionMenuSon.buttonIds) ? 0 : permissionMenuSon.buttonIds.Split(',').Count();
                            if (permissionMenuSon != null)
                            {
                                if (permissionCheckedcount == menuSonButtonIds.Count())
                                {
                                    menuResult.checkFlag = "checked";
                                }
                                else if (permissionCheckedcount == 0)
                                {
                                    menuResult.checkFlag = "unchecked";
                                }
                                else
                                {
                                    menuResult.checkFlag = "indeterminate";
                                }
                            }
                            else
                            {
                                menuResult.checkFlag = "unchecked";//没有任何权限
                            }
                            menuSonList.Add(menuResult);

                        }
                        menuPResult.menuList = menuSonList;
                        // Equality is tested before zero, so a top-level menu with no child
                        // buttons and no grants (0 == 0) is marked checked, not unchecked.
                        if (permissionPSonCount == menuPSonCount)
                        {
                            menuPResult.checkFlag = "checked";
                        }
                        else if (permissionPSonCount == 0)
                        {
                            menuPResult.checkFlag = "unchecked";
                        }
                        else
                        {
                            menuPResult.checkFlag = "indeterminate";
                        }
                        menuPList.Add(menuPResult);
                    }
                    resultObj.menuPList = menuPList;
                    // The root uses the same rule over all menus. If 4 buttons are available and 4
                    // granted it is checked; if 0 are granted it is unchecked; otherwise it is
                    // indeterminate.
                    if (permissionCount == menuCount)
                    {
                        resultObj.checkFlag = "checked";
                    }
                    else if (permissionCount == 0)
                    {
                        resultObj.checkFlag = "unchecked";
                    }
                    else
                    {
                        resultObj.checkFlag = "indeterminate";
                    }
                    result.body = resultObj;
                }
                catch (Exception e)
                {
                    code = (int)StatusCodeEnum.ERROR;
                    msg = StatusCodeEnum.ERROR.GetEnumText();
                    LogHelper.ErrorLog(GetType(), e);
                }
                finally
                {
                    result.statusCode = code;
                    result.info = msg;
                }
                var json = JsonConvert.SerializeObject(result);
                context.Response.Write(json);
            }
        }

        /// <summary>
        /// Always reports false, so this handler instance is not offered for reuse across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a readable form of the nullable isView flag to each department row for the list
        /// response.
        /// </summary>
        public class deptResult : Sys_Dept
        {
            public string isViewName
            {
                get
                {
                    var sw = string.Empty;
                    if (isView.HasValue)
                    {
                        // Enum.GetName returns the YesOrNo member name for the stored value, or
                        // null if the value matches no member.
                        sw = Enum.GetName(typeof(YesOrNo), isView);
                    }
                    else
                    {
                        sw = null;
                    }
                    return sw;
                }
                // The empty setter discards any value assigned to this property, so it always
                // reflects isView.
                set { }
            }

        }

        /// <summary>
        /// Row shape for the raw menu queries. Both SQL variants select these exact column names so
        /// the results can be mapped by name.
        /// </summary>
        public class AllMenu
        {
            public int id { get; set; }
            public string menuSn { get; set; }
            public string menuUrl { get; set; }
            public string menuName { get; set; }
            public int sort { get; set; }
            public string parentSn { get; set; }
            public string buttonIds { get; set; }
        }

        /// <summary>
        /// Root of the permission tree: an overall check state plus the top-level menus, nested as
        /// MenuPResult, then MenuResult, then MenuButtonResult.
        /// </summary>
        public class ResultObj
        {
            public string checkFlag { get; set; }
            public List<MenuPResult> menuPList { get; set; }
        }
        public class MenuPResult
        {
            public int id { get; set; }
            public string menuSn { get; set; }
            public string menuUrl { get; set; }
            public string menuName { get; set; }
            public int sort { get; set; }
            public string parentSn { get; set; }
            public string buttonIds { get; set; }
            /// <summary>
            /// Holds "checked", "unchecked" or "indeterminate", derived by comparing granted and
            /// available button counts across this menu's children.
            /// </summary>
            public string checkFlag { get; set; }
            public List<MenuResult> menuList { get; set; }
        }
        public class MenuResult
        {
            public int id { get; set; }
            public string menuSn { get; set; }
            public string menuUrl { get; set; }
            public string menuName { get; set; }
            public int sort { get; set; }
            public string parentSn { get; set; }
            public string buttonIds { get; set; }
            /// <summary>
            /// Uses the same three states, comparing this child's granted count with its available
            /// button count.
            /// </summary>
            public string checkFlag { get; set; }
            public List<MenuButtonResult> menuButtonList { get; set; }
        }
        public class MenuButtonResult
        {
            /// <summary>
            /// Either "checked" or "unchecked", depending on whether the department's row for this
            /// menu lists the buttonId.
            /// </summary>
            public string checkFlag { get; set; }
            public int buttonId { get; set; }
            public string buttonName { get; set; }
            public string menuSn { get; set; }
        }


    }
}
