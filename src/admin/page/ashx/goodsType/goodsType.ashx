<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.goodsType.goodsType" %>
