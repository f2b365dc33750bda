<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.role.role" %>
