using log4net;
using System;
using System.Web.Security;
using System.Web.UI;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class PCA : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Going to HTTPS also drops "/Default", so the user lands on the site root.
            if (!Request.IsSecureConnection) {
                string httpsLink = Request.Url.ToString().Replace("http:", "https:");
                Response.Redirect(httpsLink.Replace("/Default", "/"), true);
            }

            try {
                Session.Remove("webinbox");  //if redirected back to here, let the session time out to make him login again.
            }
            catch (Exception) {
            }

            // This page never renders; every request ends in a redirect to the root.
            Response.Redirect("/", true);
        }
    }
}
