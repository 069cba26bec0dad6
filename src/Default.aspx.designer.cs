namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class PCA
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
