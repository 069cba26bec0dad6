/*
 * Shows the admin a read-only text list of the user cache, one line per cached user with the alias
 * and the last host server that user logged in on, sorted by alias. Both admin session values must
 * be set or the request is sent to AdminLogin.aspx. The Return button goes back to Admin.aspx.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    public class CacheView : Page
    {
        protected Label LabelPageName;
        protected TextBox TextBoxCachedUsers;
        protected Button ButtonReturn;

        protected void Page_Load(object sender, EventArgs e)
        {
            //redirect if not logged in as admin
            if (Session["AdminLoginServerId"] == null || Session["AdminLoginUser"] == null)
            {
                // Passing true ends the response here, so no cache data is loaded for a visitor
                // who is not logged in.
                Response.Redirect("~/AdminLogin.aspx", true);
                return;
            }

            //form focus on page
            Form.DefaultButton = ButtonReturn.UniqueID;

            //load the details
            LoadCacheDetails();
        }

        private void LoadCacheDetails()
        {
            Log.Debug("Entering LoadCacheDetails on Admin.aspx.cs");

            //get a list of all cached users
            var sb = new StringBuilder();
            var cachedUsers = UserCache.GetAll();
            if (cachedUsers.Count == 0)
            {
                // An empty cache shows the placeholder "{none}" instead of a blank box.
                TextBoxCachedUsers.Text = "{none}";
                return;                
            }

            //sort by alias before display
            foreach (var thisUser in cachedUsers.Values.OrderBy(x => x.Alias))
            {
                // Each entry becomes one line such as "abc::srv1", the alias and its host server.
                sb.Append(thisUser.Alias);
                sb.AppendLine("::" + thisUser.HostServer);
            }

            TextBoxCachedUsers.Text = sb.ToString();
        }

        protected void Return_Click(object sender, EventArgs e)
        {
            Response.Redirect("Admin.aspx", true);
        }
    }
}
