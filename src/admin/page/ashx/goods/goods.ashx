<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.goods.goods" %>
