<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.hFApply.hFApply" %>
