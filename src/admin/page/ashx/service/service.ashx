<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.service.service" %>
