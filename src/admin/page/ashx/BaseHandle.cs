/*
 * Base for the .ashx AJAX handlers; IRequiresSessionState gives them session access.
 * ProcessRequest sets a plain-text content type. When the session holds an admin id, it loads
 * sessionModel with the same join query the pages use and creates an operation-log entry;
 * otherwise it logs an info message. It then hands off to the virtual AjaxProcess. CheckRole here
 * loads the permission for an exact menu URL but only returns and never ends the response, so
 * subclasses must test permission themselves.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Web.Security;
using Model;
using Common.Define;
using Configure = Common.Define.Configure;

namespace quaveria.admin.page.ashx
{
    public class BaseHandle : System.Web.IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Since IsReusable is false, each request gets a new handler instance and its own context.
        /// </summary>
        protected Model.quaveriaEntities db = new Model.quaveriaEntities();
        protected Model.Models.SessionModel.SessionModel sessionModel = null;

        public Sys_Permission permission = null;//操作权限

        protected Sys_OperLog operLog = null;//操作日志

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // Without a session id, sessionModel and operLog stay null while AjaxProcess still
            // runs, so overrides should check them.
            if (context.Session["id"] != null)
            {
                int adminId = Convert.ToInt32(context.Session["id"]);
                string sql = " select a.id ,a.adminName,a.roleId from Sys_Admin a";
                sql += " inner join Sys_Role r on a.roleId=r.id";
                sql += " where a.id = " + adminId;

                sessionModel = db.Database.SqlQuery<Model.Models.SessionModel.SessionModel>(sql).FirstOrDefault();


                operLog = new Sys_OperLog();
                operLog.operatorId = sessionModel.id;
            }
            else
            {
                LogHelper.LogInfo(GetType(), "BaseHandle Session 为空！");
            }

            AjaxProcess(context);
        }

        /// <summary>
        /// 权限判定
        /// </summary>
        /// <param name="menuUrl">菜单的url</param>
        public void CheckRole(string menuUrl, bool flag = true)
        {
            if (flag)
            {
                // The menu URL is matched as given, with none of the path rewriting that
                // BasePage.CheckRole does.
                Sys_Menu menu = db.Sys_Menu.FirstOrDefault(m => m.menuUrl == menuUrl);
                string menuSn = menu == null ? "" : menu.menuSn;
                permission = db.Sys_Permission.FirstOrDefault(p => p.roleId == sessionModel.roleId && p.menuSn == menuSn);
                if (permission != null)
                {
                    // Both early returns leave permission as loaded, possibly null; nothing here
                    // blocks the request.
                    if (!permission.buttonIds.Contains(Configure.OperatorType.列表.GetHashCode().ToString()))
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Same grant-all string as in BasePage, e.g. "1,2,3" for values 1, 2 and 3.
                permission = new Sys_Permission();
                string buttonIdss = "";
                foreach (int i in Enum.GetValues(typeof(Configure.OperatorType)))
                {
                    buttonIdss += i + ",";
                }
                buttonIdss = buttonIdss == "" ? "" : buttonIdss.Substring(0, buttonIdss.Length - 1);
                permission.buttonIds = buttonIdss;

            }
        }

        /// <summary>
        /// Override point for subclasses; the default writes nothing.
        /// </summary>
        public virtual void AjaxProcess(HttpContext context) { }

        public bool IsReusable
        {
            get
            {
                // False tells ASP.NET not to reuse the instance, so the per-request fields are
                // never shared between requests.
                return false;
            }
        }
    }
}
