<%@ Page Title="User Cache" Language="C#" MasterPageFile="~/SiteMaster2.master" AutoEventWireup="true" CodeBehind="CacheView.aspx.cs" Inherits="Calranex.UnityConnection.ClientWebRedirector.CacheView" %>
<asp:Content ContentPlaceHolderID="MainContent2" runat="server">
    <h2><asp:Label ID="LabelPageName" runat="server" Text="Cached Users" /></h2>
    <p><asp:TextBox ID="TextBoxCachedUsers" runat="server" TextMode="MultiLine" Rows="20" Columns="80" ReadOnly="true" /></p>
    <p><asp:Button ID="ButtonReturn" runat="server" Text="Return" OnClick="Return_Click" /></p>
</asp:Content>
