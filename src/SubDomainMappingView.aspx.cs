/*
 * Lets an administrator view, add and delete subdomain mappings held in settings storage. Visitors
 * without the admin session keys are sent to the login page. The list is filled on first load and
 * refilled after each successful add or delete. Mappings appear as "old => new" radio items, and
 * deleting recovers the old name by cutting that display text, so the format and the parse must
 * agree. Validation failures show as browser alerts.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class SubDomainMappingView : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["AdminLoginServerId"] == null || Session["AdminLoginUser"] == null) {
                Response.Redirect("~/AdminLogin.aspx", true);
                return;
            }

            if (!IsPostBack) {
                ButtonAddMapping.Enabled = true;
                // Pressing Enter in the text boxes triggers Return rather than Add.
                Form.DefaultButton = ButtonReturn.UniqueID;
                LoadSubDomainMappingDetails();
            }
        }

        private void LoadSubDomainMappingDetails()
        {
            Dictionary<string, string> subDomainMappings = Global.SettingsDbFunctions.GetSubDomainMappings();
            subDomainMappingList.Items.Clear();            
            // Each item's text and value are the same string, so key "sales" with value "east"
            // gives "sales => east".
            foreach (string key in subDomainMappings.Keys) {
                string subDomainReplacement;
                subDomainMappings.TryGetValue(key, out subDomainReplacement);
                subDomainMappingList.Items.Add(key + " => " + subDomainReplacement);
            }
        }

        protected void Return_Click(object sender, EventArgs e)
        {
            Response.Redirect("Admin.aspx", true);
        }

        protected void ButtonAddMapping_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(textOldSubDomain.Text)) {
                ShowMessage("You must provide a subdomain name");
                return;
            }
            if (String.IsNullOrEmpty(textNewSubDomain.Text)) {
                ShowMessage("You must provide a replacement sub domain");
                return;
            }
            // char.IsLetterOrDigit accepts any Unicode letter or digit, so "my-app" and "a.b" fail
            // while accented letters pass.
            if (!textOldSubDomain.Text.All(char.IsLetterOrDigit)) {
                ShowMessage("Only letters and digits are allowed for sub domain names");
                return;                
            }
            if (!textNewSubDomain.Text.All(char.IsLetterOrDigit)) {
                ShowMessage("Only letters and digits are allowed for replacement sub domain names");
                return;
            }

            // A false return leaves the list unchanged and falls through to the alert below.
            if (Global.SettingsDbFunctions.AddSubDomainMapping(textOldSubDomain.Text, textNewSubDomain.Text)) {
                LoadSubDomainMappingDetails();
                return;
            }

            ShowMessage("Failed adding name remapping");
        }

        //a web server has no desktop: show the message as an alert in the user's browser
        private void ShowMessage(string message)
        {
            // JavaScriptStringEncode with true escapes the text and adds the surrounding quotes.
            // The fixed "message" key means only the first message registered in a request is
            // sent.
            ClientScript.RegisterStartupScript(GetType(), "message", "alert(" + HttpUtility.JavaScriptStringEncode(message, true) + ");", true);
        }

        protected void buttonDeleteSelected_Click(object sender, EventArgs e)
        {
            if (subDomainMappingList.Items.Count == 0) {
                return;
            }
            if (subDomainMappingList.SelectedIndex < 0) { //-1 none selected.
                return;
            }

            // The " =>" token matches the separator written when the list is filled, so changing
            // one requires changing the other.
            string oldSubDomain = subDomainMappingList.SelectedValue.TrimFromTokenToEndOfString(" =>");
            Global.SettingsDbFunctions.RemoveSubDomainMapping(oldSubDomain);
            LoadSubDomainMappingDetails();
        }
    }
}
