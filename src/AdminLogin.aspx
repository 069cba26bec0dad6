<%@ Page Title="Admin Login" Language="C#" MasterPageFile="~/SiteMaster2.master" AutoEventWireup="true" CodeBehind="AdminLogin.aspx.cs" Inherits="Calranex.UnityConnection.ClientWebRedirector.AdminLogin" %>
<asp:Content ContentPlaceHolderID="MainContent2" runat="server">
    <h2><asp:Label ID="LabelPageName" runat="server" Text="Administrator Login" /></h2>
    <p>Connection server: <asp:TextBox ID="textServername" runat="server" /></p>
    <p>User name: <asp:TextBox ID="textUsername" runat="server" /></p>
    <p>Password: <asp:TextBox ID="textPassword" runat="server" TextMode="Password" /></p>
    <p><asp:Button ID="ButtonLogin" runat="server" Text="Login" OnClick="Login_Click" /></p>
    <p><asp:Label ID="LabelResult" runat="server" /></p>
</asp:Content>
