namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class SubDomainMappingView
    {
        protected global::System.Web.UI.WebControls.RadioButtonList subDomainMappingList;
        protected global::System.Web.UI.WebControls.Button buttonDeleteSelected;
        protected global::System.Web.UI.WebControls.Button ButtonAddMapping;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox textOldSubDomain;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.TextBox textNewSubDomain;
        protected global::System.Web.UI.WebControls.Button ButtonReturn;
    }
}
