<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.dept.dept_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>部门管理</title>
</head>
<body>
    <form id="form1" runat="server">
        <a href="dept_edit.aspx">添加部门</a>
        <table id="grid" border="1"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        // The handler returns every department; the tree order (parents first, children indented) is built here.
        function tree(rows) {
            var out = [];
            (function add(pId, level) {
                rows.filter(function (r) { return (r.pId || 0) == pId; })
                    .sort(function (a, b) { return (a.sort || 0) - (b.sort || 0); })
                    .forEach(function (r) { r.level = level; out.push(r); add(r.id, level + 1); });
            })(0, 0);
            rows.forEach(function (r) { if (out.indexOf(r) < 0) { r.level = 0; out.push(r); } });   // parent deleted
            return out;
        }
        List.init({ url: '/admin/page/ashx/dept/dept.ashx', table: 'grid', pageSize: 1000, parse: tree,
            columns: [{ field: 'deptName', title: '部门名称', formatter: function (v, row) {
                return new Array(row.level + 1).join('　　') + v.replace(/[&<>"]/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; }); } },
                { field: 'deptLevel', title: '级别' }, { field: 'sort', title: '排序' }],
            del: true, delRange: true,
            actions: function (row) {
                return '<a href="dept_edit.aspx?pId=' + row.id + '">添加下级</a> <a href="dept_edit.aspx?editId=' + row.id + '&pId=' + (row.pId || 0) + '">编辑</a>';
            } });
    </script>
</body>
</html>
