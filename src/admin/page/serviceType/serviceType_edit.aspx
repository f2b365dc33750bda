<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.serviceType.serviceType_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>服务分类编辑</title>
</head>
<body>
    <form id="serviceTypeForm" runat="server">
        <p>分类名称 <asp:TextBox ID="txtServiceTypeName" runat="server" /></p>
        <p>是否显示 <asp:DropDownList ID="ddlIsView" runat="server">
                <asp:ListItem Value="1" Text="是" />
                <asp:ListItem Value="2" Text="否" />
            </asp:DropDownList></p>
        <p>排序 <asp:TextBox ID="txtSort" runat="server" Text="0" /></p>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click"
                OnClientClick="if (!document.getElementById('txtServiceTypeName').value.trim()) { alert('请输入分类名称'); return false; }" />
            <a href="serviceType_list.aspx">返回</a></p>
    </form>
</body>
</html>
