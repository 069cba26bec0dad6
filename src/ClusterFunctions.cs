using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Timers;
using Calranex.UnityConnection.RestFunctions;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	/// <summary>
	/// Manages server clusters - used only is smart cluster routing is enabled
	/// </summary>
	/// <remarks>
	/// <para>Servers in a cluster are Primary and Secondary servers in the same site. This code is smart and understands that roles
	///  can switch - ie an existing secondary server becomes a primary server. Role-switching will _only_ occur in failover mode</para>
	/// <para>Should cluster-sites be brought online that are not known off the first REST login server, then this code 
	/// _will_ find those servers - but those servers will not be used <b>as redirectors</b> until that reference Connection server is available as well</para>
	/// <para>A non-clustered server uses its FQDN as its "pathway" to the redirectors and is treated as its own cluster in this code.</para>
	/// <para>For a server that is not clustered, only that server will be used for redirections, and never any other cluster server.</para>
	/// </remarks>
	public class ClusterFunctions : IClusterFunctions
	{
		#region Member variables
		/// <summary>
		/// Replaced whole by RebuildClusterMap and never edited in place. It stays null until the
		/// first rebuild, so every reader checks for null first.
		/// </summary>
		private List<ClusterData> _clusterMap;
		private Timer _clusterDataRefreshTimer;
		private Timer _clusterRebuildTimer;
		private double _clusterDataRefreshTimerMs;

		private readonly IReferenceServerFunctions _referenceServerFunctions;
		private double _clusterRebuildTimerMs;
		#endregion

		#region constructor
		/// <summary>
		/// Constructor for the cluster
		/// </summary>
		/// <param name="pReferenceServerfunctions">Pointer to the reference Connection server functions</param>
		/// <param name="pEnableSmartClusterRouting">Smart routes will be used when (if) true </param>
		/// <param name="pClusterRefreshTimerMs">Interval in ms to go off and poll status - has no effect in pEnableSmartClusterRouting == false</param>
		/// <param name="pClusterRebuildTimerMs">Interval in ms to go off and rebuild the list of clusters - has no effect in pEnableSmartClusterRouting == false</param>
		public ClusterFunctions(IReferenceServerFunctions pReferenceServerfunctions, bool pEnableSmartClusterRouting, long pClusterRefreshTimerMs=600000, long pClusterRebuildTimerMs=3600000)
		{
			// A null here would fail later on the first timer tick or status lookup, so it is
			// rejected at construction.
			if (pReferenceServerfunctions == null)
			{
				throw new ArgumentException("Null Reference Server Functions passed to ClusterFunctions constructor");
			}
			_referenceServerFunctions = pReferenceServerfunctions;
			_clusterDataRefreshTimerMs = pClusterRefreshTimerMs;
			_clusterRebuildTimerMs = pClusterRebuildTimerMs;
			// With smart routing off, no timer is created and no map is built, so the map stays
			// null and GetLeastUsedServerInCluster hands back the name it is given.
			if (pEnableSmartClusterRouting)
			{
				// The defaults are 600000 ms (10 minutes) for refresh and 3600000 ms (60 minutes)
				// for rebuild. Constructor values go to the timers as given, without the 5 to 60
				// minute bounds of the setters.
				SetClusterRebuildTimer(_clusterRebuildTimerMs);
				SetClusterDataRefreshTimer(_clusterDataRefreshTimerMs);
				// GetFirstReferenceServer is null until reference servers are loaded. In that case
				// the first refresh tick builds the map instead.
				if (_referenceServerFunctions.GetFirstReferenceServer() != null)
				{
					RebuildClusterMap(_referenceServerFunctions.GetFirstReferenceServer());
				}
			}
		}
		#endregion

		public override string ToString()
		{
			// The result is an HTML fragment meant for a page, not for a log.
			string oRet = "Cluster info:<b>" + DateTime.Now + "</b><br/>";
			if (_clusterMap == null || _clusterMap.Count == 0)
			{
				oRet += "    {empty}";
				return oRet;
			}

			foreach (ClusterData oData in _clusterMap)
			{
				oRet += "   Location Id=" + oData.LocationObjectId + "<br/>";
				foreach (ServerData oSd in oData.Servers)
				{
					oRet += String.Format("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<b>{0}</b>, role={1}, state={2}, client requests={3}, FQDN={5}{4}", oSd.ServerName, oSd.ServerRole, oSd.ServerState, oSd.ClientRedirectionCount, "<br/>", oSd.FQDN);
				}
			}
			return oRet;
		}

		// Smart routing timer settings start here (cluster routing only)
		#region Timer functions
		/// <summary>
		/// Gets the timer interval in ms to go off and poll all the servers in the cluster to get status
		/// </summary>
		/// <returns>Value in ms</returns>
		public double GetClusterDataRefreshTimerMs()
		{
			return _clusterDataRefreshTimerMs;
		}
		
		/// <summary>
		/// Sets the timer interval in ms to go off and poll all the servers in the cluster to get status
		/// </summary>
		/// <param name="pValue">Value in ms - between 5-60 minutes</param>
		/// <returns>False in the value specified is smaller than 5 minutes or larger than 60 minutes</returns>
		public bool SetClusterDataRefreshTimerMs(long pValue)
		{
			// Both bounds are inclusive: 300000 ms is 5 minutes and 3600000 ms is 60 minutes.
			if (pValue < 300000 || pValue > 3600000)
			{
				Log.Error("Invalid value passed to ClusterDataRefreshTimerMs on ClusterFunctions.cs - less than 5 minutes or more than 60 minutes");
				return false;
			}
			_clusterDataRefreshTimerMs = pValue;
			SetClusterDataRefreshTimer(_clusterDataRefreshTimerMs);
			return true;
		}

		/// <summary>
		/// Sets the timer interval in ms to rebuild all the cluster data
		/// </summary>
		/// <param name="pValue">Value in ms - between 5 minutes and 60 minutes</param>
		/// <returns>False in the value specified is smaller than 5 minutes or larger than 60 minutes</returns>
		public bool SetClusterRebuildTimerMs(long pValue)
		{
			// The same inclusive bounds apply as for the refresh interval: 300000 to 3600000 ms.
			if (pValue < 300000 || pValue > 3600000)
			{
				Log.Error("Invalid value passed to ClusterRebuildTimerMs on ClusterFunctions.cs - less than 1 hour or more than 8 minutes");
				return false;
			}
			_clusterRebuildTimerMs = pValue;
			SetClusterRebuildTimer(_clusterRebuildTimerMs);
			return true;
		}

		/// <summary>
		/// Gets the timer inteval in ms to rebuild all the cluster data
		/// </summary>
		/// <returns>Value in ms</returns>
		public double GetClusterRebuildTimerMs()
		{
			return _clusterRebuildTimerMs;
		}

		private void SetClusterRebuildTimer(double pIntervalMs)
		{
			// The old timer is disposed first so that it stops raising Elapsed. Otherwise each
			// call would add another timer firing alongside the previous ones.
			if (_clusterRebuildTimer != null)
			{
				_clusterRebuildTimer.Dispose();
			}
			_clusterRebuildTimer = new Timer();
			_clusterRebuildTimer.Elapsed += OnClusterRebuildTimer;
			_clusterRebuildTimer.Interval = pIntervalMs;
			// System.Timers.Timer repeats by default and raises Elapsed on a thread-pool thread.
			// Rebuilds, refreshes and client redirections can therefore run at the same time.
			_clusterRebuildTimer.Enabled = true;
		}

		private void SetClusterDataRefreshTimer(double pIntervalMs)
		{
			if (_clusterDataRefreshTimer != null)
			{
				_clusterDataRefreshTimer.Dispose();
			}
			_clusterDataRefreshTimer = new Timer();
			_clusterDataRefreshTimer.Elapsed += OnClusterDataRefreshTimer;
			_clusterDataRefreshTimer.Interval = pIntervalMs;
			_clusterDataRefreshTimer.Enabled = true;
		}

		/// <summary>
		/// Occurs whenever its time to fetch data on each server in a cluster
		/// </summary>
		private void OnClusterDataRefreshTimer(object sender, ElapsedEventArgs e)
		{
			Log.Debug("Entering OnClusterDataRefreshTimer on ClusterFunctions.cs");
			// Without a reference server this cycle is skipped; the next tick tries again.
			if (_referenceServerFunctions.GetFirstReferenceServer() == null)
			{
				return;
			}
			// An empty map leaves nothing to refresh, so it is rebuilt before the states are
			// polled.
			if (_clusterMap == null || _clusterMap.Count == 0)
			{
				RebuildClusterMap(_referenceServerFunctions.GetFirstReferenceServer());
			}
			UpdateClusterServerStates();
		}

		/// <summary>
		/// Fires when its time to rebuild the entire cluster map
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnClusterRebuildTimer(object sender, ElapsedEventArgs e)
		{
			Log.Debug("Entering OnClusterRebuildTimer on ClusterFunctions.cs");
			if (_referenceServerFunctions.GetFirstReferenceServer() == null)
			{
				return;
			}
			RebuildClusterMap(_referenceServerFunctions.GetFirstReferenceServer());
		}
		#endregion

		// ------------------------------------ Cluster-oriented functions start here ----------------------
		#region Cluster Functions
		/// <summary>
		/// Gets the cluster information for this cluster
		/// </summary>
		/// <returns>Cluster data or null</returns>
		public List<ClusterData> GetClusterInfo()
		{
			// This is the live list, not a copy. It is null before the first rebuild and may be
			// swapped out by a later one.
			return _clusterMap;
		}

		/// <summary>
		/// Gets the "best" server in a cluster
		/// </summary>
		/// <param name="pServerName"></param>
		/// <returns></returns>
		public string GetLeastUsedServerInCluster(string pServerName)
		{
			Log.Debug("Entering GetLeastUsedServerInCluster on ClusterFunctions.cs");
			// An empty name gives back an empty string, not a server.
			if (String.IsNullOrEmpty(pServerName))
			{
				Log.Error("Empty server name passed to GetLeastUsedServerInCluster on ClusterFunctions.cs");
				return "";
			}
			string oRetServer = pServerName;
			// When routing is off or the map is not built yet, the caller's own server name is
			// returned unchanged.
			if (!Global.EnableSmartClusterRouting || _clusterMap == null)
			{
				return oRetServer;
			}
			foreach (ClusterData oData in _clusterMap)
			{
				// The match is case-insensitive. A matching cluster always holds at least one
				// server, so Servers[0] exists below.
				if (oData.Servers.Any(oServer => oServer.ServerName.Equals(pServerName, StringComparison.InvariantCultureIgnoreCase)))
				{
					// one redirection at a time per cluster, so that no count is lost to another request
					lock (oData)
					{
						// A lone server is counted, and the caller's name is returned rather than
						// the server's FQDN.
						if (oData.Servers.Count == 1)
						{
							oData.Servers[0].ClientRedirectionCount ++;
							return oRetServer;
						}
						else if (oData.Servers[0].ServerState != ServerState.OffLine && oData.Servers[0].ServerState != ServerState.Failover)
						{
							oData.Servers[0].ClientRedirectionCount ++;
							return oData.Servers[0].FQDN;
						}
						else if (oData.Servers[1].ServerState != ServerState.OffLine && oData.Servers[1].ServerState != ServerState.Failover)
						{
							oData.Servers[1].ClientRedirectionCount ++;
							return oData.Servers[1].FQDN;
						}
						else
						{
							// Both servers are OffLine or Failover, so the lower redirection count
							// wins. On a tie Servers[1] is chosen: counts 4 and 4 go to
							// Servers[1].
							if (oData.Servers[0].ClientRedirectionCount < oData.Servers[1].ClientRedirectionCount)
							{
								oData.Servers[0].ClientRedirectionCount ++;
								return oData.Servers[0].FQDN;
							}
							else
							{
								oData.Servers[1].ClientRedirectionCount ++;
								return oData.Servers[1].FQDN;
							}
						}
					}
				}
			}
			// A name found in no cluster is returned unchanged.
			return oRetServer;
		}

		/// <summary>
		/// Rebuilds the entire cluster map
		/// </summary>
		/// <returns>True on success</returns>
		public bool RebuildClusterMap(ConnectionServerRest pCxnServer)
		{
			Log.Debug("Entering RebuildClusterMap on ClusterFunctions.cs");
			// built aside and put in place whole, so that the timers and requests reading the map never see it part-filled
			List<ClusterData> oClusterMap = new List<ClusterData>();
			// A failed rebuild leaves an empty list, never null, so later readers iterate zero
			// clusters.
			if (pCxnServer == null)
			{
				Log.Error("Null Connection server passed to RebuildClusterMap on ClusterFunctions.cs");
				_clusterMap = oClusterMap;
				return false;
			}
			Log.Debug("Entering RebuildClusterMap on ClusterFunctions.cs with reference server:" + pCxnServer);
			List<string> oClusterHeads = GetClusterHeadsInSite(pCxnServer);
			// An empty list also results when the locations could not be fetched.
			if (oClusterHeads.Count == 0)
			{
				Log.Info("No cluster servers found off the provided reference Connection server in RebuildClusterMap:");
				_clusterMap = oClusterMap;
				return false;
			}
			// A failing head makes the result false, but the clusters built from the other heads
			// are still kept.
			bool oRet = true;
			foreach (string oServer in oClusterHeads)
			{
				if (!UpdateClusterNode(oServer, pCxnServer.LoginName, pCxnServer.LoginPw, oClusterMap))
				{
					oRet = false;
				}
			}
			_clusterMap = oClusterMap;
			return oRet;
		}

		/// <summary>
		/// Updates the clusters in the cluster map with status from each of the clusters
		/// </summary>
		/// <returns></returns>
		public void UpdateClusterServerStates()
		{
			Log.Debug("Entering UpdateClusterServerStates on ClusterFunctions.cs");
			// After this rebuild the map is never null, even when the rebuild fails.
			if ( _clusterMap == null || _clusterMap.Count == 0 )
			{
				RebuildClusterMap(_referenceServerFunctions.GetFirstReferenceServer());			
			}
			// The loop works on the list it started with. If a rebuild swaps the map meanwhile,
			// these updates land on the replaced list.
			foreach (ClusterData oData in _clusterMap)
			{
				foreach (ServerData oServer in oData.Servers)
				{
					ServerState oStatus;
					ServerRole oRole;
					string oFQDN;
					string oLocationObjectId;
					// Redirection counts survive a refresh because the objects are kept. They
					// restart at zero after each rebuild, which creates new ServerData objects.
					GetServerStatus(oServer.ServerName, out oStatus, out oRole, out oFQDN, out oLocationObjectId);
					oServer.ServerState = oStatus;
					oServer.ServerRole = oRole;
					oServer.FQDN = oFQDN;
					oServer.LocationObjectId = oLocationObjectId;
				}
			}
		}

		/// <summary>
		/// Returns the status of the current server
		/// </summary>
		/// <param name="pServerName">Server to look for - pass in domain name</param>
		/// <param name="pServerState"></param>
		/// <param name="pServerRole"></param>
		/// <param name="pLocationObjectId"></param>
		/// <param name="pFQDN"></param>
		/// <returns></returns>
		private void GetServerStatus(string pServerName, out ServerState pServerState, out ServerRole pServerRole, out string pFQDN, out string pLocationObjectId)
		{
			Log.Debug("Entering GetServerStatus on ClusterFunctions.cs");
			// These defaults are what an unreachable server reports: OffLine, role Unknown, and
			// empty FQDN and location.
			pServerState = ServerState.OffLine;
			pServerRole = ServerRole.Unknown;
			pLocationObjectId = "";
			pFQDN = "";
			// Pinging first keeps an unreachable host to the 2-second ping timeout before any
			// login is tried.
			if (!PingServer(pServerName) || _referenceServerFunctions.GetFirstReferenceServer() == null)
			{
				return;
			}
			ConnectionServerRest oCxn;
			// First try logging into the target Connection server
			try
			{
				// The first reference server's credentials are reused for every cluster member.
				oCxn = new ConnectionServerRest(pServerName, _referenceServerFunctions.GetFirstReferenceServer().LoginName, _referenceServerFunctions.GetFirstReferenceServer().LoginPw);
			}
			catch (Exception oEx)
			{
				Log.Error("Error attaching to server in GetServerStatus on ClusterFunctions.cs:" + oEx);
				return;
			}
			List<VmsServer> oVms;
			WebCallResult oRes = VmsServer.GetVmsServers(oCxn, out oVms);
			if (!oRes.Success)
			{
				Log.Error("Failed fetching VMSservers on GetServerStatus in ClusterFunctions.cs:" + oRes);
				return;
			}
			// Ok we fetched serves off the node - next see if its us - if it is us we want this code to return ok
			foreach (VmsServer vms in oVms)
			{
				// Only the entry whose HostName matches the pinged name sets the outputs. If none
				// matches, the server stays OffLine even though the login succeeded.
				if (vms.HostName.Equals(pServerName, StringComparison.InvariantCultureIgnoreCase))
				{
					pServerRole = GetServerRole(vms);
					pServerState = GetServerState(vms);
					pFQDN = vms.HostName;
					pLocationObjectId = oCxn.PrimaryLocationObjectId;
				}
			}
		}

		/// <summary>
		/// Returns true if a server as specified by its domain name can be pinged
		/// </summary>
		/// <param name="pServerName">Server name - domain not needed - local host is ok to specify</param>
		/// <returns>True on success</returns>
		private bool PingServer(string pServerName)
		{
			Log.Debug("Entering PingServer on ClusterFunctions.cs for server=" + pServerName);
			Ping oPing = new Ping();
			try
			{
				// The timeout is 2000 ms. A name that cannot be resolved throws, is logged, and is
				// reported as not reachable.
				PingReply oRes = oPing.Send(pServerName, 2000);
				if (oRes != null && oRes.Status == IPStatus.Success)
				{
					return true;
				}
			}
			catch (Exception oEx)
			{
				Log.Error("Error pinging server in ClusterFunctions.cs:" + oEx);
			}
			finally
			{
				oPing.Dispose();
			}
			return false;
		}

		/// <summary>
		/// Updates a single server in the cluster
		/// </summary>
		/// <param name="pServerName">Server to retrieve status on</param>
		/// <param name="pLogin">Login username on that server</param>
		/// <param name="pPassword">Login password</param>
		/// <param name="pClusterMap">The cluster map being rebuilt</param>
		/// <returns></returns>
		private bool UpdateClusterNode(string pServerName, string pLogin, string pPassword, List<ClusterData> pClusterMap)
		{
			ConnectionServerRest oCxn;
			Log.Debug("Entering UpdateClusterNode on ClusterFunctions.cs");
			if (String.IsNullOrEmpty(pServerName))
			{
				Log.Error("Empty server name passed to UpdateClusterNode on ClusterFunctions.cs");
				return false;
			}
			Log.Info("Entering UpdateClusterNode on ClusterFunctions.cs for server=" + pServerName);
			try
			{
				oCxn = new ConnectionServerRest(pServerName, pLogin, pPassword);
				Log.Info("Logged into target server:" + oCxn);
			}
			catch (Exception oEx)
			{
				Log.Error("Failed to log into target Connection Server in UpdateClusterNode on ClusterFunctions.cs:" + oEx);
				return false;
			}
			List<VmsServer> oVms;
			WebCallResult oRes = VmsServer.GetVmsServers(oCxn, out oVms);
			if (!oRes.Success)
			{
				Log.Error("Failure fetching VMS Servers in UpdateClusterNode on ClusterFunctions.cs:" + oRes);
				return false;
			}
			// Clusters are keyed by the connected server's primary location. A second head
			// reporting the same location replaces that cluster's servers instead of adding
			// duplicates.
			ClusterData oClusterServer = pClusterMap.FirstOrDefault(o => o.LocationObjectId == oCxn.PrimaryLocationObjectId); 
			if (oClusterServer == null)
			{
				oClusterServer = new ClusterData(oCxn.PrimaryLocationObjectId);
				pClusterMap.Add(oClusterServer);
			}
			else
			{
				oClusterServer.ClearServers();
			}
			foreach (VmsServer oVmsServer in oVms)
			{
				// LocationObjectId on each server stays unset until the next state refresh.
				ServerData oServer = new ServerData(oVmsServer.HostName);
				oServer.ServerRole = GetServerRole(oVmsServer);
				oServer.ServerState = GetServerState(oVmsServer);
				oServer.FQDN = oVmsServer.HostName;
				oClusterServer.AddServer(oServer);
			}
			return true;
		}

		/// <summary>
		/// Returns a server role from a VMS server
		/// </summary>
		/// <param name="pVmsServer">VMs connection data</param>
		/// <returns>Server role</returns>
		private ServerRole GetServerRole(VmsServer pVmsServer)
		{
			// Any VMS state not listed here gives the role Unknown.
			switch (pVmsServer.ServerState)
			{
				case Calranex.UnityConnection.RestFunctions.ServerState.CuclusterSplitBrain:
				case Calranex.UnityConnection.RestFunctions.ServerState.FormativePrimaryServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.HeartbeatLostBetweenServers:
				case Calranex.UnityConnection.RestFunctions.ServerState.HeartbeatReceivedFromServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.PrimaryControllingServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.PrimaryServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.PrimaryServerFailureInterrupted:
				case Calranex.UnityConnection.RestFunctions.ServerState.VerifyPairedServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.VersionMismatch:
				case Calranex.UnityConnection.RestFunctions.ServerState.VmsOnly:
				case Calranex.UnityConnection.RestFunctions.ServerState.WanFailoverInProcess:
					return ServerRole.Primary;
				case Calranex.UnityConnection.RestFunctions.ServerState.FailoverServerHasBootstrapped:
				case Calranex.UnityConnection.RestFunctions.ServerState.HeartbeatReceivedFromPublisher:
				case Calranex.UnityConnection.RestFunctions.ServerState.LocalFailoverInProcess:
				case Calranex.UnityConnection.RestFunctions.ServerState.OverbuildSecondaryWhenStockSecondaryHasFailedOver:
				case Calranex.UnityConnection.RestFunctions.ServerState.PeerReImagingInProcess:
				case Calranex.UnityConnection.RestFunctions.ServerState.RedirectingSecondaryServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.SecondaryControllingServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.SecondaryServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.SecondaryServerRebootedImmediately:
				case Calranex.UnityConnection.RestFunctions.ServerState.WanFailover:
					return ServerRole.Secondary;
				default:
					return ServerRole.Unknown;
			}
		}

		/// <summary>
		/// Returns the server state for a given server - uses the VMS server to determine this. Only knows if server is
		/// failing over or normal
		/// </summary>
		/// <param name="pVmsServer">VMS server</param>
		/// <returns>Server state</returns>
		private ServerState GetServerState(VmsServer pVmsServer)
		{
			// This never yields OffLine. OffLine comes only from GetServerStatus when a server
			// cannot be reached or logged into, and the Unknown this returns is still treated as
			// routable.
			switch (pVmsServer.ServerState)
			{
				case Calranex.UnityConnection.RestFunctions.ServerState.HeartbeatReceivedFromServer:	
				case Calranex.UnityConnection.RestFunctions.ServerState.PrimaryServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.SecondaryServer:
				case Calranex.UnityConnection.RestFunctions.ServerState.VmsOnly:
					return ServerState.Normal;
				case Calranex.UnityConnection.RestFunctions.ServerState.FailoverServerHasBootstrapped:
				case Calranex.UnityConnection.RestFunctions.ServerState.PrimaryServerFailureInterrupted:
				case Calranex.UnityConnection.RestFunctions.ServerState.WanFailover:
					return ServerState.Failover;
				default:
					return ServerState.Unknown;
			}
		}


		/// <summary>
		/// Finds all cluster heads off a reference Connection server, and sets them as clusters
		/// </summary>
		/// <param name="pCxnServer">Reference Connection server</param>
		/// <returns>A list of cluster heads off the reference server</returns>
		/// <remarks>
		/// Only call this method to rebuild the entire cluster map off the first reference Connection server. 
		/// Doing this on more than one reference Connection server will return incorrect results
		/// </remarks>
		private List<string> GetClusterHeadsInSite(ConnectionServerRest pCxnServer)
		{
			Log.Debug("Entering GetClusterHeadsInSite on ClusterFunctions.cs");
			List<string> oRetDomainList = new List<string>();
			List<Location> oLocations;
			WebCallResult oRes = Location.GetLocations(pCxnServer, out oLocations);
			if (!oRes.Success)
			{
				Log.Error("Error returned fetching locations in GetClusterHeadsInSite on ClusterFunctions.cs:" + oRes);
				return oRetDomainList;
			}
			// Each location yields exactly one entry, and duplicates are not removed.
			foreach (Location oLocation in oLocations)
			{
				// Get the domain name in case configured to use IP - (host address not always a domain name)
				string oDomainName = GetFQDNFromIp(oLocation.HostAddress);
				// if the domain name is blank fall back to the SMTP domain of the location
				if (String.IsNullOrEmpty(oDomainName))
				{
					oRetDomainList.Add(oLocation.SmtpDomain);
				}
				else
				{
					oRetDomainList.Add(oDomainName);
				}
			}
			return oRetDomainList;
		}

		private string GetFQDNFromIp(string locationHostAddress)
		{
			try
			{
				// A host name is resolved to its canonical name and an IP address is
				// reverse-looked-up. Any failure, including a null address, yields an empty string
				// so the caller falls back to the SMTP domain.
				return Dns.GetHostEntry(locationHostAddress).HostName;
			}
			catch (Exception oEx)
			{
				Console.WriteLine(oEx);
				return "";
			}
		}
		#endregion
	}
}
