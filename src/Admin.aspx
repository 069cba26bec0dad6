<%@ Page Title="Admin" Language="C#" MasterPageFile="~/SiteMaster2.master" AutoEventWireup="true" CodeBehind="Admin.aspx.cs" Inherits="Calranex.UnityConnection.ClientWebRedirector.Admin" %>
<asp:Content ContentPlaceHolderID="MainContent2" runat="server">
    <h2>Client Web Redirector Administration</h2>
    <p>Version: <asp:Label ID="LabelVersion" runat="server" /></p>
    <p>Logged in as: <asp:Label ID="LabelLoggedInUser" runat="server" /></p>
    <p>Cookie domain: <asp:Label ID="LabelDomainName" runat="server" /></p>
    <p>Log file: <asp:Label ID="LabelLogFileLocation" runat="server" /></p>
    <h3>Settings</h3>
    <p><asp:CheckBox ID="CheckBoxEnableDebug" runat="server" Text="Enable debug" AutoPostBack="true" OnCheckedChanged="CheckBoxEnableDebug_CheckedChanged" /></p>
    <p><asp:CheckBox ID="CheckBoxUseHostIpAddress" runat="server" Text="Use server IP address" AutoPostBack="true" OnCheckedChanged="CheckBoxUseServerHostAddress_CheckedChanged" /></p>
    <p><asp:CheckBox ID="CheckBoxEnableSmartCacheRouting" runat="server" Text="Enable smart cluster routing" AutoPostBack="true" OnCheckedChanged="CheckBoxEnableSmartCacheRouting_CheckedChanged" /></p>
    <p>Refresh cluster data every
        <asp:DropDownList ID="DropDownListClusterDataRefreshInterval" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListClusterDataRefreshInterval_SelectedIndexChanged">
            <asp:ListItem>5</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>15</asp:ListItem><asp:ListItem>30</asp:ListItem><asp:ListItem>60</asp:ListItem>
        </asp:DropDownList> minutes</p>
    <p>Rebuild cluster map every
        <asp:DropDownList ID="DropDownListClusterRebuildInterval" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListClusterRebuildInterval_SelectedIndexChanged">
            <asp:ListItem>1</asp:ListItem>
        </asp:DropDownList> hour</p>
    <p><asp:Button ID="ButtonViewClusterInfo" runat="server" Text="View cluster info" OnClick="ButtonViewClusterInfo_Click" /></p>
    <h3>User cache</h3>
    <p>Cached users: <asp:Label ID="LabelCachedUsers" runat="server" />
        <asp:Button ID="ButtonClearCache" runat="server" Text="Clear" OnClick="ButtonClearCache_Click" />
        <asp:Button ID="ButtonViewCache" runat="server" Text="View" OnClick="ButtonViewCache_Click" /></p>
    <h3>Reference servers</h3>
    <asp:CheckBoxList ID="CheckBoxListServers" runat="server" />
    <p><asp:Button ID="ButtonAddNewServer" runat="server" Text="Add" OnClick="ButtonAddNewServer_Click" />
        <asp:Button ID="ButtonRemoveSelectedServer" runat="server" Text="Remove" OnClick="ButtonRemoveSelectedServer_Click" />
        <asp:Label ID="LabelServerEditResult" runat="server" /></p>
    <p><asp:Button ID="ButtonEditSubDomainMapping" runat="server" Text="Sub domain mappings" OnClick="ButtonEditSubDomainMapping_Click" /></p>
</asp:Content>
