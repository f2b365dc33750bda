/*
 * Base class for the admin Web Forms pages. It creates an entity context per page, and during page
 * Init it resolves the current administrator into sessionModel with a raw SQL join of Sys_Admin
 * and Sys_Role, redirecting to the login page when no row comes back. It then prepares an
 * operation-log entry carrying that admin's id. Derived pages call CheckRole from Page_Load, after
 * sessionModel is set, to load the role's Sys_Permission for the page's menu and end the response
 * with a script redirect when the needed button code is absent. Static helpers bind dropdowns and
 * turn enums into list items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common.Define;
using Configure = Common.Define.Configure;
using Model;
using Model.Models.SessionModel;
using Common;
using Common.API;

namespace quaveria.admin
{
    public class BasePage : Page
    {
        /// <summary>
        /// One entity context per page instance, created in the constructor and shared by
        /// PageBase_Init, CheckRole and derived pages.
        /// </summary>
        protected quaveriaEntities db = null; //上下文
        /// <summary>
        /// Holds id, adminName and roleId of the logged-in admin; filled in PageBase_Init and read
        /// by CheckRole and by derived pages.
        /// </summary>
        protected SessionModel sessionModel = null;

        /// <summary>
        /// Set by CheckRole; derived pages search its buttonIds string for operation codes before
        /// saving.
        /// </summary>
        public Sys_Permission permission = null;//操作权限
        protected Sys_OperLog operLog = null;//操作日志
        public BasePage()
        {
            db = new quaveriaEntities();
        }
        protected override void OnInit(EventArgs e)
        {
            // The handler is attached before base.OnInit raises Init, so the admin lookup runs
            // before any derived Page_Load.
            this.Init += new EventHandler(PageBase_Init);
            base.OnInit(e);
        }
        protected void PageBase_Init(object sender, EventArgs e)
        {
            sessionModel = new SessionModel();
            // With no session id, the branch below takes the admin id from the "id" cookie value
            // written just above, looks the admin up and caches the row in
            // Session["sessionModel"].
            if (Session["id"] == null)
            { //如果session为空则从缓存获取
                HttpCookie cookies = System.Web.HttpContext.Current.Request.Cookies["id"];
                cookies = new HttpCookie("id");
                cookies["id"] = sessionModel.id.ToString();
                Response.Cookies.Add(cookies);
                if (cookies != null)
                {
                    int adminId = Convert.ToInt32(cookies["id"]);

                    ////查询条件
                    string sql = " select a.id ,a.adminName,a.roleId from Sys_Admin a";
                    sql += " inner join Sys_Role r on a.roleId=r.id";
                    // adminId is an int, so the clause reads like " where a.id = 5"; the inner
                    // join drops admins whose roleId matches no Sys_Role, and those get no row and
                    // are redirected.
                    sql += " where a.id = " + adminId;

                    sessionModel = db.Database.SqlQuery<SessionModel>(sql).FirstOrDefault();
                    if (sessionModel != null)
                    {
                        Session["sessionModel"] = sessionModel;
                    }
                    else
                    {
                        Response.Redirect("/admin/page/login.aspx");
                    }
                }
                else
                {
                    Response.Redirect("/admin/page/login.aspx");
                }
            }
            else
            {
                int adminId = Convert.ToInt32(Session["id"]);

                //查询条件
                string sql = " select a.id ,a.adminName,a.roleId from Sys_Admin a";
                sql += " inner join Sys_Role r on a.roleId=r.id";
                sql += " where a.id = " + adminId;

                sessionModel = db.Database.SqlQuery<SessionModel>(sql).FirstOrDefault();
                if (sessionModel == null)
                {
                    Response.Redirect("/admin/page/login.aspx");
                }
            }
            // Derived pages pass this entry to SetLog.SetOperLog after a successful save.
            operLog = new Sys_OperLog();
            operLog.operatorId = sessionModel.id;

        }


        /// <summary>
        /// 权限判定
        /// </summary>
        /// <param name="filePath">菜单的url</param>
        public void CheckRole(string filePath,bool flag = true)
        {
            // Last path segment without query, e.g. "/admin/page/admin/admin_edit.aspx" gives
            // "admin_edit.aspx".
            string menuUrl = filePath.Split('/').Last().Split('?').First();
            if (flag)
            {
                // Example: "/admin/page/admin/admin_edit.aspx" becomes "/admin/page/admin/" +
                // "admin" + "_list.aspx", i.e. the list page's menu URL.
                string menuUrl1 = filePath.Substring(0, filePath.LastIndexOf('/') + 1) + filePath.Split('/').Last().Split('_').First() + "_list.aspx";//控制页和列表页共用权限,该写法有限制，仅适用于控制页命名中不含有下划线的页面

                Sys_Menu menu = db.Sys_Menu.FirstOrDefault(m => m.menuUrl == menuUrl1);
                // With no matching menu, menuSn is "" and a permission is found only if a row has
                // an empty menuSn.
                string menuSn = menu == null ? "" : menu.menuSn;
                permission = db.Sys_Permission.FirstOrDefault(p => p.roleId == sessionModel.roleId && p.menuSn == menuSn);

                if (permission != null)
                {
                    // The text after the last underscore, "edit.aspx" or "list.aspx"; any other
                    // suffix passes as long as a permission row exists.
                    string currUrl = menuUrl.Split('_').Last();//获得权限判定的对象：列表页还是控制页
                    if (currUrl == "edit.aspx")
                    {
                        // The enum's GetHashCode gives its underlying int, so the code is searched
                        // as text within the buttonIds string; edit pages need either the add or
                        // the modify code.
                        if (!(permission.buttonIds.Contains(Configure.OperatorType.添加.GetHashCode().ToString()) || permission.buttonIds.Contains(Configure.OperatorType.修改.GetHashCode().ToString())))
                        {
                            Response.Write("<script>location.href='../login.aspx';</script>");
                            // Response.End stops the page right after the redirect script is
                            // written.
                            Response.End();
                        }
                    }
                    if (currUrl == "list.aspx")
                    {
                        if (!permission.buttonIds.Contains(Configure.OperatorType.列表.GetHashCode().ToString()))
                        {
                            Response.Write("<script>location.href='../login.aspx';</script>");
                            Response.End();
                        }
                    }
                }
                else
                {
                    Response.Write("<script>location.href='../login.aspx';</script>");
                    Response.End();
                }
            }
            else
            {
                // With flag false, every OperatorType value is granted; values 1, 2 and 3 would
                // give "1,2,3".
                permission = new Sys_Permission();
                string buttonIdss = "";
                foreach (int i in Enum.GetValues(typeof(Configure.OperatorType)))
                {
                    buttonIdss += i + ",";
                }
                // Trims the trailing comma; an enum with no values leaves "".
                buttonIdss = buttonIdss == "" ? "" : buttonIdss.Substring(0, buttonIdss.Length - 1);
                permission.buttonIds = buttonIdss;

            }
        }

        #region 方法
        /// <summary>
        /// DropDownList绑定数据并增加一个是否可选项
        /// </summary>
        /// <param name="ddl"></param>
        /// <param name="dataTextField"></param>
        /// <param name="dataValueField"></param>
        /// <param name="chooseItem"></param>
        public static void ddlBind(DropDownList ddl, string dataTextField, string dataValueField, string chooseItem)
        {
            // The caller must set ddl.DataSource first, since DataBind runs here.
            ddl.DataTextField = dataTextField;
            ddl.DataValueField = dataValueField;
            ddl.DataBind();

            // An empty chooseItem leaves the list exactly as bound.
            if (chooseItem != "")
            {
                if (chooseItem.Equals(Configure.ChooseItem.请选择.ToString()))
                {
                    chooseItem = Configure.ChooseItem.请选择.ToString();
                }
                if (chooseItem.Equals(Configure.ChooseItem.不限.ToString()))
                {
                    chooseItem = Configure.ChooseItem.不限.ToString();
                }
                // E.g. "请选择" becomes "--请选择--", inserted at index 0 with value "0".
                chooseItem = "--" + chooseItem + "--";
                ddl.Items.Insert(0, new ListItem(chooseItem.ToString(), "0"));
            }
        }

        /// <summary>
        /// 绑定枚举值memtype
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IList ListTypeForEnum<T>()
        {
            ArrayList list = new ArrayList();
            ListItem item;
            foreach (var n in Enum.GetValues(typeof(T)))
            {
                // Text is the enum name and value its number; unboxing with (int) throws
                // InvalidCastException for enums whose underlying type is not int.
                item = new ListItem(Enum.GetName(typeof(T), n), ((int)n).ToString());
                list.Add(item);
            }
            return list;
        }
        #endregion
    }
}
