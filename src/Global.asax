<%@ Application Language="C#" Inherits="quaveria.WebApiApplication" %>
