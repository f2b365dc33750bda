<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.operLog.operLog_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>操作日志</title>
</head>
<body>
    <form id="form1" runat="server">
        页面 <asp:TextBox ID="txtpageName" runat="server" />
        操作 <asp:DropDownList ID="ddlOperatorType" runat="server" />
        操作人 <asp:DropDownList ID="ddlOperator" runat="server" />
        日期 <input type="date" id="start" /> 至 <input type="date" id="end" />
        <button onclick="List.load(1); return false;">查询</button>
        <table id="grid" border="1"></table>
    </form>
    <script src="/admin/js/list.js"></script>
    <script>
        // OperatorType has several names per code: keep the first option of each code
        var ops = document.getElementById('ddlOperatorType'), seen = {};
        Array.prototype.slice.call(ops.options).forEach(function (o) { if (seen[o.value]) ops.removeChild(o); else seen[o.value] = 1; });
        List.init({ url: '/admin/page/ashx/operLog/operLog.ashx', table: 'grid',
            filters: { pageName: 'txtpageName', type: 'ddlOperatorType', operatorId: 'ddlOperator', start: 'start', end: 'end' },
            columns: [{ field: 'adminName', title: '操作人' }, { field: 'pageName', title: '页面' }, { field: 'page', title: '文件' },
                { field: 'tableName', title: '表' }, { field: 'operatorTypeName', title: '操作' }, { field: 'operatorDateTime', title: '时间' }],
            actions: function (row) { return '<a href="operLogDtl_list.aspx?operLogId=' + row.id + '">详情</a>'; } });
    </script>
</body>
</html>
