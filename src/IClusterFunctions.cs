/*
 * Manages the cluster map: its two timer periods in milliseconds, rebuilding it from a server,
 * refreshing states, and picking the least used server.
 */
using System.Collections.Generic;
using Calranex.UnityConnection.RestFunctions;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	public interface IClusterFunctions
	{
		double GetClusterDataRefreshTimerMs();
		bool SetClusterDataRefreshTimerMs(long pValue);
		double GetClusterRebuildTimerMs();
		bool SetClusterRebuildTimerMs(long pValue);
		List<ClusterData> GetClusterInfo();
		string GetLeastUsedServerInCluster(string pServerName);
		bool RebuildClusterMap(ConnectionServerRest pCxnServer);
		void UpdateClusterServerStates();
	}
}
