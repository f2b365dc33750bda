<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.menu.menu_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>菜单编辑</title>
</head>
<body>
    <form id="menuForm" runat="server">
        <p>上级菜单 <asp:DropDownList ID="ddlParentSn" runat="server" /></p>
        <p>菜单名称 <asp:TextBox ID="txtMenuName" runat="server" /></p>
        <p>按钮 <%= getCheckbox() %><input type="hidden" id="hidButton" runat="server" /></p>
        <p>地址 <asp:TextBox ID="txtMenuUrl" runat="server" Columns="50" /></p>
        <p>排序 <asp:TextBox ID="txtSort" runat="server" /></p>
        <p>是否显示 <asp:DropDownList ID="ddlIsShow" runat="server" /></p>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return check();" />
            <a href="menu_list.aspx">返回</a></p>
    </form>
    <script>
        // OperatorType has several names per code (列表/查看/GetList/Query...): keep one checkbox per code
        var seen = {};
        Array.prototype.slice.call(document.getElementsByName('buttonId')).forEach(function (c) {
            if (seen[c.value]) { c.parentNode.removeChild(c.nextSibling); c.parentNode.removeChild(c); } else seen[c.value] = 1;
        });
        function check() {
            if (!document.getElementById('txtMenuName').value.trim()) { alert('请输入菜单名称'); return false; }
            if (!/^\d+$/.test(document.getElementById('txtSort').value.trim())) { alert('排序请输入数字'); return false; }
            if (document.getElementById('ddlIsShow').value == '0') { alert('请选择是否显示'); return false; }
            var ids = [];
            document.getElementsByName('buttonId').forEach(function (c) { if (c.checked) ids.push(c.value); });
            document.getElementById('hidButton').value = ids.join(',');
            return true;
        }
    </script>
</body>
</html>
