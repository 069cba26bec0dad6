namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class SignIn
    {
        protected global::System.Web.UI.WebControls.TextBox textUsername;
        protected global::System.Web.UI.WebControls.TextBox textPassword;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxWebInbox;
        protected global::System.Web.UI.WebControls.Button ButtonLogin;
        protected global::System.Web.UI.WebControls.Label LabelResult;
    }
}
