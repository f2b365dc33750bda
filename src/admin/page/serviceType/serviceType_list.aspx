<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.serviceType.serviceType_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>服务分类</title>
    <style>table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: 3px 6px; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            是否显示 <asp:DropDownList ID="ddlIsView" runat="server">
                <asp:ListItem Value="0" Text="--全部--" />
                <asp:ListItem Value="1" Text="是" />
                <asp:ListItem Value="2" Text="否" />
            </asp:DropDownList>
            名称 <input type="text" id="txtServiceTypeName" onkeydown="if (event.keyCode == 13) { List.load(1); return false; }" />
            <button onclick="List.load(1); return false;">查询</button>
            <a href="serviceType_edit.aspx">添加服务分类</a>
        </p>
        <table id="grid"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        List.init({
            url: '/admin/page/ashx/serviceType/serviceType.ashx', table: 'grid',
            filters: { serviceTypeName: 'txtServiceTypeName', isView: 'ddlIsView' },
            columns: [{ field: 'id', title: '编号', sortable: true },
                { field: 'serviceTypeName', title: '分类名称', sortable: true, editable: true },
                { field: 'sort', title: '排序', sortable: true },
                { field: 'isView', title: '显示', formatter: function (v) { return v == 1 ? '是' : '否'; } }],
            actions: function (row) { return '<a href="serviceType_edit.aspx?editId=' + row.id + '">编辑</a>'; },
            del: true, delRange: true
        });
    </script>
</body>
</html>
