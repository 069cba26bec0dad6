<%@ Page Title="Sub Domain Mappings" Language="C#" MasterPageFile="~/SiteMaster2.master" AutoEventWireup="true" CodeBehind="SubDomainMappingView.aspx.cs" Inherits="Calranex.UnityConnection.ClientWebRedirector.SubDomainMappingView" %>
<asp:Content ContentPlaceHolderID="MainContent2" runat="server">
    <h2>Sub Domain Mappings</h2>
    <asp:RadioButtonList ID="subDomainMappingList" runat="server" />
    <p><asp:Button ID="buttonDeleteSelected" runat="server" Text="Delete selected" OnClick="buttonDeleteSelected_Click" /></p>
    <p>
        <asp:Label ID="Label1" runat="server" Text="Sub domain:" /> <asp:TextBox ID="textOldSubDomain" runat="server" />
        <asp:Label ID="Label2" runat="server" Text="Replace with:" /> <asp:TextBox ID="textNewSubDomain" runat="server" />
        <asp:Button ID="ButtonAddMapping" runat="server" Text="Add mapping" OnClick="ButtonAddMapping_Click" />
    </p>
    <p><asp:Button ID="ButtonReturn" runat="server" Text="Return" OnClick="Return_Click" /></p>
</asp:Content>
