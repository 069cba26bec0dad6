/*
 * Admin-only page that shows the cluster configuration as text. It can also refresh each server's
 * state before showing the text again. The same two session values are required as on the other
 * admin pages.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    public class ClusterView : Page
    {
        protected Label LabelPageName;
        protected Label LabelClusterView;
        protected Button ButtonReturn;
        protected Button ButtonUpdateData;

        protected void Page_Load(object sender, EventArgs e)
        {
            //redirect if not logged in as admin
            if (Session["AdminLoginServerId"] == null || Session["AdminLoginUser"] == null)
            {
                Response.Redirect("~/AdminLogin.aspx", true);
                return;
            }

            // On a postback the button handler reloads the label itself, so the first load is only
            // needed on the initial request.
            if (IsPostBack) return;

            //form focus on page
            Form.DefaultButton = ButtonReturn.UniqueID;

            LoadClusterDetails();
        }

        private void LoadClusterDetails()
        {
            LabelClusterView.Text = Global.ClusterFunctions.ToString();
        }

        protected void Return_Click(object sender, EventArgs e)
        {
            Response.Redirect("Admin.aspx", true);
        }

        protected void ButtonUpdateData_Click(object sender, EventArgs e)
        {
            // The server states are updated before the label is rebuilt, so the view shows the new
            // results.
            Global.ClusterFunctions.UpdateClusterServerStates();

            LoadClusterDetails();
        }
    }
}
