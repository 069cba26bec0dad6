<%@ Page Title="Cluster View" Language="C#" MasterPageFile="~/SiteMaster2.master" AutoEventWireup="true" CodeBehind="ClusterView.aspx.cs" Inherits="Calranex.UnityConnection.ClientWebRedirector.ClusterView" %>
<asp:Content ContentPlaceHolderID="MainContent2" runat="server">
    <h2><asp:Label ID="LabelPageName" runat="server" Text="Cluster View" /></h2>
    <p><asp:Label ID="LabelClusterView" runat="server" /></p>
    <p>
        <asp:Button ID="ButtonUpdateData" runat="server" Text="Update data" OnClick="ButtonUpdateData_Click" />
        <asp:Button ID="ButtonReturn" runat="server" Text="Return" OnClick="Return_Click" />
    </p>
</asp:Content>
