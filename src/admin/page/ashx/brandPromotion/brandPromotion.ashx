<%@ WebHandler Language="C#" Class="quaveria.admin.page.ashx.brandPromotion.brandPromotion" %>
