<%@ Application Inherits="WebService.WebApiApplication" Language="C#" %>
