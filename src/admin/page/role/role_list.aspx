<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.role.role_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>角色管理</title>
</head>
<body>
    <form id="form1" runat="server">
        角色名称 <asp:TextBox ID="txtRoleName" runat="server" />
        <button onclick="List.load(1); return false;">查询</button>
        <a href="role_edit.aspx">添加</a>
        <table id="grid" border="1"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        List.init({ url: '/admin/page/ashx/role/role.ashx', table: 'grid',
            filters: { roleName: 'txtRoleName' },
            columns: [{ field: 'roleName', title: '角色名称', sortable: true, editable: true }, { field: 'description', title: '描述' }],
            del: true, delRange: true,
            actions: function (row) { return '<a href="role_edit.aspx?editId=' + row.id + '">编辑</a>'; },
            sortName: 'id', sortOrder: 'desc' });
    </script>
</body>
</html>
