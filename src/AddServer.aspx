<%@ Page Title="Add Reference Server" Language="C#" MasterPageFile="~/SiteMaster2.master" AutoEventWireup="true" CodeBehind="AddServer.aspx.cs" Inherits="Calranex.UnityConnection.ClientWebRedirector.AddReferenceServer" %>
<asp:Content ContentPlaceHolderID="MainContent2" runat="server">
    <h2><asp:Label ID="LabelPageName" runat="server" Text="Add Reference Connection Server" /></h2>
    <p>Connection server: <asp:TextBox ID="textServername" runat="server" /></p>
    <p>User name: <asp:TextBox ID="textUsername" runat="server" /></p>
    <p>Password: <asp:TextBox ID="textPassword" runat="server" TextMode="Password" /></p>
    <p>
        <asp:Button ID="ButtonLogin" runat="server" Text="Add" OnClick="Login_Click" />
        <asp:Button ID="ButtonCancel" runat="server" Text="Cancel" OnClick="Cancel_Click" />
    </p>
    <p><asp:Label ID="LabelResult" runat="server" /></p>
</asp:Content>
