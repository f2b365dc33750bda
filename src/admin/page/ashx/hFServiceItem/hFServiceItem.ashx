<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.hFServiceItem.hFServiceItem" %>
