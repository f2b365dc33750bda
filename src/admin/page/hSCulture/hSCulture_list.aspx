<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.hSCulture.hSCulture_list" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>婚俗文化</title>
    <style>img { vertical-align: middle; }</style>
</head>
<body>
    <form id="hSCultureForm" runat="server">
        <div>婚俗图片一 <asp:HiddenField ID="hfdhsPic1" runat="server" /></div>
        <div>婚俗图片二 <asp:HiddenField ID="hfdhsPic2" runat="server" /></div>
        <div>婚房图片 <asp:HiddenField ID="hfdhfPic" runat="server" /></div>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" /></p>
    </form>
    <script src="/admin/js/upload.js"></script>
    <script>
        Upload.bind('hfdhsPic1', 'hSCulture', { multi: true });
        Upload.bind('hfdhsPic2', 'hSCulture', { multi: true });
        Upload.bind('hfdhfPic', 'hSCulture', { multi: true });
    </script>
</body>
</html>
