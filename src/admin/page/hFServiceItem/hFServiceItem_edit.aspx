<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.hFServiceItem.hFServiceItem_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>婚房预约项编辑</title>
</head>
<body>
    <form id="hFServiceItemForm" runat="server">
        <p>服务项名称 <asp:TextBox ID="txtName" runat="server" /></p>
        <p>是否显示 <asp:DropDownList ID="ddlIsView" runat="server">
                <asp:ListItem Value="1" Text="是" />
                <asp:ListItem Value="2" Text="否" />
            </asp:DropDownList></p>
        <p>排序 <asp:TextBox ID="txtSort" runat="server" Text="0" /></p>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click"
                OnClientClick="if (!document.getElementById('txtName').value.trim()) { alert('请输入服务项名称'); return false; }" />
            <a href="hFServiceItem_list.aspx">返回</a></p>
    </form>
</body>
</html>
