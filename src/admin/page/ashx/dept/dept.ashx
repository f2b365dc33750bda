<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.dept.dept" %>
