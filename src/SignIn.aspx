<%@ Page Title="Sign In" Language="C#" MasterPageFile="~/SiteMaster2.master" AutoEventWireup="true" CodeBehind="SignIn.aspx.cs" Inherits="Calranex.UnityConnection.ClientWebRedirector.SignIn" %>
<asp:Content ContentPlaceHolderID="MainContent2" runat="server">
    <h2>Sign in to Unity Connection</h2>
    <p>User name: <asp:TextBox ID="textUsername" runat="server" /></p>
    <p>Password: <asp:TextBox ID="textPassword" runat="server" TextMode="Password" /></p>
    <p><asp:CheckBox ID="CheckBoxWebInbox" runat="server" Text="Open the Web Inbox" /></p>
    <p><asp:Button ID="ButtonLogin" runat="server" Text="Sign in" OnClick="Login_Click" /></p>
    <p><asp:Label ID="LabelResult" runat="server" /></p>
</asp:Content>
