<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.shop.shop" %>
