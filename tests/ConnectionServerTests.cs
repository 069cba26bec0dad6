using System;
using System.Linq;
using System.Threading;
using Calranex.UnityConnection.ClientWebRedirector;
using Xunit;
using ServerState = Calranex.UnityConnection.ClientWebRedirector.ServerState;

namespace ClientWebRedirector.Tests
{
	/// <summary>
	/// The reference server, cluster and authentication functions against the stand-in Connection servers
	/// (stubs/ConnectionServer: 127.0.0.2 and 127.0.0.3 one cluster, 127.0.0.4 standalone), wired as Global wires them
	/// </summary>
	public class ConnectionServerTests : IDisposable
	{
		private const string AdminPw = "Adm1nPw";
		private readonly TestDatabase _test = new TestDatabase();
		private readonly ReferenceServerFunctions _referenceServers = new ReferenceServerFunctions();
		private readonly ClusterFunctions _clusters;

		public ConnectionServerTests()
		{
			Global.SettingsDbFunctions = _test.Db;
			_referenceServers.AddServer("admin", AdminPw, "127.0.0.2");
			// Loading must succeed here, because every test takes its first reference server from
			// this list.
			Assert.True(_referenceServers.LoadConnectionServers());
			_clusters = new ClusterFunctions(_referenceServers, false);
			Global.ReferenceServerFunctions = _referenceServers;
			Global.ClusterFunctions = _clusters;
			// UserCache is static and outlives each test instance, so clearing it keeps a host
			// cached by one test from steering another's sign-in.
			UserCache.ClearCache();
		}

		public void Dispose()
		{
			Global.EnableSmartClusterRouting = false;
			_test.Dispose();
		}

		[Fact]
		public void AdminAuthentication_GoodAndBad()
		{
			string error;
			Assert.True(_referenceServers.AuthenticateAgainstConnectionAsAnAdministrator("admin", AdminPw, "127.0.0.4", out error));
			Assert.False(_referenceServers.AuthenticateAgainstConnectionAsAnAdministrator("admin", "wrong", "127.0.0.4", out error));
			// Only the start of the message is fixed, so the text after the prefix is left free.
			Assert.StartsWith("Failed to authenticate against Connection server:", error);
		}

		[Fact]
		public void LoadConnectionServers_DropsAStoredServerWhoseLoginFails_KeepsOneNotReached()
		{
			_referenceServers.AddServer("admin", "wrong", "127.0.0.4");
			_referenceServers.AddServer("admin", AdminPw, "127.0.0.9");   // nothing answers there
			Assert.True(_referenceServers.LoadConnectionServers());
			Assert.Equal(new[] { "127.0.0.2" }, _referenceServers.GetReferenceServerList().Select(o => o.ServerName));
			Assert.False(_test.Db.DoesServerExistInSettingDatabase("127.0.0.4"));
			Assert.True(_test.Db.DoesServerExistInSettingDatabase("127.0.0.9"));
			Assert.True(_test.Db.DoesServerExistInSettingDatabase("127.0.0.2"));
		}

