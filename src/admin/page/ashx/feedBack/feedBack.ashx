<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.feedBack.feedBack" %>
