<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.serviceOrder.orderItem_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>订单明细</title>
</head>
<body>
    <form id="form1" runat="server">
        <p><a href="serviceOrder_list.aspx">返回服务订单</a>（待接受的订单可修改数量、单价或删除订单项）</p>
        <input type="hidden" id="orderId" />
        <table id="grid" border="1" cellspacing="0" cellpadding="4"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        document.getElementById('orderId').value = (/[?&]orderId=(\d+)/.exec(location.search) || [0, ''])[1];
        List.init({
            url: '/admin/page/ashx/serviceOrder/orderItem.ashx', table: 'grid',
            filters: { orderId: 'orderId' },
            columns: [{ field: 'serviceName', title: '服务' }, { field: 'num', title: '数量', editable: true },
                { field: 'servicePrice', title: '单价', editable: true }],
            del: true,
            pageSize: 10
        });
    </script>
</body>
</html>
