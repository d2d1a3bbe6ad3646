<%@ Application Codebehind="Global.asax.cs" Inherits="RENBETIX.WebApiApplication" Language="C#" %>
