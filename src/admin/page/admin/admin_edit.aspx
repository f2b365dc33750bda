<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.admin.admin_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>管理员编辑</title>
</head>
<body>
    <form id="adminForm" runat="server">
        <p>名称 <asp:TextBox ID="txtAdminName" runat="server" /></p>
        <p>角色 <asp:DropDownList ID="ddlRoleId" runat="server" /></p>
        <p>密码 <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return check();" />
            <a href="admin_list.aspx">返回</a></p>
    </form>
    <script>
        function check() {
            var v = function (id) { return document.getElementById(id).value.trim(); };
            var adding = (new URLSearchParams(location.search).get('editId') || '0') == '0';   // editing keeps the password when the box is left empty
            if (!v('txtAdminName') || (adding && !v('txtPassword'))) { alert('请填写名称和密码'); return false; }
            if (v('ddlRoleId') == '0') { alert('请选择角色'); return false; }
            return true;
        }
    </script>
</body>
</html>