		[Fact]
		public void RebuildClusterMap_GivesBothClustersWithRolesAndStates_AndUpdateReadsEachServer()
		{
			Assert.True(_clusters.RebuildClusterMap(_referenceServers.GetFirstReferenceServer()));
			var map = _clusters.GetClusterInfo().ToDictionary(o => o.LocationObjectId);
			Assert.Equal(new[] { "loc-cluster-1", "loc-standalone-2" }, map.Keys.OrderBy(o => o));
			Assert.Equal(new[] { "127.0.0.2 Primary Normal", "127.0.0.3 Secondary Normal" },
				map["loc-cluster-1"].Servers.Select(o => o.FQDN + " " + o.ServerRole + " " + o.ServerState));
			Assert.Equal(new[] { "127.0.0.4 Primary Normal" },
				map["loc-standalone-2"].Servers.Select(o => o.FQDN + " " + o.ServerRole + " " + o.ServerState));

			// Marking the server Unknown and then updating proves that the update asks the server
			// again instead of keeping the mapped value.
			map["loc-cluster-1"].Servers[1].ServerState = ServerState.Unknown;
			_clusters.UpdateClusterServerStates();
			Assert.Equal(ServerState.Normal, map["loc-cluster-1"].Servers[1].ServerState);
			Assert.Equal("loc-cluster-1", map["loc-cluster-1"].Servers[1].LocationObjectId);
			Assert.Contains("127.0.0.3</b>, role=Secondary, state=Normal", _clusters.ToString());

			// a rebuild on a timer's thread never shows a reader an empty or part-built map
			var rebuild = new Thread(() => _clusters.RebuildClusterMap(_referenceServers.GetFirstReferenceServer()));
			rebuild.Start();
			// Polls for as long as the rebuild thread runs, and each read must still see both
			// clusters.
			while (rebuild.IsAlive)
				Assert.Equal(2, _clusters.GetClusterInfo().Count);
		}

		[Fact]
		public void GetLeastUsedServerInCluster_PicksAServerThatIsUp()
		{
			Assert.Equal("127.0.0.2", _clusters.GetLeastUsedServerInCluster("127.0.0.2"));   // smart routing off
			Global.EnableSmartClusterRouting = true;                                           // rebuilds the map
			Assert.True(_test.Db.GetProperty<bool>("Settings", "EnableSmartClusterRouting"));
			var cluster = _clusters.GetClusterInfo().Single(o => o.LocationObjectId == "loc-cluster-1").Servers;
			Assert.Equal("127.0.0.4", _clusters.GetLeastUsedServerInCluster("127.0.0.4"));
			Assert.Equal("127.0.0.2", _clusters.GetLeastUsedServerInCluster("127.0.0.3"));
			cluster[1].ServerState = ServerState.OffLine;
			Assert.Equal("127.0.0.2", _clusters.GetLeastUsedServerInCluster("127.0.0.3"));
			cluster[0].ServerState = ServerState.Failover;
			cluster[1].ServerState = ServerState.Normal;
			Assert.Equal("127.0.0.3", _clusters.GetLeastUsedServerInCluster("127.0.0.2"));
			cluster[1].ServerState = ServerState.OffLine;
			Assert.Equal("127.0.0.3", _clusters.GetLeastUsedServerInCluster("127.0.0.2"));   // both down: the less used
			Assert.Equal(new ulong[] { 2, 2 }, cluster.Select(o => o.ClientRedirectionCount));
		}

		// signs in through AuthenticationFunctions as the sign-in page does (its successes need the site: see SiteTests)
		private void SignIn(IAuthenticationFunctions pAuthentication, string pAlias, string pPassword, bool pWebInbox, string pError)
		{
			string error;
			// Only refusals are checked: the call must return false and set the out error to
			// exactly pError.
			Assert.False(pAuthentication.AuthenticateUser(_referenceServers.GetFirstReferenceServer(), pAlias, pPassword, pWebInbox, out error));
			Assert.Equal(pError, error);
		}

		[Fact]
		public void AuthenticateUser_RefusesWithTheReason()
		{
			var authentication = new AuthenticationFunctions(_clusters, _referenceServers, "example.com");
			SignIn(authentication, "alice", "wrong", false, "User name or password not correct, please check your entries and try again");
			SignIn(authentication, "carol", "CarolPw3", true, "Account locked, please contact your administrator.");
			// No global user has this alias, so no home server can be found.
			SignIn(authentication, "nobody", "x", false, "Connection server not found for that login name");
			// a cached server that does not know the user: the search finds her home cluster, which refuses the password
			UserCache.UpdateUser("alice", "127.0.0.4");
			SignIn(authentication, "alice", "wrong", false, "User name or password not correct, please check your entries and try again");
			// A refused sign-in leaves the cached host as it was.
			Assert.Equal("127.0.0.4", UserCache.GetHostsForUser("alice"));
		}
	}
}
