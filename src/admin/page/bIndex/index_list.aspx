<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.bIndex.index_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>首页设置</title>
    <style>img { vertical-align: middle; }</style>
</head>
<body>
    <form id="indexForm" runat="server">
        <div>公司图片 <asp:HiddenField ID="hfdcompanyPic" runat="server" /></div>
        <div>地图图片 <asp:HiddenField ID="hfdmapPic" runat="server" /></div>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" /></p>
    </form>
    <script src="/admin/js/upload.js"></script>
    <script>
        Upload.bind('hfdcompanyPic', 'index', { multi: true });
        Upload.bind('hfdmapPic', 'index', { multi: true });
    </script>
</body>
</html>
