using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Calranex.UnityConnection.RestFunctions;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	/// <summary>
	/// Reference Server functions
	/// </summary>
	public class ReferenceServerFunctions : IReferenceServerFunctions
	{
		// Reference server list
		private List<ConnectionServerRest> _cxnList;

		/// <summary>
		/// Gets the HOST>DOMAIN name
		/// </summary>
		/// <remarks>
		/// No knowledge of Connection is required and this function will not make calls to it. It gets
		/// all the data off the CLR and the host
		/// </remarks>
		/// <returns>Domaiin name on success - blank if nothting can be found</returns>
		public string GetLocalDomainName()
		{
			// DomainName is empty on a host that has no DNS domain configured.
			IPGlobalProperties oComputerProperties = IPGlobalProperties.GetIPGlobalProperties();
			Log.Info("Computer name: " + oComputerProperties.HostName);
			Log.Info("Domain name:" + oComputerProperties.DomainName);
			Log.Info("WINS proxy:" + oComputerProperties.IsWinsProxy);
			return oComputerProperties.DomainName;
		}

		/// <summary>
		/// Gets the list of servers; attempts to log into all the servers
		/// </summary>
		/// <returns>True if at least one login Connection server exists and is available</returns>
		public bool LoadConnectionServers()
		{
			bool oHasConnection = false;
			Log.Debug("Entering LoadConnectionServers on ReferenceServerFunctions.cs");
			// Debug mode is the same for all settings
			bool oIsDebug = Global.SettingsDbFunctions.GetProperty<bool>("Settings", "EnableDebug");

			List<CxnServer> oList = Global.SettingsDbFunctions.GetAllServers();

			// The list is rebuilt from scratch on every load. The first reference server is the
			// first one in database order whose login succeeds.
			_cxnList = new List<ConnectionServerRest>();
			foreach (CxnServer oCxn in oList)
			{
				try
				{
					// Only servers that logged in enter the list. Handlers are attached after
					// construction, so events raised during the login are not logged.
					ConnectionServerRest oCxnServer = new ConnectionServerRest(oCxn.ServerName, oCxn.LoginName, oCxn.Password);
					Log.Info("Attached to reference Connection:" + oCxnServer);
					_cxnList.Add(oCxnServer);
					oCxnServer.DebugEvents += CxnOnDebugEvents;
					oCxnServer.ErrorEvents += CxnOnErrorEvents;
					oCxnServer.DebugMode = oIsDebug;
					oHasConnection = true;
				}
				catch (WebException oEx)
				{
					// the server can't be reached now: it stays in the database and is tried again at the next load
					Log.Error("(error) Failed to reach Connection:" + oEx);
				}
				catch (Exception oEx)
				{
					Log.Error("(error) Failed to log into Connection:" + oEx);
					if (!Global.SettingsDbFunctions.RemoveServerByName(oCxn.ServerName))
					{
						Log.Error("(error) removing server from the database by name:" + oCxn.ServerName);
					}
					else
					{
						Log.Info("Removed server from the database by name:" + oCxn.ServerName);
					}
				}
			}
			return oHasConnection;
		}

		/// <summary>
		/// Removes a server from the list - forces a rebuild of the database and the server list
		/// </summary>
		/// <param name="pServerName">Domain name of server</param>
		/// <returns>True on success</returns>
		public bool RemoveServerNameByName(string pServerName)
		{
			Log.Debug("Entering RemoveServerNameByName on ReferenceServerFunctions.cs");
			if (String.IsNullOrEmpty(pServerName))
			{
				Log.Error("Empty server name passed to RemoveServerNameByName");
				return false;
			}
			if (!Global.SettingsDbFunctions.RemoveServerByName(pServerName))
			{
				Log.Error("(error) removing server from the db database by name:" + pServerName);
				return false;
			}
			Log.Info("Removed server from the db database by name:" + pServerName);
			// The reload logs into every remaining server again and replaces the whole cached
			// list.
			LoadConnectionServers();		// Rebuild the cache list immediately after deleting
			return true;
		}

		/// <summary>
		/// Adds a reference server to the database
		/// </summary>
		/// <param name="pUserName">REST login for the reference server</param>
		/// <param name="pPassword">Password for the login</param>
		/// <param name="pServerName">Domain name of the server</param>
		/// <returns>True on success</returns>
		public bool AddServer(string pUserName, string pPassword, string pServerName)
		{
			Log.Debug("Entering AddServer on ReferenceServerFunctions.cs");
			// Always add as a non-BYOL server when added by the code
			Global.SettingsDbFunctions.AddServerLoginInfo(pServerName, pUserName, 443, pPassword, false);
			return true;
		}

		/// <summary>
		/// Sets the debug mode for all loaded reference servers
		/// </summary>
		/// <param name="pDebugEnabled"></param>
		public void SetServerDebugMode(bool pDebugEnabled)
		{
			if (_cxnList == null)
			{
				return;
			}
			foreach(ConnectionServerRest oServer in _cxnList)
			{
				oServer.DebugMode = pDebugEnabled;
			}
		}

		/// <summary>
		/// Authenticates a REST login as a valid Connection server administrator
		/// </summary>
		/// <param name="pUserName"></param>
		/// <param name="pPassword"></param>
		/// <param name="pServerName"></param>
		/// <param name="pError"></param>
		/// <returns>True on success - pError is meaningless unless this function returns FALSE</returns>
		public bool AuthenticateAgainstConnectionAsAnAdministrator(string pUserName, string pPassword, string pServerName, out string pError)
		{
			Log.Debug("Entering AuthenticateAgainstConnectionAsAnAdministrator on ReferenceServerFunctions.cs");
			pError = "";
			try
			{
				// The connection only proves that the login works and is not kept.
				ConnectionServerRest oCxn = new ConnectionServerRest(pServerName, pUserName, pPassword);
				Log.Info("** Admin Login OK ** for user=" + pUserName + ", to server=" + oCxn);
				// At this point we were able to log in as the admin - that is all we wanted to verify so bail
				return true;
			}
			catch (Exception oEx)
			{
				Log.Warn("(warning) failed to log into Connection server on AdminLoginPage:", oEx);
				pError = "Failed to authenticate against Connection server:" + oEx.Message;
				return false;
			}
		}

		public ConnectionServerRest GetFirstReferenceServer()
		{
			// Null before the first load or when no login succeeded. ClusterFunctions then skips
			// its work.
			if (_cxnList == null || _cxnList.Count == 0)
			{
				return null;
			}
			return _cxnList.First();
		}

		public List<ConnectionServerRest> GetReferenceServerList()
		{
			// This is the live list, null before the first load.
			return _cxnList;
		}

		private void CxnOnErrorEvents(object sender, ConnectionServerRest.LogEventArgs logEventArgs)
		{
			Log.Error(logEventArgs.Line);
		}

		private void CxnOnDebugEvents(object sender, ConnectionServerRest.LogEventArgs logEventArgs)
		{
			Log.Debug(logEventArgs.Line);
		}
	}
}
