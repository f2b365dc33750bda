<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.joinApply.joinApply_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>加盟申请</title>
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
        // act=edit needs the row's name with every change (the handler reads it for its duplicate check)
        var rows = {};
        function cell(field) {
            return function (v, r) {
                rows[r.id] = r;
                return '<input value="' + (v == null ? '' : String(v).replace(/&/g, '&amp;').replace(/"/g, '&quot;')) +
                    '" onchange="save(' + r.id + ',\'' + field + '\',this.value)">';
            };
        }
        function save(id, field, value) { var p = { act: 'edit', id: id, name: rows[id].name }; p[field] = value; List.action(p); }
        List.init({
            url: '/admin/page/ashx/joinApply/joinApply.ashx', table: 'grid',
            filters: { name: 'txtName', prov: 'ddlProv', city: 'ddlCity', area: 'ddlArea', start: 'start', end: 'end' },
            columns: [{ field: 'name', title: '姓名', sortable: true, formatter: cell('name') }, { field: 'phone', title: '手机号码', formatter: cell('phone') },
                { field: 'prov', title: '省', formatter: cell('prov') }, { field: 'city', title: '市', formatter: cell('city') },
                { field: 'area', title: '区', formatter: cell('area') }, { field: 'address', title: '详细地址', formatter: cell('address') },
                { field: 'insDateTime', title: '申请时间', sortable: true }],
            del: true, delRange: true,
            sortName: 'id', sortOrder: 'desc', pageSize: 10
        });
    </script>
</body>
</html>
