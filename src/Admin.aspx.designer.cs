namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class Admin
    {
        protected global::System.Web.UI.WebControls.Label LabelVersion;
        protected global::System.Web.UI.WebControls.Label LabelLoggedInUser;
        protected global::System.Web.UI.WebControls.Label LabelDomainName;
        protected global::System.Web.UI.WebControls.Label LabelLogFileLocation;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxEnableDebug;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxEnableSmartCacheRouting;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxUseHostIpAddress;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListClusterRebuildInterval;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListClusterDataRefreshInterval;
        protected global::System.Web.UI.WebControls.Button ButtonViewClusterInfo;
        protected global::System.Web.UI.WebControls.Label LabelCachedUsers;
        protected global::System.Web.UI.WebControls.Button ButtonClearCache;
        protected global::System.Web.UI.WebControls.Button ButtonViewCache;
        protected global::System.Web.UI.WebControls.CheckBoxList CheckBoxListServers;
        protected global::System.Web.UI.WebControls.Button ButtonAddNewServer;
        protected global::System.Web.UI.WebControls.Button ButtonRemoveSelectedServer;
        protected global::System.Web.UI.WebControls.Label LabelServerEditResult;
        protected global::System.Web.UI.WebControls.Button ButtonEditSubDomainMapping;
    }
}
