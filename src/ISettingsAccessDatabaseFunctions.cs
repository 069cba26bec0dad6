/*
 * Reads and writes the settings database opened from a folder: typed values addressed by table and
 * column, stored server logins with optional proxy credentials, and old-to-new subdomain mappings.
 * OpenDatabase has to run before the other calls, as Application_Start does.
 */
using System.Collections.Generic;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	public interface ISettingsAccessDatabaseFunctions
	{
		bool OpenDatabase(string pPathToMdbFolder = "");
		T GetProperty<T>(string pTableName, string pColumnName);
		bool SetProperty<T>(string pTableName, string pColumnName, object pValue);
		void AddServerLoginInfo(string pConnectionServerName, string pConnectionLoginName, long pConnectionPort, string pConnectionPassword,
			bool pIsRootLogin = false, string pHttpProxyLoginName = "", string pHttpProxyLoginPw = "", bool pIncludeProxyInfo = false);
		bool RemoveServerByName(string pConnectionServerName);
		List<CxnServer> GetAllServers();
		Dictionary<string, string> GetSubDomainMappings();
		bool AddSubDomainMapping(string pOldSubDomain, string pNewSubDomain);
		bool RemoveSubDomainMapping(string pOldSubDomain);
	}
}
