<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.role.role_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>角色编辑</title>
</head>
<body>
    <form id="roleForm" runat="server">
        <p>角色名称 <asp:TextBox ID="txtRoleName" runat="server" /></p>
        <p>描述 <textarea id="txaDescription" runat="server" rows="3" cols="40"></textarea></p>
        <div>权限</div>
        <div id="tree"></div>
        <asp:HiddenField ID="hfd" runat="server" />
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return check();" />
            <a href="role_list.aspx">返回</a></p>
    </form>
    <script src="/admin/js/permTree.js"></script>
    <script>
        PermTree.load('/admin/page/ashx/role/role.ashx?act=getPermission&roleId=' + (new URLSearchParams(location.search).get('editId') || 0), 'tree', 'hfd');
        function check() {
            if (!document.getElementById('txtRoleName').value.trim()) { alert('请输入角色名称'); return false; }
            PermTree.sync();
            return true;
        }
    </script>
</body>
</html>
