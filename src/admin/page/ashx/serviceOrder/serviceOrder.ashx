<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.serviceOrder.serviceOrder" %>
