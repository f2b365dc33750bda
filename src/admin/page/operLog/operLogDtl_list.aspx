<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.operLog.operLogDtl_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>操作日志明细</title>
</head>
<body>
    <form id="form1" runat="server">
        <a href="operLog_list.aspx">返回</a>
        <input type="hidden" id="operLogId" />
        <table id="grid" border="1"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        document.getElementById('operLogId').value = new URLSearchParams(location.search).get('operLogId') || '';
        List.init({ url: '/admin/page/ashx/operLog/operLogDtl.ashx', table: 'grid', filters: { operLogId: 'operLogId' },
            columns: [{ field: 'fieldName', title: '字段' }, { field: 'oldValue', title: '原值' }, { field: 'newValue', title: '新值' }] });
    </script>
</body>
</html>
