<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.investment.investment" %>
