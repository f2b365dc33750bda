<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.serviceOrder.serviceOrder_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>服务订单</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            订单编号 <asp:TextBox ID="txtOrderNO" runat="server" />
            姓名 <asp:TextBox ID="txtName" runat="server" />
            门店 <asp:DropDownList ID="ddlShopId" runat="server" />
            订单状态 <asp:DropDownList ID="ddlOrderState" runat="server" />
            下单时间 <asp:TextBox ID="start" runat="server" TextMode="Date" type="date" /> 至 <asp:TextBox ID="end" runat="server" TextMode="Date" type="date" />
            <button onclick="List.load(1); return false;">查询</button>
            <asp:Button ID="btnExcel" runat="server" Text="导出Excel" OnClick="btnExcel_Click" />
        </p>
        <table id="grid" border="1" cellspacing="0" cellpadding="4"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        function act(name, text, id) { if (confirm('确定' + text + '吗？')) List.action({ act: name, id: id }); }
        List.init({
            url: '/admin/page/ashx/serviceOrder/serviceOrder.ashx', table: 'grid',
            filters: { OrderNO: 'txtOrderNO', name: 'txtName', shopId: 'ddlShopId', orderState: 'ddlOrderState', start: 'start', end: 'end' },
            columns: [{ field: 'orderNO', title: '订单编号' }, { field: 'shopName', title: '门店' }, { field: 'orderStateName', title: '订单状态' },
                { field: 'name', title: '姓名' }, { field: 'phone', title: '手机号' }, { field: 'totalPrice', title: '总价' },
                { field: 'remark', title: '备注' }, { field: 'insDateTime', title: '创建时间' }, { field: 'shopDateTime', title: '到店时间' },
                { field: 'jieshuDateTime', title: '结束服务时间' }, { field: 'cancelDateTime', title: '取消时间' },
                { field: 'score', title: '评分' }, { field: 'evaluationContent', title: '评价内容' }],
            actions: function (r) {
                return '<a href="orderItem_list.aspx?orderId=' + r.id + '">明细</a> ' +
                    '<a href="javascript:act(\'daodian\',\'到店\',' + r.id + ')">到店</a> ' +
                    '<a href="javascript:act(\'jieshu\',\'结束服务\',' + r.id + ')">结束</a> ' +
                    '<a href="javascript:act(\'cancel\',\'取消订单\',' + r.id + ')">取消</a>';
            },
            pageSize: 10
        });
    </script>
</body>
</html>
