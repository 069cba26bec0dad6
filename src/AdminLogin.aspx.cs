/*
 * Authenticates an administrator against the named server. On success it stores the server and
 * user in the session keys that every admin page checks before loading. Page_Load only forces
 * HTTPS and makes Enter submit the form.
 */
using log4net;
using System;
using System.Web.UI;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class AdminLogin : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Request.IsSecureConnection) {
                string httpsLink = Request.Url.ToString().Replace("http:", "https:");
                Response.Redirect(httpsLink, true);
            }

            Form.DefaultButton = ButtonLogin.UniqueID;
            textServername.Focus();
        }
        protected void Login_Click(object sender, EventArgs e)
        {
            // Checks stop at the first empty field, so only one message shows at a time.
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

            Log.Info("Admin login attempt for user=" + textUsername.Text);

            //remove the session variables first, in case the login fails and they are in a strange state.
            if (Session["AdminLoginServerId"] != null) {
                try {
                    Session.Remove("AdminLoginServerId");
                    Session.Remove("AdminLoginUser");
                }
                catch (Exception ex) {
                    Log.Warn("Failure removing AdminLogin session variables:", ex);
                }
            }

            //now attempt to login via Rest as an admin.
            string failReason;
            // Any earlier admin session has already been cleared, so a failed attempt leaves the
            // visitor logged out; the call fills failReason, which is shown below.
            if (Global.ReferenceServerFunctions.AuthenticateAgainstConnectionAsAnAdministrator(textUsername.Text,
                textPassword.Text, textServername.Text, out failReason)) {

                Session.Add("AdminLoginServerId", textServername.Text);
                Session.Add("AdminLoginUser", textUsername.Text);
                // With endResponse false the method keeps running, so the label assignment below
                // also runs before the redirect reaches the browser.
                Response.Redirect("Admin.aspx", endResponse: false);
            }

            LabelResult.Text = failReason;
        }
    }
}
