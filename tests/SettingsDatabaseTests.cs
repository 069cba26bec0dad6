/*
 * Tests the settings database layer directly against a throwaway copy of settings_clean.mdb. Each
 * test gets its own folder and opened database from TestDatabase and deletes it afterwards. The
 * tests check that the layer stores, reads and removes server sign-ins, sub domain mappings,
 * properties and schema, and fills a server drop-down. Parallel runs are switched off for the
 * whole assembly, so only one test touches the files and the site at a time.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Calranex.UnityConnection.ClientWebRedirector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientWebRedirector.Tests
{
	/// <summary>
	/// A fresh copy of settings_clean.mdb in a folder of its own, opened through the site's own code
	/// </summary>
	public sealed class TestDatabase : IDisposable
	{
		/// <summary>
		/// A random name under the temp folder, so each instance gets a folder of its own and
		/// leftovers from a failed run do not collide.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		public readonly SettingsAccessDatabaseFunctions Db = new SettingsAccessDatabaseFunctions();

		public TestDatabase()
		{
			Directory.CreateDirectory(Folder);
			// Copies the clean file from the test run's working folder; the copy throws if it is
			// missing there.
			File.Copy("settings_clean.mdb", Path.Combine(Folder, "settings_clean.mdb"));
			Assert.True(Db.OpenDatabase(Folder));
		}

		public void Dispose()
		{
			// Closes the database before the recursive delete so the delete does not meet a file
			// still in use.
			Db.CloseDatabase();
			Directory.Delete(Folder, true);
		}
	}

	/// <summary>
	/// xUnit builds a new instance for every test, so the field initializer gives each test a
	/// freshly copied database and Dispose removes it after the test.
	/// </summary>
	public class SettingsDatabaseTests : IDisposable
	{
		private readonly TestDatabase _test = new TestDatabase();
		private SettingsAccessDatabaseFunctions Db { get { return _test.Db; } }

		public void Dispose() { _test.Dispose(); }

		[Fact]
		public void OpenDatabase_CopiesTheCleanFile_FailsWithoutIt_AndCloseDatabaseCloses()
		{
			// Only settings_clean.mdb was copied in, so this checks that OpenDatabase created
			// settings.mdb from it.
			Assert.True(File.Exists(Path.Combine(_test.Folder, "settings.mdb")));
			// A folder that does not exist makes OpenDatabase return false instead of throwing.
			Assert.False(new SettingsAccessDatabaseFunctions().OpenDatabase(Path.Combine(_test.Folder, "missing")));
			Db.AddServerLoginInfo("cxn1", "admin", 443, "secret");
			Db.CloseDatabase();
			// The server was just added, so an empty list shows that nothing is read once the
			// database is closed.
			Assert.Empty(Db.GetAllServers());
		}

		[Fact]
		public void SubDomainMappings_AddedListedRefusedRemovedAndApplied()
		{
			Assert.True(Db.AddSubDomainMapping("mail", "webmail"));
			// A second mapping for the same old name is refused, and the first mapping stays in
			// place.
			Assert.False(Db.AddSubDomainMapping("mail", "other"));
			Assert.False(Db.AddSubDomainMapping("", "other"));
			Assert.Equal("webmail", Db.GetSubDomainMappings()["mail"]);
			// Only a host part equal to the old name is rewritten: mail becomes webmail, and the
			// path /inbox/ is kept as is.
			Assert.Equal("https://webmail/inbox/", Db.ReplaceSubDomainMappingsInUrl("https://mail/inbox/"));
			Assert.Equal("https://other/inbox/", Db.ReplaceSubDomainMappingsInUrl("https://other/inbox/"));
			// the lock is released: a request on another thread can change the mappings at once
			var removed = false;
			var otherThread = new Thread(() => removed = Db.RemoveSubDomainMapping("mail"));
			otherThread.Start();
			otherThread.Join();
			Assert.True(removed);
			Assert.Empty(Db.GetSubDomainMappings());
			Assert.Equal("https://mail/inbox/", Db.ReplaceSubDomainMappingsInUrl("https://mail/inbox/"));
		}

		[Fact]
		public void ServerLoginInfo_AddedUpdatedReadFoundAndRemoved()
		{
			Db.AddServerLoginInfo("cxn1", "admin", 443, "secret", false, "proxy", "proxypw", true);
			string login, password, proxyLogin, proxyPassword;
			long port;
			Assert.True(Db.GetServerLoginInfo("cxn1", false, out login, out port, out password, out proxyLogin, out proxyPassword));
			// The port comes back as long, so the expected value must be 443L: a boxed int 443
			// would not equal it.
			Assert.Equal(new object[] { "admin", 443L, "secret", "proxy", "proxypw" }, new object[] { login, port, password, proxyLogin, proxyPassword });

			// Adding under an existing name replaces the entry, which is why GetAllServers still
			// holds a single row.
			Db.AddServerLoginInfo("cxn1", "admin2", 8443, "secret2");
			Assert.True(Db.GetServerLoginInfo("cxn1", false, out login, out port, out password));
			Assert.Equal(new object[] { "admin2", 8443L, "secret2" }, new object[] { login, port, password });
			var servers = Db.GetAllServers();
			Assert.Single(servers);
			Assert.Equal("secret2", servers[0].Password);

			// the password is stored encrypted
			var factory = DbProviderFactories.GetFactory("Mono.Data.Sqlite");
			using (var connection = factory.CreateConnection())
			{
				// The .mdb file is opened with the SQLite provider, so its raw column can be read
				// without the class under test.
				connection.ConnectionString = "Data Source=" + Path.Combine(_test.Folder, "settings.mdb");
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = "SELECT PWHash FROM Servers";
				var stored = (string)command.ExecuteScalar();
				Assert.NotEqual("secret2", stored);
				Assert.Equal("secret2", Db.Decrypt(stored));

				Assert.True(Db.DoesServerExistInSettingDatabase("cxn1"));
				// The same server is not found when the true flag is passed; cxn1 was added with
				// false.
				Assert.False(Db.DoesServerExistInSettingDatabase("cxn1", true));
				// removal takes the local Windows user's entry only
				command.CommandText = "INSERT INTO Servers (ServerName, WindowsLoginName, RootLogin) VALUES ('cxn1', 'someone else', 0)";
				command.ExecuteNonQuery();
				// Only the current user's row goes, so a second removal returns false, yet
				// GetAllServers still lists the other user's cxn1.
				Assert.True(Db.RemoveServerByName("cxn1"));
				Assert.False(Db.DoesServerExistInSettingDatabase("cxn1"));
				Assert.False(Db.RemoveServerByName("cxn1"));
				Assert.Equal(new[] { "cxn1" }, Db.GetAllServers().Select(o => o.ServerName));
			}

			// a name with spaces around it is stored and updated trimmed
			Db.AddServerLoginInfo(" cxn2 ", "admin", 443, "secret");
			Assert.True(Db.GetServerLoginInfo("cxn2", false, out login, out port, out password));
			Assert.Equal(new object[] { "admin", 443L, "secret" }, new object[] { login, port, password });
		}

		[Fact]
		public void Properties_AreStoredAndReadBack()
		{
			// In the clean file EnableDebug reads false until it is set.
			Assert.False(Db.GetProperty<bool>("Settings", "EnableDebug"));
			Assert.True(Db.SetProperty<bool>("Settings", "EnableDebug", true));
			Assert.True(Db.GetProperty<bool>("Settings", "EnableDebug"));
			Assert.False(Db.GetProperty<bool>("Settings", "EnableSmartClusterRouting"));
			// An unknown column makes SetProperty fail and GetProperty fall back to the type's
			// default, false.
			Assert.False(Db.SetProperty<bool>("Settings", "NoSuchColumn", true));
			Assert.False(Db.GetProperty<bool>("Settings", "NoSuchColumn"));
		}

		[Fact]
		public void SchemaHelpers_FindAndAddTablesAndColumns()
		{
			Assert.True(Db.DoesTableExist("Settings"));
			Assert.False(Db.DoesTableExist("Extra"));
			Assert.True(Db.AddTableToAccessDatabase("Extra"));
			Assert.True(Db.DoesTableExist("Extra"));
			Assert.False(Db.DoesColumnExists("Extra", "Note"));
			Assert.True(Db.AddColumnToAccessTable("Extra", "Note", "TEXT(50)"));
			Assert.True(Db.DoesColumnExists("Extra", "Note"));
			Assert.True(Db.DoesColumnExists("Servers", "PWHash"));
			// Adding a column that already exists returns false.
			Assert.False(Db.AddColumnToAccessTable("Extra", "Note", "TEXT(50)"));
		}

		[Fact]
		public void FillInDropDownServerList_ListsTheStoredServers()
		{
			Db.AddServerLoginInfo("cxn1", "admin", 443, "secret");
			Db.AddServerLoginInfo("cxn2", "admin", 443, "secret");
			Db.AddServerLoginInfo("root1", "root", 443, "secret", true);
			using (var comboBox = new ComboBox())
			{
				Db.FillInDropDownServerList(comboBox);
				// The order of the items is not checked, so both lists are sorted before they are
				// compared; root1 must not appear.
				Assert.Equal(new[] { "cxn1", "cxn2" }, new[] { comboBox.Items[0], comboBox.Items[1] }.Select(o => o.ToString()).OrderBy(o => o));
				Assert.Equal(2, comboBox.Items.Count);
				// Filling the list also selects the first entry.
				Assert.Equal(0, comboBox.SelectedIndex);
			}
		}
	}
}
