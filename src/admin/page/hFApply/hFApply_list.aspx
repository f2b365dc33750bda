<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.hFApply.hFApply_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>婚房定制申请</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            姓名 <asp:TextBox ID="txtName" runat="server" />
            地区 <asp:DropDownList ID="ddlProv" runat="server" /> <asp:DropDownList ID="ddlCity" runat="server" /> <asp:DropDownList ID="ddlArea" runat="server" />
            申请时间 <asp:TextBox ID="start" runat="server" TextMode="Date" type="date" /> 至 <asp:TextBox ID="end" runat="server" TextMode="Date" type="date" />
            <button onclick="List.load(1); return false;">查询</button>
            <asp:Button ID="btnExcel" runat="server" Text="导出Excel" OnClick="btnExcel_Click" />
        </p>
        <table id="grid" border="1" cellspacing="0" cellpadding="4"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script src="/admin/js/region.js"></script>
    <script>
        Region.init({ prov: 'ddlProv', city: 'ddlCity', area: 'ddlArea' });
        List.init({
            url: '/admin/page/ashx/hFApply/hFApply.ashx', table: 'grid',
            filters: { name: 'txtName', prov: 'ddlProv', city: 'ddlCity', area: 'ddlArea', start: 'start', end: 'end' },
            columns: [{ field: 'name', title: '姓名', sortable: true }, { field: 'phone', title: '手机号码' },
                { field: 'serviceNames', title: '婚房服务' }, { field: 'prov', title: '省' }, { field: 'city', title: '市' },
                { field: 'area', title: '区' }, { field: 'address', title: '详细地址' }, { field: 'insDateTime', title: '申请时间', sortable: true }],
            sortName: 'id', sortOrder: 'desc', pageSize: 10
        });
    </script>
</body>
</html>
