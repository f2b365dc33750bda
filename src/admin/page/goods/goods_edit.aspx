<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.goods.goods_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>商品编辑</title>
    <style>img { vertical-align: middle; }</style>
</head>
<body>
    <form id="goodsForm" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <p>分类 <asp:DropDownList ID="ddlTypeId" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlTypeId_SelectedIndexChanged" />
                   子分类 <asp:DropDownList ID="ddlSubTypeId" runat="server" /></p>
            </ContentTemplate>
        </asp:UpdatePanel>
        <p>商品名称 <asp:TextBox ID="txtGoodsName" runat="server" /></p>
        <p>描述<br /><asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Rows="4" Columns="50" /></p>
        <p>价格 <asp:TextBox ID="txtGoodsPrice" runat="server" /></p>
        <p>排序 <asp:TextBox ID="txtSort" runat="server" /></p>
        <p>是否上架 <asp:DropDownList ID="ddlIsShelves" runat="server" /></p>
        <div>轮播图 <asp:HiddenField ID="hfdgoodsBanner" runat="server" /></div>
        <div>详情图 <asp:HiddenField ID="hfdgoodsDetail" runat="server" /></div>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return check();" />
            <a href="goods_list.aspx?typeIdP=<%= Server.UrlEncode(Request.QueryString["typeIdP"]) %>&subTypeIdP=<%= Server.UrlEncode(Request.QueryString["subTypeIdP"]) %>">返回</a></p>
    </form>
    <script src="/admin/js/upload.js"></script>
    <script>
        // Banners go to /upload/goods/: the QR code is drawn with the first banner in its centre.
        Upload.bind('hfdgoodsBanner', 'goods', { multi: true });
        Upload.bind('hfdgoodsDetail', 'goods', { multi: true });
        function check() {
            var f = function (id) { return document.getElementById(id).value.replace(/^\s+|\s+$/g, ''); };
            if (f('txtGoodsName') == '') { alert('请输入商品名称'); return false; }
            if (f('ddlTypeId') == '0' || f('ddlSubTypeId') == '0') { alert('请选择分类和子分类'); return false; }
            if (isNaN(parseFloat(f('txtGoodsPrice')))) { alert('请输入价格'); return false; }
            if (f('hfdgoodsBanner') == '') { alert('请上传轮播图'); return false; }
            return true;
        }
    </script>
</body>
</html>
