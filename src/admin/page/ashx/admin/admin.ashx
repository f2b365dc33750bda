<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.admin.admin" %>
