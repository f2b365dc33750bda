<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.goods.goods_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>商品列表</title>
    <style>table { border-collapse: collapse; } td, th { border: 1px solid #ccc; padding: 3px 6px; } img { height: 40px; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <p>
            <asp:UpdatePanel ID="UpdatePanel1" runat="server" RenderMode="Inline">
                <ContentTemplate>
                    分类 <asp:DropDownList ID="ddlTypeId" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlTypeId_SelectedIndexChanged" />
                    子分类 <asp:DropDownList ID="ddlSubTypeId" runat="server" />
                </ContentTemplate>
            </asp:UpdatePanel>
            上架 <asp:DropDownList ID="ddlIsShelves" runat="server" />
            名称 <input type="text" id="txtGoodsName" onkeydown="if (event.keyCode == 13) { List.load(1); return false; }" />
            <button onclick="List.load(1); return false;">查询</button>
            <button onclick="location.href = 'goods_edit.aspx?' + filterQuery(); return false;">添加商品</button>
        </p>
        <table id="grid"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        function filterQuery() {
            return 'typeIdP=' + document.getElementById('ddlTypeId').value + '&subTypeIdP=' + document.getElementById('ddlSubTypeId').value;
        }
        function pics(v) {
            return (v || '').split('|').filter(function (n) { return n; }).map(function (n) { return '<img src="/upload/goods/' + encodeURIComponent(n) + '">'; }).join(' ');
        }
        List.init({
            url: '/admin/page/ashx/goods/goods.ashx', table: 'grid',
            filters: { goodsName: 'txtGoodsName', typeId: 'ddlTypeId', subTypeId: 'ddlSubTypeId', isShelves: 'ddlIsShelves' },
            columns: [{ field: 'id', title: '编号', sortable: true },
                { field: 'goodsName', title: '商品名称', sortable: true, editable: true },
                { field: 'typeName', title: '分类' }, { field: 'subTypeName', title: '子分类' },
                { field: 'goodsPrice', title: '价格', sortable: true }, { field: 'sort', title: '排序', sortable: true },
                { field: 'isShelvesName', title: '上架' },
                { field: 'goodsBanner', title: '轮播图', formatter: pics },
                { field: 'qrCode', title: '二维码', formatter: pics },
                { field: 'insDateTime', title: '添加时间', sortable: true }],
            actions: function (row) { return '<a href="goods_edit.aspx?editId=' + row.id + '&' + filterQuery() + '">编辑</a>'; },
            del: true, delRange: true, sortName: 'id', sortOrder: 'desc', pageSize: 10
        });
    </script>
</body>
</html>
