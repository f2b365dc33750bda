<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.service.service_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>服务管理</title>
    <style>table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: 3px 6px; } img { height: 40px; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            服务分类 <asp:DropDownList ID="ddlServiceTypeId" runat="server" />
            上架 <asp:DropDownList ID="ddlIsShelves" runat="server" />
            名称 <input type="text" id="txtServiceName" onkeydown="if (event.keyCode == 13) { List.load(1); return false; }" />
            <button onclick="List.load(1); return false;">查询</button>
            <a href="service_edit.aspx">添加服务</a>
        </p>
        <table id="grid"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        List.init({
            url: '/admin/page/ashx/service/service.ashx', table: 'grid',
            filters: { serviceName: 'txtServiceName', serviceTypeIdP: 'ddlServiceTypeId', isShelves: 'ddlIsShelves' },
            columns: [{ field: 'id', title: '编号', sortable: true },
                { field: 'serviceName', title: '服务名称', sortable: true, editable: true },
                { field: 'serviceTypeName', title: '服务分类' },
                { field: 'servicePrice', title: '价格', sortable: true },
                { field: 'showSalesVolume', title: '显示销量', sortable: true },
                { field: 'sort', title: '排序', sortable: true },
                { field: 'isShelves', title: '上架', formatter: function (v) { return v == 1 ? '是' : '否'; } },
                { field: 'servicePic', title: '图片', formatter: function (v) { return v ? '<img src="/upload/service/' + encodeURIComponent(v) + '">' : ''; } },
                { field: 'insDateTime', title: '添加时间', sortable: true }],
            actions: function (row) { return '<a href="service_edit.aspx?editId=' + row.id + '">编辑</a>'; },
            del: true, delRange: true
        });
    </script>
</body>
</html>
