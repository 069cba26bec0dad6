using System.Web.UI;
using System.Web.UI.WebControls;

public partial class SiteMaster2 : MasterPage
{
}
