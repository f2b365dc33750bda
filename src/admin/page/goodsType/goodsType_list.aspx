<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.goodsType.goodsType_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>商品分类</title>
    <style>table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: 3px 6px; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <p><a href="goodsType_edit.aspx">添加一级分类</a></p>
        <table id="grid"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        // The handler returns every live category; each parent is followed by its children (by sort, highest first).
        function tree(rows) {
            var out = [];
            (function add(pId, level) {
                rows.filter(function (r) { return (r.pId || 0) == pId; })
                    .sort(function (a, b) { return (b.sort || 0) - (a.sort || 0); })
                    .forEach(function (r) { r.level = level; out.push(r); add(r.id, level + 1); });
            })(0, 0);
            rows.forEach(function (r) { if (out.indexOf(r) < 0) { r.level = 1; out.push(r); } });   // parent deleted
            return out;
        }
        List.init({ url: '/admin/page/ashx/goodsType/goodsType.ashx', table: 'grid', pageSize: 1000, parse: tree,
            columns: [{ field: 'id', title: '编号' },
                { field: 'goodsTypeName', title: '分类名称', formatter: function (v, row) {
                    return new Array(row.level + 1).join('　　') + (row.level ? '└ ' : '') + String(v).replace(/[&<>"]/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; }); } },
                { field: 'goodsTypeLevel', title: '级别' }, { field: 'sort', title: '排序' },
                { field: 'isView', title: '显示', formatter: function (v) { return v == 1 ? '是' : '否'; } }],
            del: true,
            actions: function (row) {
                return (row.goodsTypeLevel == 1 ? '<a href="goodsType_edit.aspx?pId=' + row.id + '">添加子分类</a> ' : '') +
                    '<a href="goodsType_edit.aspx?editId=' + row.id + '&pId=' + (row.pId || 0) + '">编辑</a>';
            } });
    </script>
</body>
</html>
