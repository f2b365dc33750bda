<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.BasePage" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Model" %>
<script runat="server">
    // The signed-in administrator's menus: his role's permission rows joined to Sys_Menu, hidden menus (isShow 2) left out.
    List<Sys_Menu> menus;
    protected List<Sys_Menu> Menus(string parentSn)
    {
        if (menus == null)
        {
            int roleId = sessionModel.roleId;
            List<string> sns = db.Sys_Permission.Where(p => p.roleId == roleId).Select(p => p.menuSn).ToList();
            menus = db.Sys_Menu.Where(m => sns.Contains(m.menuSn) && (m.isShow == null || m.isShow != (int)Common.Define.Configure.YesOrNo.否)).OrderBy(m => m.sort).ToList();
        }
        return menus.Where(m => m.parentSn == parentSn).ToList();
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>后台管理系统</title>
    <style>
        body { margin: 0; font-size: 14px; }
        #top { height: 40px; line-height: 40px; padding: 0 12px; background: #eee; }
        #top span { float: right; }
        #nav { position: absolute; top: 40px; bottom: 0; left: 0; width: 180px; overflow: auto; border-right: 1px solid #ccc; }
        #nav ul { padding-left: 20px; }
        #main { position: absolute; top: 40px; bottom: 0; left: 181px; right: 0; width: calc(100% - 181px); height: calc(100% - 40px); border: 0; }
    </style>
</head>
<body>
    <div id="top">后台管理系统
        <span><%= HttpUtility.HtmlEncode(sessionModel.adminName) %> |
            <a href="admin/modify_password.aspx" target="main">修改密码</a> |
            <a href="javascript:logout()">退出</a></span>
    </div>
    <div id="nav">
        <ul>
            <li><a href="welcome.aspx" target="main">首页</a></li>
            <% foreach (Sys_Menu group in Menus(null)) { var items = Menus(group.menuSn); if (items.Count == 0) continue; %>
            <li><%= HttpUtility.HtmlEncode(group.menuName) %>
                <ul>
                    <% foreach (Sys_Menu item in items) { %>
                    <li><a href="<%= HttpUtility.HtmlAttributeEncode(item.menuUrl) %>" target="main"><%= HttpUtility.HtmlEncode(item.menuName) %></a></li>
                    <% } %>
                </ul>
            </li>
            <% } %>
        </ul>
    </div>
    <iframe id="main" name="main" src="welcome.aspx"></iframe>
    <script>
        function logout() {
            if (!confirm('确定退出吗？')) return;
            var x = new XMLHttpRequest();
            x.open('POST', '/admin/page/ashx/admin/admin.ashx');
            x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            x.onloadend = function () { top.location = '/admin/page/login.aspx'; };
            x.send('act=loginOut');
        }
    </script>
</body>
</html>
