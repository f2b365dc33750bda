<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.admin.modify_password" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>修改密码</title>
</head>
<body>
    <form id="modifyPasswordForm" runat="server">
        <p>旧密码 <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
        <p>新密码 <asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" /></p>
        <p>确认新密码 <asp:TextBox ID="txtNewPasswordConfirm" runat="server" TextMode="Password" /></p>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return check();" /></p>
    </form>
    <script>
        function check() {
            var n = document.getElementById('txtNewPassword').value;
            if (!n) { alert('请输入新密码'); return false; }
            if (n != document.getElementById('txtNewPasswordConfirm').value) { alert('两次输入的新密码不一致'); return false; }
            return true;
        }
    </script>
</body>
</html>
