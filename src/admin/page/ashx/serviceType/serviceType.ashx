<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.serviceType.serviceType" %>
