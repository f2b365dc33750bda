<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.joinApply.joinApply" %>
