<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.feedBack.feedBack_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>客户反馈</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            姓名 <asp:TextBox ID="txtName" runat="server" />
            反馈时间 <asp:TextBox ID="start" runat="server" TextMode="Date" type="date" /> 至 <asp:TextBox ID="end" runat="server" TextMode="Date" type="date" />
            <button onclick="List.load(1); return false;">查询</button>
            <asp:Button ID="btnExcel" runat="server" Text="导出Excel" OnClick="btnExcel_Click" />
        </p>
        <table id="grid" border="1" cellspacing="0" cellpadding="4"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        List.init({
            url: '/admin/page/ashx/feedBack/feedBack.ashx', table: 'grid',
            filters: { name: 'txtName', start: 'start', end: 'end' },
            columns: [{ field: 'content', title: '反馈内容' }, { field: 'name', title: '姓名', sortable: true },
                { field: 'phone', title: '手机号码' }, { field: 'insDateTime', title: '反馈时间', sortable: true }],
            sortName: 'id', sortOrder: 'desc', pageSize: 10
        });
    </script>
</body>
</html>
