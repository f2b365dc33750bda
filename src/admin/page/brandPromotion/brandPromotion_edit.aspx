<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.brandPromotion.brandPromotion_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>品牌推广编辑</title>
    <style>img { vertical-align: middle; }</style>
</head>
<body>
    <form id="typeForm" runat="server">
        <p>标题 <asp:TextBox ID="txtTitle" runat="server" Columns="50" /></p>
        <div>图片一 <asp:HiddenField ID="hfdpics1" runat="server" /></div>
        <div>视频 <asp:Label ID="lblVideo" runat="server" /><asp:HiddenField ID="hfdVideo" runat="server" /></div>
        <div>图片二 <asp:HiddenField ID="hfdpics2" runat="server" /></div>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click"
                OnClientClick="if (!document.getElementById('txtTitle').value.trim()) { alert('请输入标题'); return false; }" />
            <a href="brandPromotion_list.aspx">返回</a></p>
    </form>
    <script src="/admin/js/upload.js"></script>
    <script>
        Upload.bind('hfdpics1', 'brandPromotion', { multi: true });
        Upload.bind('hfdVideo', 'brandPromotion', { act: 'uploadVideo', label: 'lblVideo' });
        Upload.bind('hfdpics2', 'brandPromotion', { multi: true });
    </script>
</body>
</html>
