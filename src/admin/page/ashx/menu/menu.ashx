<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.menu.menu" %>
