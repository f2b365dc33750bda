<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.welcome.welcome" %>
