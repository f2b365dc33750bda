<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.service.service_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>服务编辑</title>
    <style>img { vertical-align: middle; }</style>
</head>
<body>
    <form id="serviceForm" runat="server">
        <p>服务分类 <asp:DropDownList ID="ddlServiceTypeId" runat="server" /></p>
        <p>服务名称 <asp:TextBox ID="txtServiceName" runat="server" /></p>
        <p>描述<br /><asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Rows="4" Columns="50" /></p>
        <p>价格 <asp:TextBox ID="txtServicePrice" runat="server" /></p>
        <p>初始销量 <asp:TextBox ID="txtInitSalesVolume" runat="server" Text="0" /></p>
        <p>实际销量 <asp:TextBox ID="txtSalesVolume" runat="server" Text="0" /></p>
        <p>显示销量 <asp:TextBox ID="txtShowSalesVolume" runat="server" Text="0" /></p>
        <p>排序 <asp:TextBox ID="txtSort" runat="server" Text="0" /></p>
        <p>是否上架 <asp:DropDownList ID="ddlIsShelves" runat="server" /></p>
        <div>服务图片 <asp:HiddenField ID="hfdservicePic" runat="server" /></div>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return check();" />
            <a href="service_list.aspx">返回</a></p>
    </form>
    <script src="/admin/js/upload.js"></script>
    <script>
        Upload.bind('hfdservicePic', 'service');
        function check() {
            var f = function (id) { return document.getElementById(id).value.trim(); };
            if (f('ddlServiceTypeId') == '0') { alert('请选择服务分类'); return false; }
            if (f('txtServiceName') == '') { alert('请输入服务名称'); return false; }
            if (isNaN(parseFloat(f('txtServicePrice')))) { alert('请输入价格'); return false; }
            return true;
        }
    </script>
</body>
</html>
