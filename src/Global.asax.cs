/*
 * Starts the web application by building its shared services in a fixed order and exposing them as
 * static properties for the pages. Application_Start configures log4net, opens the settings
 * database in App_Data and loads the connection servers. It then reads the smart routing flag and
 * builds the cluster functions, then the authentication functions, before registering routes. The
 * order matters because each constructor takes services built before it. EnableSmartClusterRouting
 * stores its value and, only when switched on, reapplies both cluster timers and rebuilds the
 * cluster map from the first reference server.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Routing;
using log4net.Config;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	/// <summary>
	/// The application: creates the settings, reference server, cluster and authentication functions at start
	/// </summary>
	public class Global : HttpApplication
	{
		/// <summary>
		/// Cached copy of the stored flag, read once at start: the getter never goes back to the
		/// settings database, unlike UseServerIpAddress.
		/// </summary>
		private static bool _enableSmartClusterRouting;

		public static ISettingsAccessDatabaseFunctions SettingsDbFunctions { get; set; }
		public static IReferenceServerFunctions ReferenceServerFunctions { get; set; }
		public static IClusterFunctions ClusterFunctions { get; set; }
		public static IAuthenticationFunctions AuthenticationFunctions { get; set; }
		public static string CookieDomain { get; set; }

		/// <summary>
		/// Smart cluster routing - stored in the settings database; turning it on rebuilds the cluster map and
		/// starts the cluster timers, as the ClusterFunctions constructor does
		/// </summary>
		public static bool EnableSmartClusterRouting
		{
			get { return _enableSmartClusterRouting; }
			set
			{
				_enableSmartClusterRouting = value;
				SettingsDbFunctions.SetProperty<bool>("Settings", "EnableSmartClusterRouting", value);
				if (!value)
				{
					return;
				}
				// Each timer gets its own current period again, cast from the double the getter
				// returns to the long the setter takes.
				ClusterFunctions.SetClusterRebuildTimerMs((long)ClusterFunctions.GetClusterRebuildTimerMs());
				ClusterFunctions.SetClusterDataRefreshTimerMs((long)ClusterFunctions.GetClusterDataRefreshTimerMs());
				// The map is rebuilt only when a first reference server exists; with none it is
				// left as it was.
				if (ReferenceServerFunctions.GetFirstReferenceServer() != null)
				{
					ClusterFunctions.RebuildClusterMap(ReferenceServerFunctions.GetFirstReferenceServer());
				}
			}
		}

		/// <summary>
		/// Stored in the settings database
		/// </summary>
		public static bool UseServerIpAddress
		{
			get { return SettingsDbFunctions.GetProperty<bool>("Settings", "UseServerIpAddress"); }
			set { SettingsDbFunctions.SetProperty<bool>("Settings", "UseServerIpAddress", value); }
		}

		protected void Application_Start(object sender, EventArgs e)
		{
			XmlConfigurator.Configure();
			Log.Info("Entering Application_Start on Global.asax.cs");
			SettingsDbFunctions = new SettingsAccessDatabaseFunctions();
			SettingsDbFunctions.OpenDatabase(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data"));
			ReferenceServerFunctions = new ReferenceServerFunctions();
			ReferenceServerFunctions.LoadConnectionServers();
			_enableSmartClusterRouting = SettingsDbFunctions.GetProperty<bool>("Settings", "EnableSmartClusterRouting");
			ClusterFunctions = new ClusterFunctions(ReferenceServerFunctions, _enableSmartClusterRouting);
			CookieDomain = ReferenceServerFunctions.GetLocalDomainName();
			AuthenticationFunctions = new AuthenticationFunctions(ClusterFunctions, ReferenceServerFunctions, CookieDomain);
			RouteConfig.RegisterRoutes(RouteTable.Routes);
			Log.Info("Application started, cookie domain=" + CookieDomain + ", smart cluster routing=" + _enableSmartClusterRouting);
		}
	}
}
