namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class AddReferenceServer
    {
        protected global::System.Web.UI.WebControls.Label LabelPageName;
        protected global::System.Web.UI.WebControls.TextBox textServername;
        protected global::System.Web.UI.WebControls.TextBox textUsername;
        protected global::System.Web.UI.WebControls.TextBox textPassword;
        protected global::System.Web.UI.WebControls.Button ButtonLogin;
        protected global::System.Web.UI.WebControls.Button ButtonCancel;
        protected global::System.Web.UI.WebControls.Label LabelResult;
    }
}
