<%@ Application Codebehind="Global.asax.cs" Inherits="Calranex.UnityConnection.ClientWebRedirector.Global" Language="C#" %>
