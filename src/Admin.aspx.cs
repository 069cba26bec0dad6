/*
 * Serves the admin settings page. Each load forces HTTPS and sends visitors without the admin
 * session keys to the login page. On the first load it copies stored settings and timer values
 * into the controls. Later postbacks run change handlers that write straight back to settings
 * storage or global state, so there is no save step. The server list is rebuilt from the global
 * reference list on first load, after AddServer.aspx sets its flag, and after removals.
 */
using log4net;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    public partial class Admin : Page
    {
        /// <summary>
        /// Both fields are refilled from session on every load, for the logged-in label and the log
        /// line.
        /// </summary>
        private string _userName;
        private string _serverName;

        protected void Page_Load(object sender, EventArgs e) {
            if (!Request.IsSecureConnection) {
                string httpsLink = Request.Url.ToString().Replace("http:", "https:");
                Response.Redirect(httpsLink, true);
            }

            Log.Debug("Entering Page_Load on Admin.aspx.cs");
            if (Session["AdminLoginServerId"] == null || Session["AdminLoginUser"] == null) {
                Response.Redirect("~/AdminLogin.aspx", true);
                return;
            }

            // Stored values are copied in only on first load, because change handlers run after
            // Page_Load. If this ran on postbacks, a handler would read the stored value instead
            // of the user's change.
            if (!IsPostBack)
            {
                CheckBoxUseHostIpAddress.Checked = Global.SettingsDbFunctions.GetProperty<bool>("Settings", "UseServerIpAddress");
                CheckBoxEnableDebug.Checked = Global.SettingsDbFunctions.GetProperty<bool>("Settings", "EnableDebug");
                CheckBoxEnableSmartCacheRouting.Checked = Global.SettingsDbFunctions.GetProperty<bool>("Settings", "EnableSmartClusterRouting");
                // Stored milliseconds become list values: 300000 ms / 1000 / 60 gives "5" minutes
                // here, and 7200000 ms / 1000 / 60 / 60 gives "2" hours on the next line. Each
                // result must match an item value in its list.
                DropDownListClusterDataRefreshInterval.Text = (Global.ClusterFunctions.GetClusterDataRefreshTimerMs() / 1000 / 60).ToString();
                DropDownListClusterRebuildInterval.Text =(Global.ClusterFunctions.GetClusterRebuildTimerMs() / 1000 / 60 / 60).ToString();
                LabelCachedUsers.Text = UserCache.GetCacheCount.ToString();

                // The interval lists are editable only while smart routing is on; the checkbox
                // handler keeps this in step afterwards.
                DropDownListClusterDataRefreshInterval.Enabled = CheckBoxEnableSmartCacheRouting.Checked;
                DropDownListClusterRebuildInterval.Enabled = CheckBoxEnableSmartCacheRouting.Checked;
            }

            LabelLogFileLocation.Text = Log.CurrentLogFileName();
            LabelDomainName.Text = Global.CookieDomain;
            LabelVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            _userName = Session["AdminLoginUser"].ToString();
            _serverName = Session["AdminLoginServerId"].ToString();
            Log.Info("Logged into admin as:" + _userName + "::" + _serverName);
            LabelLoggedInUser.Text = _userName + "::" + _serverName;

            // Runs on first load, or whenever the ServerAdded flag from AddServer.aspx is present.
            if (!IsPostBack | Session["ServerAdded"] != null) {
                if (Session["ServerAdded"] != null) {
                    // Removing the flag first means the refresh happens once per added server, not
                    // on every later load.
                    Session.Remove("ServerAdded");
                    if (Global.EnableSmartClusterRouting) {
                        Global.EnableSmartClusterRouting = true;  //subscriptions need to be redone to new servers, and schema loaded
                    }
                }
                FillServerInfo();
            }
        }

        private void FillServerInfo()
        {
            Log.Debug("Entering FillServerInfo on Admin.aspx.cs");
            // Clearing first keeps repeated calls from duplicating entries; each item's text is
            // the server name used later for removal.
            CheckBoxListServers.Items.Clear();
            foreach (RestFunctions.ConnectionServerRest restServer in Global.ReferenceServerFunctions.GetReferenceServerList()) {
                CheckBoxListServers.Items.Add(restServer.ServerName);
            }
        }
        protected void ButtonRemoveSelectedServer_Click(object sender, EventArgs e)
        {
            // For a CheckBoxList, SelectedIndex is the lowest checked index, or -1 when nothing is
            // checked. This therefore rejects only an empty selection, and the loop removes every
            // checked server.
            if (CheckBoxListServers.SelectedIndex < 0) {
                LabelServerEditResult.Text = "No servers selected for removal";
                return;
            }

            Log.Debug("Entering ButtonRemoveSelectedServer_Click on Admin.aspx.cs");
            foreach (ListItem li in CheckBoxListServers.Items) {
                if (li.Selected) {
                    Global.ReferenceServerFunctions.RemoveServerNameByName(li.Text);
                }
            }
            LabelServerEditResult.Text = "";
            FillServerInfo();
        }
        protected void ButtonAddNewServer_Click(object sender, EventArgs e)
        {
            Response.Redirect("/AddServer.aspx", true);
        }
        protected void ButtonClearCache_Click(object sender, EventArgs e)
        {
            UserCache.ClearCache();
            LabelCachedUsers.Text = "0";
        }

        protected void ButtonViewCache_Click(object sender, EventArgs e)
        {
            Response.Redirect("/CacheView.aspx", true);
        }

        protected void CheckBoxEnableDebug_CheckedChanged(object sender, EventArgs e)
        {
            Global.SettingsDbFunctions.SetProperty<bool>("Settings", "EnableDebug", CheckBoxEnableDebug.Checked);
            Global.ReferenceServerFunctions.SetServerDebugMode(CheckBoxEnableDebug.Checked);
        }
        protected void ButtonViewClusterInfo_Click(object sender, EventArgs e)
        {
            Response.Redirect("/ClusterView.aspx", true);
        }

        protected void CheckBoxEnableSmartCacheRouting_CheckedChanged(object sender, EventArgs e)
        {
            // Only the global property is written here, while the first load reads this checkbox
            // from stored settings.
            Global.EnableSmartClusterRouting = CheckBoxEnableSmartCacheRouting.Checked;

            DropDownListClusterDataRefreshInterval.Enabled = CheckBoxEnableSmartCacheRouting.Checked;
            DropDownListClusterRebuildInterval.Enabled = CheckBoxEnableSmartCacheRouting.Checked;
        }

        protected void DropDownListClusterRebuildInterval_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Converts hours back to milliseconds, reversing the load conversion: "2" gives 2 *
            // 1000 * 60 * 60 = 7200000.
            Global.ClusterFunctions.SetClusterRebuildTimerMs(DropDownListClusterRebuildInterval.Text.ToLong() * 1000 * 60 * 60);
        }

        protected void DropDownListClusterDataRefreshInterval_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Converts minutes back to milliseconds: "5" gives 5 * 60 * 1000 = 300000.
            Global.ClusterFunctions.SetClusterDataRefreshTimerMs(DropDownListClusterDataRefreshInterval.Text.ToLong() * 60 * 1000);
        }

        protected void ButtonEditSubDomainMapping_Click(object sender, EventArgs e)
        {
            Response.Redirect("/SubDomainMappingView.aspx", true);
        }

        protected void CheckBoxUseServerHostAddress_CheckedChanged(object sender, EventArgs e)
        {
            Global.UseServerIpAddress = CheckBoxUseHostIpAddress.Checked;
        }
    }
}
