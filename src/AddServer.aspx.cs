/*
 * Lets a logged-in administrator register another remote server. Page_Load forces HTTPS and
 * requires the admin session keys set by the login page. Login_Click then validates the form and
 * proves the credentials by opening a REST connection. It saves them, flags the session and
 * reloads the global server list before returning to Admin.aspx, whose next load consumes the
 * flag.
 */
using log4net;
using System;
using System.Web.UI;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class AddReferenceServer : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Request.IsSecureConnection) {
                string httpsLink = Request.Url.ToString().Replace("http:", "https:");
                Response.Redirect(httpsLink, true);
            }

            // Both keys are written only after a successful admin login, so either one missing
            // means the visitor has no admin session.
            if (Session["AdminLoginServerId"] == null || Session["AdminLoginUser"] == null) {
                Response.Redirect("~/AdminLogin.aspx", true);                
                return;
            }

            Form.DefaultButton = ButtonLogin.UniqueID;
            textServername.Focus();   
        }
        protected void Login_Click(object sender, EventArgs e)
        {
            Log.Debug("Entering Login_Click on AddServer.aspx.cs");
            if (String.IsNullOrEmpty(textServername.Text)) {
                LabelResult.Text = "You must provide a server name";
                return;
            }
            if (String.IsNullOrEmpty(textUsername.Text)) {
                LabelResult.Text = "You must provide a user name name";
                return;
            }
            if (String.IsNullOrEmpty(textPassword.Text)) {
                LabelResult.Text = "You must provide a password name";
                return;
            }

            try {
                // Constructing the connection is the login test; a failure surfaces as an
                // exception, which the catch below shows to the user.
                RestFunctions.ConnectionServerRest restLoginAttempt = new RestFunctions.ConnectionServerRest(textServername.Text,
                    textUsername.Text, textPassword.Text, true, true, false);

                Log.Info("** Server Add ** for user=" + textUsername.Text + ", to server=" + restLoginAttempt);
                // Session.Add overwrites an existing key, so the admin session now names the newly
                // added server.
                Session.Add("AdminLoginServerId", restLoginAttempt.ServerName);
                Session.Add("AdminLoginUser", textUsername.Text);

                //Save the server connection info here, because it successfully logged in.
                Global.SettingsDbFunctions.AddServerLoginInfo(textServername.Text, textUsername.Text, 20532,
                    textPassword.Text, false, "", "", false);

                // Admin.aspx removes this flag on its next load and refreshes its server list
                // once.
                Session.Add("ServerAdded", true);
                Global.ReferenceServerFunctions.LoadConnectionServers();
                
                // Passing endResponse false avoids the thread abort that true raises, which the
                // catch below would otherwise report as a failed login.
                Response.Redirect("Admin.aspx", endResponse: false);                
            }
            catch (Exception ex) {
                Log.Warn("(warning) failed to log into Connection server on AdminLoginPage:" + ex);
                LabelResult.Text = "Failed to authenticate against Connection server:" + ex.Message;
            }
        }
        protected void Cancel_Click(object sender, EventArgs e)
        {
            Response.Redirect("Admin.aspx", true);
        }

    }
}
