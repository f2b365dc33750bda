<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.login" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>后台登录</title>
    <script>if (top !== self) { top.location = location.href; }</script>
</head>
<body>
    <form id="loginForm" runat="server">
        <h2>后台管理系统</h2>
        <p><label>用户名 <asp:TextBox ID="txtName" runat="server" /></label></p>
        <p><label>密码 <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label></p>
        <p><label><asp:CheckBox ID="chkRememberMe" runat="server" /> 记住我</label>
            <input type="hidden" id="rememberMe" runat="server" /></p>
        <p><asp:Button ID="btnSubmit" runat="server" Text="登录" OnClick="btnSubmit_Click" /></p>
    </form>
    <script>
        document.getElementById('loginForm').onsubmit = function () {
            document.getElementById('rememberMe').value = document.getElementById('chkRememberMe').checked ? '1' : '0';
        };
    </script>
</body>
</html>
