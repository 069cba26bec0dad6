public partial class SiteMaster2
{
    protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent2;
}
