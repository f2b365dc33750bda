/*
 * Adds or edits a department and replaces its menu permissions. Page_Load reads editId (0 means
 * add) and pId (the parent department) from the query string, and on first load Bind shows the
 * parent's name and, when editing, the department's fields. On submit the name is checked for
 * uniqueness, SetValue fills the entity and works out its level from the parent, the department is
 * inserted or updated, and SaveSetRolePermission rewrites its Sys_Permission rows from the JSON in
 * the hidden field hf. The save counts as a success only if every write succeeds, and then an
 * operation log is written and the browser is sent back to dept_list.aspx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Common;
using Common.Class;
using Common.Define;
using Common.DbHelp;
using Model;
using Common.API;

namespace quaveria.admin.page.dept
{
    public partial class dept_edit : BasePage
    {
        BaseDao<Sys_Dept> baseDao = new BaseDao<Sys_Dept>();
        /// <summary>
        /// Writes the per-menu permission rows; their roleId holds a department id.
        /// </summary>
        BaseDao<Sys_Permission> permissionBaseDao = new BaseDao<Sys_Permission>();
        int editId = 0; //编辑Id
        /// <summary>
        /// Parent department id; 0 means the new department is top level.
        /// </summary>
        int pId = 0; 
        bool isCheck = true;

        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            editId = string.IsNullOrEmpty(Request.QueryString["editId"]) ? 0 : Convert.ToInt32(Request.QueryString["editId"]);
            // Like editId, a non-numeric value throws here, outside any try.
            pId = string.IsNullOrEmpty(Request.QueryString["pId"]) ? 0 : Convert.ToInt32(Request.QueryString["pId"]);
            if (!IsPostBack)
            {
                Bind();
            }
        }

        /// <summary>
        /// 绑定
        /// </summary>
        private void Bind()
        {
            try
            {
                Sys_Dept dept;
                //上级
                if (pId != 0)
                {
                    dept = db.Sys_Dept.FirstOrDefault(d => d.id == pId);
                    txtPName.Text = dept == null ? "无" : dept.deptName;
                }
                else
                {
                    txtPName.Text = "无";
                }
                if (editId != 0)
                {
                    Sys_Dept dept1 = baseDao.GetById(editId);
                    // In edit mode the parent name shown comes from the record's own pId and
                    // replaces the one set above.
                    dept = db.Sys_Dept.FirstOrDefault(d => d.id == dept1.pId);
                    BindHelper.EntityBindingToControls(dept1, this.Page.Controls);
                    txtPName.Text = dept == null ? "无" : dept.deptName;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Sys_Dept wDept = new Sys_Dept();
                wDept.deptName = txtDeptName.Text.Trim().ToString();
                // Looks for any department with the same trimmed name; a match blocks an add and
                // limits an edit.
                Sys_Dept cDept = baseDao.GetEntityByQuery(wDept);
                Sys_Dept dept = null;
                if (editId == 0)
                {

                    //编辑权限
                    if (isCheck == false || permission.buttonIds.Contains(EnumButton.新增.ToString()))
                    {
                        if (cDept == null)
                        {



                            dept = new Sys_Dept();
                            this.SetValue(dept);

                            //插入数据
                            bool result = baseDao.Insert(dept);
                            // Runs after Insert because the permission rows are keyed by dept.id;
                            // &= makes the save fail if either step returns false.
                            result &= this.SaveSetRolePermission(dept);
                            if (result)
                            {
                                //操作日志
                                SetLog.SetOperLog<Sys_Dept>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "部门编辑页面", EnumButton.新增, dept, null, null);

                                string str_Query = System.Web.HttpContext.Current.Request.Url.Query;
                                this.Response.Redirect("dept_list.aspx" + str_Query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }

                        }
                        else
                        {
                            PageHelper.Alert("提示！", "部门已存在！");

                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.无权限.GetEnumText());
                        return;
                    }
                }
                else
                {
                    if (isCheck == false || permission.buttonIds.Contains(EnumButton.修改.ToString()))
                    {
                        dept = baseDao.GetById(editId);

                        // Saving is allowed when no department has this name or the record's
                        // current name equals the text, so keeping the same name passes.
                        if (cDept == null || (cDept != null && dept.deptName == txtDeptName.Text.Trim()))
                        {

                            // Snapshot of the old values for the operation log, taken before
                            // SetValue changes the record.
                            Sys_Dept t_dept = BindHelper.CloneV2<Sys_Dept, Sys_Dept>.Trans(dept);

                            this.SetValue(dept);



                            //更新数据
                            bool result = baseDao.Update(dept);
                            // Permissions are rewritten on every edit, even if only the name
                            // changed.
                            result &= this.SaveSetRolePermission(dept);

                            if (result)
                            {
                                //操作日志
                                SetLog.SetOperLog<Sys_Dept>(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "部门编辑页面", EnumButton.修改, dept, t_dept, null);

                                string str_Query = System.Web.HttpContext.Current.Request.Url.Query;
                                this.Response.Redirect("dept_list.aspx" + str_Query, false);

                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "部门已存在！");

                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.无权限.GetEnumText());
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }

        }

        /// <summary>
        /// 保存权限
        /// </summary>
        private bool SaveSetRolePermission(Sys_Dept dept)
        {
            // Starts true and is ANDed with each insert, so one failed insert makes the method
            // return false.
            bool result = true;

            //删除
            if (dept.id != 0)
            {
                // Removes every existing permission row for this department before inserting the
                // new set, so the result replaces rather than merges; with id 0 nothing is
                // deleted.
                string sql = "delete from Sys_Permission where roleId=" + dept.id + "";
                permissionBaseDao.DeleteRangeSql(sql);
            }

            // Expects a JSON array such as
            // [{"menuSn":"A","menuList":[{"menuSn":"A1","buttonIds":"..."}]}]; each top entry
            // becomes one row and each listed sub-menu one more.
            List<MenuP> menuPs = JsonHelper.Deserialize<List<MenuP>>(hf.Value);
            Sys_Permission permission;
            Sys_Menu menu;
            foreach (MenuP menuP in menuPs)
            {

                permission = new Sys_Permission();
                // A top menu whose menuSn is not in Sys_Menu is skipped together with all of its
                // sub-menus.
                menu = db.Sys_Menu.FirstOrDefault(m => m.menuSn == menuP.menuSn);
                if (menu != null)
                {
                    permission.roleId = dept.id;
                    permission.menuSn = menuP.menuSn;
                    permission.menuUrl = menu.menuUrl;
                    permission.menuName = menu.menuName;
                    permission.sort = menu.sort;
                    // Top-level rows copy url, name and sort from Sys_Menu but set no buttonIds or
                    // parentSn.
                    result &= permissionBaseDao.Insert(permission);
                    foreach (Menu subMenuP in menuP.menuList)
                    {
                        Sys_Menu subMenu = db.Sys_Menu.FirstOrDefault(m => m.menuSn == subMenuP.menuSn);
                        if (subMenu != null)
                        {
                            Sys_Permission subPermission = new Sys_Permission();
                            subPermission.roleId = dept.id;
                            subPermission.menuSn = subMenuP.menuSn;
                            subPermission.menuUrl = subMenu.menuUrl;
                            subPermission.menuName = subMenu.menuName;
                            subPermission.sort = subMenu.sort;
                            // Sub-menu rows take parentSn from Sys_Menu and buttonIds exactly as
                            // sent in the JSON, which is the value that button checks such as
                            // permission.buttonIds read.
                            subPermission.parentSn = subMenu.parentSn;
                            subPermission.buttonIds = subMenuP.buttonIds;
                            result &= permissionBaseDao.Insert(subPermission);
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// 设置值
        /// </summary>
        private void SetValue(Sys_Dept dept)
        {
            BindHelper.EntityGetFromControls(dept, this.Page.Controls);
            // The query-string pId always overwrites whatever the controls bound into pId.
            dept.pId = pId;
            // A parent at level 2 gives this department level 3; with pId 0 the level is 1.
            if (dept.pId != 0 || dept.pId == null)
            {
                Sys_Dept getLevelDept = db.Sys_Dept.FirstOrDefault(d => d.id == dept.pId);
                dept.deptLevel = getLevelDept.deptLevel + 1;
            }
            else
            {
                dept.deptLevel = 1;
            }


        }
    }

    /// <summary>
    /// One top-level menu entry in the hf JSON, holding its sub-menu entries.
    /// </summary>
    public class MenuP
    {
        public string menuSn { get; set; }

        public List<Menu> menuList { get; set; }
    }

    /// <summary>
    /// One sub-menu entry in the hf JSON; buttonIds is stored on the permission row unchanged.
    /// </summary>
    public class Menu
    {
        public string menuSn { get; set; }

        public string buttonIds { get; set; }
    }

}
