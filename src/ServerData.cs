using System;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	/// <summary>
	/// Class that holds server data for a single Connection server.
	/// </summary>
	public class ServerData
	{
		// Domain name for this server
		public string ServerName { get; private set; }
		// OffLine, Nornmal or Failover
		public ServerState ServerState { get; set; }
		// Primary, Secondary or Unkown
		public ServerRole ServerRole { get; set; }
		// Count of number of client requests given to this server name
		public ulong ClientRedirectionCount { get; set; }
		// Fully Qualified domain name - in this release, the entire name
		public string FQDN { get; set; }
		// Parent cluster object id. Each cluster of 1 or 2 servers has its own cluster object id
		public string LocationObjectId { get; set; }

		/// <summary>
		/// Constructor for the server data - used the first time a cluster is rebuilt
		/// </summary>
		/// <param name="pServerName"></param>
		public ServerData(string pServerName)
		{
			if (String.IsNullOrEmpty(pServerName))
			{
				throw new ArgumentException("Empty server name passed to ServerData constructor");
			}
			// ServerName is fixed after construction. FQDN can differ from it and becomes empty
			// after a failed refresh.
			ServerName = pServerName;
		}

		public override string ToString()
		{
			return string.Format("Server:{0}, FQDN:{4}, LocationId:{5}, State={1}, Role={2}, redirection count={3}", ServerName, ServerState, ServerRole,
				ClientRedirectionCount, FQDN, LocationObjectId);
		}

		protected bool Equals(ServerData other)
		{
			// The comparison is case-sensitive, while ClusterFunctions matches names
			// case-insensitively.
			return string.Equals(ServerName, other.ServerName);
		}

		public override int GetHashCode()
		{
			// The constructor rejects an empty name, so the null branch is not reached for built
			// objects.
			return (ServerName != null ? ServerName.GetHashCode() : 0);
		}
	}
}
