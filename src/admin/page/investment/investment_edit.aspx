<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.investment.investment_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>招商人员编辑</title>
</head>
<body>
    <form id="investmentForm" runat="server">
        <p>地区 <asp:DropDownList ID="ddlProv" runat="server" /><asp:HiddenField ID="hfdProv" runat="server" />
            <asp:DropDownList ID="ddlCity" runat="server" /><asp:HiddenField ID="hfdCity" runat="server" /></p>
        <p>姓名 <asp:TextBox ID="txtName" runat="server" /></p>
        <p>手机 <asp:TextBox ID="txtPhone" runat="server" /></p>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return check();" />
            <a href="investment_list.aspx">返回</a></p>
    </form>
    <script src="/admin/js/region.js"></script>
    <script>
        Region.init({ prov: 'ddlProv', city: 'ddlCity', first: '--请选择--', hidden: ['hfdProv', 'hfdCity'] });
        function check() {
            var f = function (id) { return document.getElementById(id).value.trim(); };
            if (f('hfdProv') == '' || f('hfdCity') == '') { alert('请选择省和市'); return false; }
            if (f('txtName') == '') { alert('请输入姓名'); return false; }
            return true;
        }
    </script>
</body>
</html>
