<%@ Application Inherits="SYLERO.CarManager.ServiceHost.WebApi.WebApiApplication" Language="C#" %>
