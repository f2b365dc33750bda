<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.investment.investment_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>招商人员</title>
    <style>table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: 3px 6px; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            地区 <asp:DropDownList ID="ddlProv" runat="server" /> <asp:DropDownList ID="ddlCity" runat="server" />
            姓名 <input type="text" id="txtName" onkeydown="if (event.keyCode == 13) { List.load(1); return false; }" />
            <button onclick="List.load(1); return false;">查询</button>
            <a href="investment_edit.aspx">添加招商人员</a>
        </p>
        <table id="grid"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script src="/admin/js/region.js"></script>
    <script>
        Region.init({ prov: 'ddlProv', city: 'ddlCity' });
        List.init({
            url: '/admin/page/ashx/investment/investment.ashx', table: 'grid',
            filters: { name: 'txtName', prov: 'ddlProv', city: 'ddlCity' },
            columns: [{ field: 'id', title: '编号', sortable: true },
                { field: 'name', title: '姓名', sortable: true, editable: true },
                { field: 'phone', title: '手机' }, { field: 'prov', title: '省' }, { field: 'city', title: '市' }],
            actions: function (row) { return '<a href="investment_edit.aspx?editId=' + row.id + '">编辑</a>'; },
            del: true, delRange: true
        });
    </script>
</body>
</html>
