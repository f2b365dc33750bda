<%@ Page Language="C#" AutoEventWireup="true" Inherits="quaveria.admin.page.shop.shop_edit" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<head runat="server" id="Head1">
    <meta charset="utf-8" />
    <title>门店编辑</title>
    <style>img { vertical-align: middle; }</style>
</head>
<body>
    <form id="shopForm" runat="server">
        <p>门店名称 <asp:TextBox ID="txtShopName" runat="server" /> （也是门店管理员的登录名）</p>
        <p>手机 <asp:TextBox ID="txtPhone" runat="server" /></p>
        <p>电话 <asp:TextBox ID="txtTel" runat="server" /></p>
        <p>营业时间 <asp:TextBox ID="txtBusinessDateTime" runat="server" /></p>
        <p>地区 <asp:DropDownList ID="ddlProv" runat="server" /><asp:HiddenField ID="hfdProv" runat="server" />
            <asp:DropDownList ID="ddlCity" runat="server" /><asp:HiddenField ID="hfdCity" runat="server" />
            <asp:DropDownList ID="ddlArea" runat="server" /><asp:HiddenField ID="hfdArea" runat="server" /></p>
        <p>详细地址 <asp:TextBox ID="txtAddress" runat="server" Columns="50" /></p>
        <p>经纬度 <asp:TextBox ID="txtLnglat" runat="server" /> （经度,纬度，如 120.894,31.981）</p>
        <p>是否提供服务 <asp:DropDownList ID="ddlIsService" runat="server">
                <asp:ListItem Value="1" Text="是" />
                <asp:ListItem Value="2" Text="否" />
            </asp:DropDownList>
            是否显示 <asp:DropDownList ID="ddlIsView" runat="server">
                <asp:ListItem Value="1" Text="是" />
                <asp:ListItem Value="2" Text="否" />
            </asp:DropDownList></p>
        <p>管理员密码 <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
        <div>Logo <asp:HiddenField ID="hfdlogo" runat="server" /></div>
        <div>轮播图 <asp:HiddenField ID="hfdshopBanner" runat="server" /></div>
        <div>详情图 <asp:HiddenField ID="hfdshopDetail" runat="server" /></div>
        <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="return check();" />
            <a href="shop_list.aspx">返回</a></p>
    </form>
    <script src="/admin/js/upload.js"></script>
    <script src="/admin/js/region.js"></script>
    <script>
        Region.init({ prov: 'ddlProv', city: 'ddlCity', area: 'ddlArea', first: '--请选择--', hidden: ['hfdProv', 'hfdCity', 'hfdArea'] });
        Upload.bind('hfdlogo', 'shop');
        Upload.bind('hfdshopBanner', 'shop', { multi: true });
        Upload.bind('hfdshopDetail', 'shop', { multi: true });
        function check() {
            var f = function (id) { return document.getElementById(id).value.trim(); };
            if (f('txtShopName') == '') { alert('请输入门店名称'); return false; }
            if (!/^-?\d+(\.\d+)?,-?\d+(\.\d+)?$/.test(f('txtLnglat').replace(/\s/g, ''))) { alert('经纬度格式：经度,纬度'); return false; }
            if (f('txtPassword') == '' && !/[?&]editId=[1-9]/.test(location.search)) { alert('请输入管理员密码'); return false; }
            document.getElementById('txtLnglat').value = f('txtLnglat').replace(/\s/g, '');
            return true;
        }
    </script>
</body>
</html>
