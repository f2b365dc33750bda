<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.baseSet.baseSet_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>基础设置</title>
    <style>img { vertical-align: middle; }</style>
</head>
<body>
    <form id="baseSetForm" runat="server">
        <p>订单自动取消天数 <asp:TextBox ID="txtCancelDays" runat="server" /></p>
        <p>自动取货天数 <asp:TextBox ID="txtPickDays" runat="server" /></p>
        <p>自动评价天数 <asp:TextBox ID="txtEvaluateDays" runat="server" /></p>
        <div>冠军图片 <asp:HiddenField ID="hfdguanjunPic" runat="server" /></div>
        <div>亚军图片 <asp:HiddenField ID="hfdyajunPic" runat="server" /></div>
        <div>季军图片 <asp:HiddenField ID="hfdjijunPic" runat="server" /></div>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" /></p>
    </form>
    <script src="/admin/js/upload.js"></script>
    <script>
        Upload.bind('hfdguanjunPic', 'baseSet');
        Upload.bind('hfdyajunPic', 'baseSet');
        Upload.bind('hfdjijunPic', 'baseSet');
    </script>
</body>
</html>
