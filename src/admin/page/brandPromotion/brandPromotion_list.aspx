<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.brandPromotion.brandPromotion_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>品牌推广</title>
    <style>table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: 3px 6px; } img { height: 40px; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            标题 <input type="text" id="txtTitle" onkeydown="if (event.keyCode == 13) { List.load(1); return false; }" />
            <button onclick="List.load(1); return false;">查询</button>
            <a href="brandPromotion_edit.aspx">添加品牌推广</a>
        </p>
        <table id="grid"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        function pics(v) {
            return (v || '').split('|').filter(function (n) { return n; }).map(function (n) { return '<img src="/upload/brandPromotion/' + encodeURIComponent(n) + '">'; }).join(' ');
        }
        List.init({
            url: '/admin/page/ashx/brandPromotion/brandPromotion.ashx', table: 'grid',
            filters: { title: 'txtTitle' },
            columns: [{ field: 'id', title: '编号', sortable: true },
                { field: 'title', title: '标题', sortable: true, editable: true },
                { field: 'pics1', title: '图片一', formatter: pics },
                { field: 'video', title: '视频', formatter: function (v) { return v ? '<a target="_blank" href="/upload/brandPromotion/' + encodeURIComponent(v) + '">' + v.replace(/[&<>"]/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; }) + '</a>' : ''; } },
                { field: 'pics2', title: '图片二', formatter: pics },
                { field: 'insDateTime', title: '添加时间', sortable: true }],
            actions: function (row) { return '<a href="brandPromotion_edit.aspx?editId=' + row.id + '">编辑</a>'; },
            del: true, delRange: true
        });
    </script>
</body>
</html>
