<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.admin.admin_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>管理员管理</title>
</head>
<body>
    <form id="form1" runat="server">
        名称 <asp:TextBox ID="txtAdminName" runat="server" />
        角色 <asp:DropDownList ID="ddlRoleId" runat="server" />
        <button onclick="List.load(1); return false;">查询</button>
        <a href="admin_edit.aspx">添加</a>
        <table id="grid" border="1"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        List.init({ url: '/admin/page/ashx/admin/admin.ashx', table: 'grid',
            filters: { adminName: 'txtAdminName', roleId: 'ddlRoleId' },
            columns: [{ field: 'adminName', title: '名称', sortable: true, editable: true }, { field: 'roleName', title: '角色' }],
            del: true, delRange: true,
            actions: function (row) { return '<a href="admin_edit.aspx?editId=' + row.id + '">编辑</a>'; },
            sortName: 'a.id', sortOrder: 'desc' });
    </script>
</body>
</html>
