/*
 * Sign-in page code: it forces HTTPS, then checks the entered alias and password against the first
 * reference server.
 */
using System;
using System.Web.UI;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class SignIn : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Request.IsSecureConnection) {
                // Swaps the scheme by text replacement; passing true ends the response, so the
                // form is never set up over plain HTTP.
                string httpsLink = Request.Url.ToString().Replace("http:", "https:");
                Response.Redirect(httpsLink, true);
            }

            // Pressing Enter submits the login button.
            Form.DefaultButton = ButtonLogin.UniqueID;
            textUsername.Focus();
        }
        protected void Login_Click(object sender, EventArgs e)
        {
            //on success the response already carries the redirect and the JSESSIONID cookie of the home server
            string error;
            if (!Global.AuthenticationFunctions.AuthenticateUser(Global.ReferenceServerFunctions.GetFirstReferenceServer(),
                textUsername.Text, textPassword.Text, CheckBoxWebInbox.Checked, out error)) {
                LabelResult.Text = error;
            }
        }
    }
}
