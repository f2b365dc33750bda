<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.common.upload" %>
