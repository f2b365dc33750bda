<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.operLog.operLogDtl" %>
