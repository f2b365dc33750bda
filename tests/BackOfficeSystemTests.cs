/*
 * Drives the running back office over HTTP as a signed-in browser, then checks the returned pages,
 * the handler JSON and the database rows through Site's Sql and Insert helpers. Each test makes
 * its own rows with Site.Unique names or a random far-future year, so tests can run in any order.
 * Pages are submitted with Site.PostBack, which first loads the page to carry its hidden fields.
 * Redirects are not followed, so the Location header tells a success (a redirect, usually to the
 * list page) from a message shown on the same page.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Common.API;
using Common.Define;
using Newtonsoft.Json.Linq;
using Xunit;

namespace quaveria.Tests
{
    /// <summary>Back office: sign in/out, main frame, dashboard, password, administrators, roles, departments, menus, operation log.</summary>
    public class BackOfficeSystemTests
    {
        /// <summary>
        /// Menu serial numbers, a parent and its child, used as menuSn in the permission trees and
        /// Sys_Permission rows below; the permission row inserted for AdminMenu gives it parentSn =
        /// SystemMenu and the administrator list URL.
        /// </summary>
        const string SystemMenu = "6a7ead44-921d-5031-9fc9-5c7edf7d4b55", AdminMenu = "d5d9e76e-43e6-52cc-950b-ee10dc3795a9";

        /// <summary>
        /// Blocks on the body with .Result because the tests are synchronous; for a redirect this
        /// is the redirect response's own body.
        /// </summary>
        static string Html(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Returns "" when there is no Location header, so EndsWith checks fail and Equal("") can
        /// assert that the page did not redirect.
        /// </summary>
        static string Location(HttpResponseMessage response)
        {
            return response.Headers.Location == null ? "" : response.Headers.Location.ToString();
        }

        /// <summary>Where a GET of the page redirects to ("" if it doesn't).</summary>
        static string Redirect(Site site, string path)
        {
            return Location(site.Http.GetAsync(path).Result);
        }

        /// <summary>
        /// Writes the Sys_Admin row directly, without going through the pages, storing
        /// EncryPassword.Encrypt of the password, the same form the Sql lookups compare against;
        /// returns the new id.
        /// </summary>
        static int NewAdmin(string name, string password, int roleId)
        {
            return Site.Insert("Sys_Admin", new { adminName = name, password = EncryPassword.Encrypt(password), roleId });
        }

        [Fact]
        public void SignInRememberMeAndSignOut()
        {
            var site = new Site();
            Assert.Contains("用户名或密码错误", Html(site.Login("admin", "wrong")));
            // The default credentials sign in, and success redirects to the main frame.
            Assert.EndsWith("/admin/page/index.aspx", Location(site.Login(rememberMe: true)));
            // If remember-me set no userInfo cookie, the indexer gives null and .Value throws,
            // failing the test.
            Assert.DoesNotContain("password", site.Cookies.GetCookies(new Uri(Site.Url))["userInfo"].Value);
            // Same cookies, so the login form is rendered for the remembered user.
            string form = site.Get("/admin/page/login.aspx");
            // Accepts the value attribute on either side of the id.
            Assert.Matches("id=\"txtName\"[^>]*value=\"admin\"|value=\"admin\"[^>]*id=\"txtName\"", form);
            Assert.DoesNotContain("admin123", form);   // remember-me fills the name only, never the password

            Assert.Equal("success", site.Post("/admin/page/ashx/admin/admin.ashx", "act", "loginOut"));
            // Once the session has ended, the main frame redirects back to sign-in.
            Assert.EndsWith("/admin/page/login.aspx", Redirect(site, "/admin/page/index.aspx"));
        }

        [Fact]
        public void MainFrameShowsTheRoleMenusAndOpensWelcome()
        {
            // A fresh Site has no cookies, so this checks the unauthenticated redirect.
            Assert.EndsWith("/admin/page/login.aspx", Redirect(new Site(), "/admin/page/index.aspx"));
            string html = Site.Browser("/").Get("/admin/page/index.aspx");
            Assert.Contains("系统管理", html);
            Assert.Contains("href=\"/admin/page/admin/admin_list.aspx\" target=\"main\"", html);
            Assert.DoesNotContain("operLogDtl_list.aspx", html);   // isShow 2
            // The main frame opens the welcome page by default.
            Assert.Contains("src=\"welcome.aspx\"", html);
            Assert.Contains("admin/modify_password.aspx", html);
            Assert.Contains("act=loginOut", html);
        }

        [Fact]
        public void DashboardShowsTheYearFigures()
        {
            // Picks a year from 2200 to 2899 so the year's figures come from this test's order
            // only, giving exact expected counts.
            int year = 2200 + new Random().Next(700);
            int orderId = Site.Insert("Order_Order", new { orderState = 1, totalPrice = 12.5m, insDateTime = year + "-03-15 10:00:00" });
            // One item with goodsNum 3 makes the year's sales figure 3.
            Site.Insert("Order_OrderItem", new { orderId, goodsNum = 3m });
            var site = Site.Browser("/admin/page/welcome.aspx");
            Assert.Contains("welcome.ashx?act=getList", site.Get("/admin/page/welcome.aspx"));

            var d = JObject.Parse(site.Get("/admin/page/ashx/welcome/welcome.ashx?act=getList&year=" + year + "&month=0"));
            Assert.Equal(1, (int)d["alldingdanStr"]);
            Assert.Equal(1, (int)d["alltododingdanStr"]);
            Assert.Equal(12.5m, (decimal)d["allshouruStr"]);
            Assert.Equal(3m, (decimal)d["allxiaoliangStr"]);
            // dingdanStr is a JSON array held in a string, one count per month; the March order
            // puts 1 at index 2.
            Assert.Equal(new[] { 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, JArray.Parse((string)d["dingdanStr"]).Select(v => (int)v));
        }

        [Fact]
        public void PasswordChangeChecksTheOldOneAndTheNewOneSignsIn()
        {
            string name = Site.Unique("pwd");
            NewAdmin(name, "old123", 1);
            // Signs in as the new administrator, not as admin.
            var site = Site.Browser("/admin/page/index.aspx", name, "old123");
            const string page = "/admin/page/admin/modify_password.aspx";
            // A wrong old password leaves the page with its message and no redirect.
            Assert.Contains("旧密码错误", Html(site.PostBack(page, "txtPassword", "bad", "txtNewPassword", "new123", "txtNewPasswordConfirm", "new123", "btnSubmit", "保存")));
            // On success the page answers with a script that sends the top frame to sign-in.
            Assert.Contains("top.location.href='/admin/page/login.aspx'",
                Html(site.PostBack(page, "txtPassword", "old123", "txtNewPassword", "new123", "txtNewPasswordConfirm", "new123", "btnSubmit", "保存")));
            // A separate Site signs in with the new password, proving it was stored.
            Assert.EndsWith("/admin/page/index.aspx", Location(new Site().Login(name, "new123")));
        }

        [Fact]
        public void AdministratorsAreAddedEditedListedAndDeleted()
        {
            string name = Site.Unique("adm"), roleName = Site.Unique("角色");
            int roleId = Site.Insert("Sys_Role", new { roleName });
            var site = Site.Browser("/admin/page/admin/admin_list.aspx");
            const string handler = "/admin/page/ashx/admin/admin.ashx";
            // Reused for the second post, so that one repeats an existing name.
            var add = new[] { "txtAdminName", name, "ddlRoleId", "1", "txtPassword", "p1", "btnSubmit", "保存" };
            Assert.EndsWith("admin_list.aspx", Location(site.PostBack("/admin/page/admin/admin_edit.aspx", add)));
            Assert.Contains("名称已存在", Html(site.PostBack("/admin/page/admin/admin_edit.aspx", add)));
            // Matching on the encrypted "p1" shows the password was stored encrypted; with no row
            // ExecuteScalar gives null and the int cast throws.
            int id = (int)Site.Sql("SELECT id FROM Sys_Admin WHERE adminName = @n AND password = @p", "@n", name, "@p", EncryPassword.Encrypt("p1"));
            string edit = "/admin/page/admin/admin_edit.aspx?editId=" + id;
            Assert.DoesNotContain("=\"p1\"", site.Get(edit));   // the stored password is not written into the page

            site.PostBack(edit, "txtAdminName", name, "ddlRoleId", roleId.ToString(), "txtPassword", "p2", "btnSubmit", "保存");
            site.PostBack(edit, "txtAdminName", name, "ddlRoleId", roleId.ToString(), "txtPassword", "", "btnSubmit", "保存");   // an empty box keeps it
            // Still matches "p2" after the empty submit, on the same id.
            Assert.Equal(id, (int)Site.Sql("SELECT id FROM Sys_Admin WHERE adminName = @n AND password = @p", "@n", name, "@p", EncryPassword.Encrypt("p2")));
            // Filters by name and the new role, so exactly one row is expected.
            var rows = site.List(handler, "adminName", name, "roleId", roleId.ToString(), "sortName", "a.id", "sortOrder", "desc");
            Assert.Equal(1, (int)rows["total"]);
            Assert.Equal(roleName, (string)rows["rows"][0]["roleName"]);
            // The same name under role 1 finds nothing, showing the role was changed.
            Assert.Equal(0, (int)site.List(handler, "adminName", name, "roleId", "1")["total"]);

            // Two further admins give delRange something to delete beside the single del.
            int other1 = NewAdmin(Site.Unique("adm"), "x", 1), other2 = NewAdmin(Site.Unique("adm"), "x", 1);
            Assert.Equal(200, (int)JObject.Parse(site.Post(handler, "act", "del", "id", id.ToString()))["statusCode"]);
            // delRange takes the ids as one comma-separated string.
            Assert.Equal(200, (int)JObject.Parse(site.Post(handler, "act", "delRange", "data", other1 + "," + other2))["statusCode"]);
            Assert.Equal(0, (int)Site.Sql("SELECT COUNT(*) FROM Sys_Admin WHERE id IN (@a, @b, @c)", "@a", id, "@b", other1, "@c", other2));
        }

        [Fact]
        public void RolePermissionsDecideTheMenusOfItsAdministrators()
        {
            string roleName = Site.Unique("角色"), adminName = Site.Unique("adm");
            var site = Site.Browser("/admin/page/role/role_list.aspx");
            // JSON for the hidden field hfd: one parent menu holding AdminMenu with buttons 10 and
            // 40.
            string tree = "[{\"menuSn\":\"" + SystemMenu + "\",\"menuList\":[{\"menuSn\":\"" + AdminMenu + "\",\"buttonIds\":\"10,40\"}]}]";
            Assert.EndsWith("role_list.aspx", Location(site.PostBack("/admin/page/role/role_edit.aspx",
                "txtRoleName", roleName, "txaDescription", "说明", "hfd", tree, "btnSubmit", "保存")));
            // Finding the row by name and description confirms both were saved.
            int roleId = (int)Site.Sql("SELECT id FROM Sys_Role WHERE roleName = @n AND description = N'说明'", "@n", roleName);
            Assert.Equal(1, (int)site.List("/admin/page/ashx/role/role.ashx", "roleName", roleName)["total"]);

            var menus = JObject.Parse(site.Get("/admin/page/ashx/role/role.ashx?act=getPermission&roleId=" + roleId))["body"]["menuPList"];
            // Single fails unless AdminMenu appears exactly once across all parent menus.
            var buttons = menus.SelectMany(p => p["menuList"]).Single(m => (string)m["menuSn"] == AdminMenu)["menuButtonList"];
            // Only buttons 10 and 40 are marked checked, in that order.
            Assert.Equal(new[] { "10", "40" }, buttons.Where(b => (string)b["checkFlag"] == "checked").Select(b => (string)b["buttonId"]));

            NewAdmin(adminName, "p", roleId);
            // Signs in as an admin of the new role, so the main frame shows that role's menus.
            string html = Site.Browser("/", adminName, "p").Get("/admin/page/index.aspx");
            Assert.Contains("/admin/page/admin/admin_list.aspx", html);
            // The role list is not in the tree, so its link must be absent.
            Assert.DoesNotContain("/admin/page/role/role_list.aspx", html);
        }

        [Fact]
        public void RoleNameThatExistsStaysOnThePageWithItsAlert()
        {
            string roleName = Site.Unique("角色");
            Site.Insert("Sys_Role", new { roleName });
            // The name already exists, so the save must not go through.
            var response = Site.Browser("/admin/page/role/role_list.aspx").PostBack("/admin/page/role/role_edit.aspx",
                "txtRoleName", roleName, "txaDescription", "", "hfd", "[]", "btnSubmit", "保存");
            // No redirect: the edit page is returned again.
            Assert.Equal("", Location(response));
            Assert.Contains("权限名称已存在！", Html(response));
            // Still one row with that name, so no duplicate was inserted.
            Assert.Equal(1, (int)Site.Sql("SELECT COUNT(*) FROM Sys_Role WHERE roleName = @n", "@n", roleName));
        }

        [Fact]
        public void AdministratorWithoutListOrDeleteRightIsRefused()
        {
            string adminName = Site.Unique("adm");
            int roleId = Site.Insert("Sys_Role", new { roleName = Site.Unique("角色") });
            Site.Insert("Sys_Permission", new { roleId, menuSn = SystemMenu, menuName = "系统管理", sort = 1 });
            // The role gets the parent menu and the administrator menu with button 10 only.
            Site.Insert("Sys_Permission", new { roleId, menuSn = AdminMenu, menuUrl = "/admin/page/admin/admin_list.aspx", menuName = "管理员管理", sort = 1, parentSn = SystemMenu, buttonIds = "10" });
            // Belongs to role 1, so the refused delete below can be checked against a row that
            // must survive.
            int victim = NewAdmin(Site.Unique("adm"), "p", 1);
            NewAdmin(adminName, "p", roleId);
            var site = Site.Browser("/admin/page/admin/admin_list.aspx", adminName, "p");

            // The role list is not granted, so the page answers with a script back to sign-in.
            string refused = site.Get("/admin/page/role/role_list.aspx");
            Assert.Contains("location.href='../login.aspx'", refused);
            Assert.DoesNotContain("role.ashx", refused);   // nothing of the page follows the refusal
            // The granted page has no such script.
            Assert.DoesNotContain("location.href='../login.aspx'", site.Get("/admin/page/admin/admin_list.aspx"));
            // With only button 10 on this menu, the handler answers del with the
            // StatusCodeEnum.Auth code.
            var result = JObject.Parse(site.Post("/admin/page/ashx/admin/admin.ashx", "act", "del", "id", victim.ToString()));
            Assert.Equal((int)StatusCodeEnum.Auth, (int)result["statusCode"]);
            Assert.Equal(1, (int)Site.Sql("SELECT COUNT(*) FROM Sys_Admin WHERE id = @id", "@id", victim));
        }

        [Fact]
        public void DepartmentsFormATreeWithTheirPermissions()
        {
            // dept_edit stores a department's permissions as Sys_Permission rows with roleId = the department's id
            const string AdminRights = "SELECT COUNT(*) FROM Sys_Permission WHERE roleId = 1";
            // Counted before the department saves and compared at the end, to show they left role
            // 1's permission rows as they were.
            int adminRights = (int)Site.Sql(AdminRights);
            string name = Site.Unique("部门"), child = Site.Unique("部门");
            var site = Site.Browser("/admin/page/dept/dept_list.aspx");
            string tree = "[{\"menuSn\":\"" + SystemMenu + "\",\"menuList\":[{\"menuSn\":\"" + AdminMenu + "\",\"buttonIds\":\"10,20\"}]}]";
            // Departments carry their permission tree in the hidden field hf, not hfd.
            Assert.EndsWith("dept_list.aspx", Location(site.PostBack("/admin/page/dept/dept_edit.aspx", "txtDeptName", name, "txtSort", "1", "hf", tree, "btnSubmit", "保存")));
            int id = (int)Site.Sql("SELECT id FROM Sys_Dept WHERE deptName = @n", "@n", name);
            // A pId in the query makes the new department a child, and the redirect keeps that
            // pId.
            Assert.EndsWith("dept_list.aspx?pId=" + id, Location(site.PostBack("/admin/page/dept/dept_edit.aspx?pId=" + id,
                "txtDeptName", child, "txtSort", "1", "hf", tree, "btnSubmit", "保存")));

            // Here the dept handler's list is a plain JSON array, not a total/rows object.
            var rows = (JArray)site.List("/admin/page/ashx/dept/dept.ashx");
            var sub = rows.Single(r => (string)r["deptName"] == child);
            Assert.Equal(id, (int)sub["pId"]);
            // The child sits one level below its parent, at level 2.
            Assert.Equal(2, (int)sub["deptLevel"]);
            var menus = JObject.Parse(site.Get("/admin/page/ashx/dept/dept.ashx?act=getPermission&deptId=" + (int)sub["id"] + "&pId=" + id))["body"]["menuPList"];
            // Both Single calls require the child's tree to hold exactly the one parent and one
            // child menu that were saved, with the child checked.
            Assert.Equal("checked", (string)menus.Single()["menuList"].Single()["checkFlag"]);
            Assert.Equal(adminRights, (int)Site.Sql(AdminRights));

            // a granted 140 does not tick the 40 of the same menu
            string menuSn = Guid.NewGuid().ToString();
            // The menu offers 10, 40 and 140, so "40" appears as text inside "140".
            Site.Insert("Sys_Menu", new { menuSn, menuName = Site.Unique("菜单"), menuUrl = "/admin/page/x/x_list.aspx", parentSn = SystemMenu, sort = 9, buttonIds = "10,40,140", isShow = 1 });
            int other = Site.Insert("Sys_Dept", new { deptName = Site.Unique("部门"), sort = 1 });
            Site.Insert("Sys_Permission", new { roleId = other, menuSn = SystemMenu, menuName = "系统管理", sort = 1 });
            // The department is granted 10 and 140 only.
            Site.Insert("Sys_Permission", new { roleId = other, menuSn, menuName = "x", sort = 9, parentSn = SystemMenu, buttonIds = "10,140" });
            var buttons = JObject.Parse(site.Get("/admin/page/ashx/dept/dept.ashx?act=getPermission&deptId=" + other + "&pId=0"))["body"]["menuPList"]
                .SelectMany(p => p["menuList"]).Single(m => (string)m["menuSn"] == menuSn)["menuButtonList"];
            // Button 40 stays unchecked even though "10,140" contains the characters 40.
            Assert.Equal(new[] { "10", "140" }, buttons.Where(b => (string)b["checkFlag"] == "checked").Select(b => (string)b["buttonId"]));
        }

        [Fact]
        public void MenusAreAddedWithButtonsUnderAParentEditedAndDeleted()
        {
            string name = Site.Unique("菜单");
            var site = Site.Browser("/admin/page/menu/menu_list.aspx");
            // Index 9 holds the txtSort value; index 5 holds the button ids.
            var fields = new[] { "ddlParentSn", SystemMenu, "txtMenuName", name, "hidButton", "10,30", "txtMenuUrl", "/admin/page/x/x_list.aspx", "txtSort", "9", "ddlIsShow", "1", "btnSubmit", "保存" };
            Assert.EndsWith("menu_list.aspx", Location(site.PostBack("/admin/page/menu/menu_edit.aspx", fields)));
            // The menu handler's list is a plain array; Single expects one match for the unique
            // name.
            var row = site.List("/admin/page/ashx/menu/menu.ashx", "menuName", name).Single();
            Assert.Equal(SystemMenu, (string)row["parentSn"]);
            Assert.Equal("10,30", (string)row["buttonIds"]);
            // The edit page renders the checkbox of a saved button as checked.
            Assert.Contains("value=30 name=\"buttonId\" checked", site.Get("/admin/page/menu/menu_edit.aspx?editId=" + row["id"]));

            // Changes the sort from 9 to 12 and keeps every other field.
            fields[9] = "12";
            site.PostBack("/admin/page/menu/menu_edit.aspx?editId=" + row["id"], fields);
            var edited = site.List("/admin/page/ashx/menu/menu.ashx", "menuName", name).Single();
            Assert.Equal(12, (int)edited["sort"]);
            Assert.Equal((string)row["menuSn"], (string)edited["menuSn"]);   // permissions and children keep pointing at it
            site.Post("/admin/page/ashx/menu/menu.ashx", "act", "del", "id", (string)row["id"]);
            // After the delete the name lists nothing.
            Assert.Empty(site.List("/admin/page/ashx/menu/menu.ashx", "menuName", name));

            // a menu whose buttonIds is "" lists with no button names; a page holds pageSize rows
            Site.Insert("Sys_Menu", new { menuSn = Guid.NewGuid().ToString(), menuName = name, parentSn = SystemMenu, sort = 9, buttonIds = "", isShow = 1 });
            // The earlier row is deleted, so this new menu is the only one with the name.
            Assert.Equal("", (string)site.List("/admin/page/ashx/menu/menu.ashx", "menuName", name).Single()["buttonNames"]);
            // pageSize=1 with an empty name filter gives exactly one row.
            Assert.Single(JArray.Parse(site.Get("/admin/page/ashx/menu/menu.ashx?act=getList&pageNumber=1&pageSize=1&menuName=")));
        }

        [Fact]
        public void OperationLogShowsWritesWithTheirDetails()
        {
            string name = Site.Unique("adm");
            // Created directly, so the handler edit below is the only logged change to it.
            int id = NewAdmin(name, "p", 1);
            var site = Site.Browser("/admin/page/admin/admin_list.aspx");
            // The edit goes through the handler while the referrer is the administrator list,
            // which is recorded as the log's page.
            site.Post("/admin/page/ashx/admin/admin.ashx", "act", "edit", "id", id.ToString(), "adminName", name + "x");

            // Switched before reading the log pages, since requests are judged by the referring
            // page.
            site.Http.DefaultRequestHeaders.Referrer = new Uri(Site.Url + "/admin/page/operLog/operLog_list.aspx");
            // The log page must load rather than send the browser back to sign-in.
            Assert.DoesNotContain("login.aspx", site.Get("/admin/page/operLog/operLog_list.aspx"));
            var log = site.List("/admin/page/ashx/operLog/operLog.ashx", "pageName", "管理员列表页面", "type", "40", "operatorId", "1", "start", "", "end", "")["rows"][0];
            Assert.Equal("admin_list.aspx", (string)log["page"]);
            Assert.Equal("Sys_Admin", (string)log["tableName"]);

            Assert.DoesNotContain("login.aspx", site.Get("/admin/page/operLog/operLogDtl_list.aspx?operLogId=" + log["id"]));
            // Renaming writes a single detail row holding the changed field with its old and new
            // values.
            var detail = site.List("/admin/page/ashx/operLog/operLogDtl.ashx", "operLogId", (string)log["id"])["rows"].Single();
            Assert.Equal("adminName", (string)detail["fieldName"]);
            Assert.Equal(name, (string)detail["oldValue"]);
            Assert.Equal(name + "x", (string)detail["newValue"]);
        }
    }
}
