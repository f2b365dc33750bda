<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.shop.shop_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>门店管理</title>
    <style>table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: 3px 6px; } img { height: 40px; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            是否显示 <asp:DropDownList ID="ddlIsView" runat="server">
                <asp:ListItem Value="0" Text="--全部--" />
                <asp:ListItem Value="1" Text="是" />
                <asp:ListItem Value="2" Text="否" />
            </asp:DropDownList>
            地区 <asp:DropDownList ID="ddlProv" runat="server" /> <asp:DropDownList ID="ddlCity" runat="server" /> <asp:DropDownList ID="ddlArea" runat="server" />
            门店名称 <input type="text" id="txtShopName" onkeydown="if (event.keyCode == 13) { List.load(1); return false; }" />
            <button onclick="List.load(1); return false;">查询</button>
            <a href="shop_edit.aspx">添加门店</a>
        </p>
        <table id="grid"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script src="/admin/js/region.js"></script>
    <script>
        function esc(v) { return v == null ? '' : String(v).replace(/[&<>"]/g, function (c) { return '&#' + c.charCodeAt(0) + ';'; }); }
        Region.init({ prov: 'ddlProv', city: 'ddlCity', area: 'ddlArea' });
        List.init({
            url: '/admin/page/ashx/shop/shop.ashx', table: 'grid',
            filters: { shopName: 'txtShopName', isView: 'ddlIsView', prov: 'ddlProv', city: 'ddlCity', area: 'ddlArea' },
            columns: [{ field: 'id', title: '编号', sortable: true },
                { field: 'shopName', title: '门店名称', sortable: true, editable: true },
                { field: 'phone', title: '手机' }, { field: 'tel', title: '电话' },
                { field: 'businessDateTime', title: '营业时间' },
                { field: 'prov', title: '地区', formatter: function (v, row) { return esc([row.prov, row.city, row.area].join(' ')); } },
                { field: 'address', title: '地址' },
                { field: 'isService', title: '服务', formatter: function (v) { return v == 1 ? '是' : '否'; } },
                { field: 'isView', title: '显示', formatter: function (v) { return v == 1 ? '是' : '否'; } },
                { field: 'logo', title: 'Logo', formatter: function (v) { return v ? '<img src="/upload/shop/' + encodeURIComponent(v) + '">' : ''; } },
                { field: 'insDateTime', title: '添加时间', sortable: true }],
            actions: function (row) { return '<a href="shop_edit.aspx?editId=' + row.id + '">编辑</a>'; },
            del: true, delRange: true
        });
    </script>
</body>
</html>
