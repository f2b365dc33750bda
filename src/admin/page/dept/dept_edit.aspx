<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.dept.dept_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>部门编辑</title>
</head>
<body>
    <form id="deptForm" runat="server">
        <p>上级部门 <asp:TextBox ID="txtPName" runat="server" ReadOnly="true" /></p>
        <p>部门名称 <asp:TextBox ID="txtDeptName" runat="server" /></p>
        <p>排序 <asp:TextBox ID="txtSort" runat="server" /></p>
        <div>权限</div>
        <div id="tree"></div>
        <asp:HiddenField ID="hf" runat="server" />
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return check();" />
            <a href="dept_list.aspx">返回</a></p>
    </form>
    <script src="/admin/js/permTree.js"></script>
    <script>
        var q = new URLSearchParams(location.search);
        PermTree.load('/admin/page/ashx/dept/dept.ashx?act=getPermission&deptId=' + (q.get('editId') || 0) + '&pId=' + (q.get('pId') || 0), 'tree', 'hf');
        function check() {
            if (!document.getElementById('txtDeptName').value.trim()) { alert('请输入部门名称'); return false; }
            if (!/^\d+$/.test(document.getElementById('txtSort').value.trim())) { alert('排序请输入数字'); return false; }
            PermTree.sync();
            return true;
        }
    </script>
</body>
</html>
