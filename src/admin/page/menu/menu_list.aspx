<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.menu.menu_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>菜单管理</title>
</head>
<body>
    <form id="form1" runat="server">
        菜单名称 <asp:TextBox ID="txtMenuName" runat="server" />
        <button onclick="List.load(1); return false;">查询</button>
        <a href="menu_edit.aspx">添加</a>
        <table id="grid" border="1"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        // The handler returns every menu ordered by sort; top menus come first, each followed by its children.
        function tree(rows) {
            var out = [];
            rows.filter(function (r) { return !r.parentSn; }).forEach(function (p) {
                p.level = 0; out.push(p);
                rows.filter(function (r) { return r.parentSn == p.menuSn; }).forEach(function (r) { r.level = 1; out.push(r); });
            });
            rows.forEach(function (r) { if (out.indexOf(r) < 0) { r.level = 1; out.push(r); } });   // filtered out parent
            return out;
        }
        List.init({ url: '/admin/page/ashx/menu/menu.ashx', table: 'grid', pageSize: 1000, parse: tree,
            filters: { menuName: 'txtMenuName' },
            columns: [{ field: 'menuName', title: '菜单名称', formatter: function (v, row) {
                    return (row.level ? '　　' : '') + v.replace(/[&<>"]/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; }); } },
                { field: 'menuUrl', title: '地址' }, { field: 'buttonNames', title: '按钮' },
                { field: 'sort', title: '排序', editable: true }, { field: 'isShow', title: '显示', formatter: function (v) { return v == 2 ? '否' : '是'; } }],
            del: true,
            actions: function (row) { return '<a href="menu_edit.aspx?editId=' + row.id + '">编辑</a>'; } });
    </script>
</body>
</html>
