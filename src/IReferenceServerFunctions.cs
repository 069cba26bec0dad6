/*
 * Keeps the reference servers: loading and removing them, their debug mode, administrator sign-in
 * against one by name, and the first or all of them.
 */
using System.Collections.Generic;
using Calranex.UnityConnection.RestFunctions;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	public interface IReferenceServerFunctions
	{
		string GetLocalDomainName();
		bool LoadConnectionServers();
		bool RemoveServerNameByName(string pServerName);
		void SetServerDebugMode(bool pDebugEnabled);
		bool AuthenticateAgainstConnectionAsAnAdministrator(string pUserName, string pPassword, string pServerName, out string pError);
		ConnectionServerRest GetFirstReferenceServer();
		List<ConnectionServerRest> GetReferenceServerList();
	}
}
