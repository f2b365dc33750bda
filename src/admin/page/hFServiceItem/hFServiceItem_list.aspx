<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.hFServiceItem.hFServiceItem_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>婚房预约项</title>
    <style>table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: 3px 6px; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            名称 <input type="text" id="txtName" onkeydown="if (event.keyCode == 13) { List.load(1); return false; }" />
            <button onclick="List.load(1); return false;">查询</button>
            <a href="hFServiceItem_edit.aspx">添加服务项</a>
        </p>
        <table id="grid"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        List.init({
            url: '/admin/page/ashx/hFServiceItem/hFServiceItem.ashx', table: 'grid',
            filters: { name: 'txtName' },
            columns: [{ field: 'id', title: '编号', sortable: true },
                { field: 'name', title: '服务项名称', sortable: true, editable: true },
                { field: 'sort', title: '排序', sortable: true },
                { field: 'isView', title: '显示', formatter: function (v) { return v == 1 ? '是' : '否'; } }],
            actions: function (row) { return '<a href="hFServiceItem_edit.aspx?editId=' + row.id + '">编辑</a>'; },
            del: true, delRange: true
        });
    </script>
</body>
</html>
