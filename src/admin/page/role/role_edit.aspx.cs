/*
 * Creates or edits one role and replaces its menu and button permissions. Page_Load checks access
 * and reads editId from the query string; 0 means a new role. On first load, Bind fills the name
 * and description for an existing role. btnSubmit_Click, inside one transaction scope, does
 * several things in order. It checks the typed name against existing roles and checks the add or
 * edit button right. It writes the role through baseDao, then rebuilds its Sys_Permission rows
 * from JSON posted in hfd. Finally it logs the operation and redirects to role_list with the same
 * query string.
 */
using Common.API;
using Common.Define;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace quaveria.admin.page.role
{
    public partial class role_edit : BasePage
    {
        private Common.BaseDao<Sys_Role> baseDao = new Common.BaseDao<Sys_Role>();
        private Common.BaseDao<Sys_Permission> permissionBaseDao = new Common.BaseDao<Sys_Permission>();
        /// <summary>
        /// 0 selects add mode; any other value is the Sys_Role key. It is re-read on every request,
        /// postbacks included, so btnSubmit_Click sees the same value as Bind did.
        /// </summary>
        int editId = 0;//主键Id
        /// <summary>
        /// Passed to CheckRole; when false, btnSubmit_Click also skips both buttonIds checks.
        /// </summary>
        bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);//权限校验
            // A missing or empty editId gives 0 (add mode), while editId=5 edits role 5.
            editId = String.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            if (!IsPostBack)
            {
                // Only on first load, so the values the user typed are not overwritten with stored
                // ones before btnSubmit_Click reads them.
                Bind();
            }
        }
        /// <summary>
        /// 数据绑定
        /// </summary>
        private void Bind()
        {
            try
            {
                if (editId != 0)
                {
                    Sys_Role role = baseDao.GetById(editId);
                    txtRoleName.Text = role.roleName;
                    txaDescription.Value = role.description;
                }
            }
            catch (Exception exp)
            {
                // The error is logged and shown as an alert; the page still renders with empty
                // fields.
                LogHelper.ErrorLog(this.GetType(), exp);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        /// <summary>
        /// 保存提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                bool result = true;
                // The role write and the permission rewrite share this scope so that they commit
                // or roll back together.
                using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
                {
                    Sys_Role entityByQuery = new Sys_Role();
                    entityByQuery.roleName = txtRoleName.Text;
                    // Looks up any existing role that already has the typed name; both branches
                    // use it for the duplicate-name check.
                    Sys_Role hasRole = baseDao.GetEntityByQuery(entityByQuery);
                    Sys_Role role = null;
                    if (editId == 0)
                    {
                        // Adding needs the page's permission buttonIds to contain the numeric
                        // value of ButtonList.添加 as text, unless isCheck is false.
                        if (isCheck == false || permission.buttonIds.Contains(((int)ButtonList.添加).ToString()))
                        {
                            if (hasRole == null)
                            {
                                role = new Sys_Role();//创建新实体
                                SetValue(role);//保存数据到实体中
                                // The &= operator evaluates both sides, so SaveSetRolePermission
                                // still runs after a failed Insert; any single false leaves result
                                // false.
                                result &= baseDao.Insert(role);//添加
                                result &= SaveSetRolePermission(role);
                                if (result)
                                {
                                    // The page name logged is the last URL segment without its
                                    // query, so .../role/role_edit.aspx?editId=5 gives
                                    // role_edit.aspx.
                                    SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "权限编辑页面", (int)ButtonList.添加, role);
                                }
                                else
                                {
                                    PageHelper.Alert("提示！", "添加失败！");
                                }
                            }
                            else
                            {
                                // A false result leaves the scope uncompleted and suppresses the
                                // redirect, so the user stays on the form with the alert.
                                result = false;
                                PageHelper.Alert("提示！", "权限名称已存在！");
                            }
                        }
                        else
                        {
                            result = false;
                            PageHelper.Alert("提示！", StatusCodeEnum.非法权限.GetEnumText());
                        }
                    }//添加
                    else
                    {
                        if (isCheck == false || permission.buttonIds.Contains(((int)ButtonList.编辑).ToString()))
                        {
                            role = baseDao.GetById(editId);//根据主键查找实体
                            // The edit passes when no role has the typed name, or when the loaded
                            // role already has that name (name unchanged). For example, renaming
                            // role 5 from A to B is refused if B exists, but saving role 5 still
                            // named A passes.
                            if (hasRole == null || (hasRole != null && role.roleName == txtRoleName.Text))
                            {
                                // The copy is taken before SetValue changes role, so the log
                                // receives both the old and the new values.
                                Sys_Role oldRole = BindHelper.CloneV2<Sys_Role, Sys_Role>.Trans(role);
                                SetValue(role);//保存数据到实体中
                                result &= baseDao.Update(role);//修改
                                result &= SaveSetRolePermission(role);
                                if (result)
                                {
                                    SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "权限编辑页面", (int)ButtonList.编辑, role, oldRole);
                                }
                                else
                                {
                                    PageHelper.Alert("提示！", "修改失败！");
                                }
                            }
                            else
                            {
                                result = false;
                                PageHelper.Alert("提示！", "权限名称已存在！");
                            }
                        }
                        else
                        {
                            result = false;
                            PageHelper.Alert("提示！", StatusCodeEnum.非法权限.GetEnumText());
                        }
                    }//修改   
                    // Complete is reached only when every write succeeded; after a failure the scope
                    // is left uncompleted and rolls back what enlisted in it (under Mono the
                    // connections don't enlist, see the README).
                    if (result)
                    {
                        ts.Complete();
                    }
                }
                // The redirect happens after the scope is disposed and only on success. Passing
                // false lets the page lifecycle finish instead of ending the response at once. The
                // current query, editId included, is forwarded to the list page.
                if (result)
                {
                    var parms = HttpContext.Current.Request.Url.Query;
                    Response.Redirect("role_list.aspx" + parms, false);
                }
            }
            catch (Exception exp)
            {
                LogHelper.ErrorLog(this.GetType(), exp);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }
        /// <summary>
        /// Replaces all permissions of the role with the tree posted in hfd. For each parent node
        /// found in Sys_Menu by menuSn, it inserts one row without buttonIds or parentSn. It then
        /// inserts one row per child node found, taking url, name, sort and parentSn from Sys_Menu
        /// and buttonIds from the JSON. Nodes not found in Sys_Menu are skipped, and so are the
        /// children of a skipped parent. It returns false if any insert returned false.
        /// </summary>
        private bool SaveSetRolePermission(Sys_Role role)
        {
            bool result = true;
            // Old rows are deleted first so the posted tree replaces the role's permissions
            // instead of adding to them; the delete's outcome does not affect the returned result.
            if (role.id != 0)//删除用户原按钮权限
            {
                string sql = "delete from Sys_Permission where roleId=" + role.id;
                permissionBaseDao.DeleteRangeSql(sql);
            }
            // hfd carries a JSON array of objects with menuSn and menuList, where each menuList
            // item has menuSn and buttonIds.
            List<MenuP> entitys = Common.Class.JsonHelper.Deserialize<List<MenuP>>(hfd.Value);
            foreach (var menuP in entitys)
            {
                Sys_Permission permission = new Sys_Permission();
                Sys_Menu parentMenu = db.Sys_Menu.FirstOrDefault(m => m.menuSn == menuP.menuSn);
                if (parentMenu != null)
                {
                    permission.roleId = role.id;
                    permission.menuSn = parentMenu.menuSn;
                    permission.menuUrl = parentMenu.menuUrl;
                    permission.menuName = parentMenu.menuName;
                    permission.sort = parentMenu.sort;
                    result &= permissionBaseDao.Insert(permission);
                    foreach (var menu in menuP.menuList)
                    {
                        Sys_Menu DetailMenu = db.Sys_Menu.FirstOrDefault(m => m.menuSn == menu.menuSn);
                        if (DetailMenu != null)
                        {
                            Sys_Permission per = new Sys_Permission();
                            per.roleId = role.id;
                            per.menuSn = menu.menuSn;
                            per.menuUrl = DetailMenu.menuUrl;
                            per.menuName = DetailMenu.menuName;
                            per.sort = DetailMenu.sort;
                            per.parentSn = DetailMenu.parentSn;
                            per.buttonIds = menu.buttonIds;
                            result &= permissionBaseDao.Insert(per);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 保存数据到实体中
        /// </summary>
        /// <param name="role"></param>
        private void SetValue(Sys_Role role)
        {
            // Both branches call this only after the duplicate-name and button-right checks, so
            // the entity changes only once the save is allowed.
            BindHelper.EntityGetFromControls(role, this.Page.Controls);
        }
        /// <summary>
        /// One parent node of the posted JSON; its property names are what the JSON keys bind to.
        /// </summary>
        public class MenuP
        {
            public string menuSn { get; set; }
            public List<Menu> menuList { get; set; }
        }
        /// <summary>
        /// One child node of the posted JSON; buttonIds is stored on the child permission row
        /// exactly as posted.
        /// </summary>
        public class Menu
        {
            public string menuSn { get; set; }
            public string buttonIds { get; set; }
        }
    }
}
