using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	/// <summary>
	/// Thread-safe cache of the last server each user (by alias) signed in to
	/// </summary>
	public static class UserCache
	{
		public class CachedUser
		{
			public string Alias { get; set; }
			public string HostServer { get; set; }
		}

		private static readonly ConcurrentDictionary<string, CachedUser> _users = new ConcurrentDictionary<string, CachedUser>();

		public static int GetCacheCount
		{
			get { return _users.Count; }
		}

		public static void ClearCache()
		{
			_users.Clear();
		}

		/// <summary>
		/// A copy of the cache, keyed by alias
		/// </summary>
		public static Dictionary<string, CachedUser> GetAll()
		{
			return new Dictionary<string, CachedUser>(_users);
		}

		/// <summary>
		/// The server the user last signed in to - blank if not known
		/// </summary>
		public static string GetHostsForUser(string pAlias)
		{
			CachedUser oUser;
			return pAlias != null && _users.TryGetValue(pAlias, out oUser) ? oUser.HostServer : "";
		}

		public static void UpdateUser(string pAlias, string pHostServer)
		{
			_users[pAlias] = new CachedUser { Alias = pAlias, HostServer = pHostServer };
		}
	}
}
