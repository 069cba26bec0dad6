using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Xunit;

namespace ClientWebRedirector.Tests
{
	/// <summary>
	/// The page jobs over https against the site and the stand-in Connection servers that the README's command started
	/// </summary>
	public class SiteTests
	{
		private const string AdminPw = "Adm1nPw";

		private static Browser SignedInAdmin()
		{
			// Post names the button first and then field name and value pairs; a successful
			// sign-in ends on /Admin.aspx.
			var browser = new Browser().Send("AdminLogin.aspx")
				.Post("ButtonLogin", "textServername", "127.0.0.2", "textUsername", "admin", "textPassword", AdminPw);
			Assert.Equal("/Admin.aspx", browser.Url.AbsolutePath);
			return browser;
		}

		private static Browser AddServer(Browser pAdmin, string pServer, string pPassword)
		{
			return pAdmin.Send("AddServer.aspx").Post("ButtonLogin", "textServername", pServer, "textUsername", "admin", "textPassword", pPassword);
		}

		// the sign-in needs a reference server: added as an admin adds it
		private static Browser WithReferenceServer()
		{
			var admin = SignedInAdmin();
			return admin.Html.Contains(">127.0.0.2</label>") ? admin : AddServer(admin, "127.0.0.2", AdminPw);
		}

		private static Browser SignIn(string pAlias, string pPassword, bool pWebInbox = false)
		{
			return new Browser().Send("/").Post("ButtonLogin", "textUsername", pAlias, "textPassword", pPassword, "CheckBoxWebInbox", pWebInbox ? "on" : null);
		}

		// the redirect to the home server, and what that server shows for the JSESSIONID cookie handed to the browser
		private static string HomePage(Browser pSignIn, string pExpectedLocation)
		{
			Assert.Equal(HttpStatusCode.Found, pSignIn.Response.StatusCode);
			Assert.Equal(pExpectedLocation, pSignIn.Response.Headers.Location.ToString());
			// Joins every Set-Cookie header and takes the word characters after JSESSIONID=; if
			// there is no such cookie, the value is an empty string.
			var cookie = Regex.Match(string.Join(",", pSignIn.Response.Headers.GetValues("Set-Cookie")), "JSESSIONID=(\\w+)").Groups[1].Value;
			using (var client = new WebClient())
			{
				// Only the captured cookie is sent, so the home server's page shows which session
				// the site handed over.
				client.Headers["Cookie"] = "JSESSIONID=" + cookie;
				return client.DownloadString(pExpectedLocation);
			}
		}

		[Fact]
		public void SignIn_RedirectsToTheHomeServersPcaOrWebInbox_OrSaysWhy()
		{
			WithReferenceServer();
			Assert.Contains("ciscopca of alice on 127.0.0.2", HomePage(SignIn("alice", "AlicePw1"), "https://127.0.0.2/ciscopca/home.do"));
			// now from the cache
			Assert.Contains("ciscopca of alice on 127.0.0.2", HomePage(SignIn("alice", "AlicePw1"), "https://127.0.0.2/ciscopca/home.do"));
			Assert.Contains("inbox of bob on 127.0.0.4", HomePage(SignIn("bob", "BobPw2", true), "https://127.0.0.4/inbox/"));
			Assert.Contains("User name or password not correct", SignIn("bob", "wrong").Html);
			// The locked account and the unknown alias each get a message of their own, separate
			// from the wrong password case.
			Assert.Contains("Account locked, please contact your administrator.", SignIn("carol", "CarolPw3").Html);
			Assert.Contains("Connection server not found for that login name", SignIn("nobody", "x").Html);
		}

		[Fact]
		public void Default_BouncesToTheSignInPageOverHttps()
		{
			// The response read here is the redirect itself, and its Location is the HTTPS root.
			var browser = new Browser().Send("http://127.0.0.1/Default", null, false);
			Assert.Equal("https://127.0.0.1/", browser.Response.Headers.Location.ToString());
			browser.Send("https://127.0.0.1/Default");
			Assert.Equal("/", browser.Url.AbsolutePath);
			Assert.Contains("Sign in to Unity Connection", browser.Html);
		}

		[Fact]
		public void AdminLogin_SignsInOrSaysWhy()
		{
			var browser = new Browser().Send("AdminLogin.aspx");
			// Posting only the server name is refused before any contact with the server.
			Assert.Contains("You must provide a user name", browser.Post("ButtonLogin", "textServername", "127.0.0.2").Html);
			browser.Post("ButtonLogin", "textServername", "127.0.0.2", "textUsername", "admin", "textPassword", "wrong");
			Assert.Contains("Failed to authenticate against Connection server:", browser.Html);
			Assert.Contains("admin::127.0.0.2", SignedInAdmin().Html);
		}

		[Fact]
		public void AdminPages_WithoutASession_GoToAdminLogin()
		{
			// Every admin page, whether named with or without .aspx, ends on the admin sign-in
			// page when there is no session.
			foreach (var page in new[] { "Admin", "AddServer.aspx", "CacheView.aspx", "ClusterView.aspx", "SubDomainMappingView.aspx" })
				Assert.Equal("/AdminLogin.aspx", new Browser().Send(page).Url.AbsolutePath);
		}

		[Fact]
		public void Admin_ShowsTheSiteAndKeepsItsSettings()
		{
			var admin = SignedInAdmin();
			// Expects a four-part numeric version, for example 1.2.3.4.
			Assert.Matches("Version: <span[^>]*>\\d+\\.\\d+\\.\\d+\\.\\d+<", admin.Html);
			Assert.Contains("ClientWebRedirector.log</span>", admin.Html);
			Assert.Contains(">" + IPGlobalProperties.GetIPGlobalProperties().DomainName + "</span>", admin.Html);
			foreach (var checkBox in new[] { "CheckBoxEnableDebug", "CheckBoxUseHostIpAddress", "CheckBoxEnableSmartCacheRouting" })
			{
				// ASP.NET prefixes the control name with its containers, so this is the exact
				// markup of a ticked box.
				var input = "type=\"checkbox\" name=\"ctl00$MainContent2$" + checkBox + "\" checked=\"checked\"";
				admin.Post(checkBox, checkBox, "on");
				// Each box is reloaded after it is ticked and again after it is cleared, so the
				// test checks the stored setting and not just the posted form; every box ends
				// cleared.
				Assert.Contains(input, admin.Send("Admin.aspx").Html);
				admin.Post(checkBox, checkBox, null);
				Assert.DoesNotContain(input, admin.Send("Admin.aspx").Html);
			}

			// smart routing on: the cluster map is rebuilt and the refresh interval can be set
			admin.Post("CheckBoxEnableSmartCacheRouting", "CheckBoxEnableSmartCacheRouting", "on");
			// Turning smart routing on shows the interval list with 10 selected.
			Assert.Contains("<option selected=\"selected\" value=\"10\">", admin.Html);
			admin.Post("DropDownListClusterDataRefreshInterval", "DropDownListClusterDataRefreshInterval", "30");
			Assert.Contains("<option selected=\"selected\" value=\"30\">", admin.Send("Admin.aspx").Html);
			Assert.Contains("127.0.0.3", admin.Send("ClusterView.aspx").Html);
			// Sets the interval back to 10 and switches routing off, so later tests start from the
			// same settings.
			admin.Send("Admin.aspx").Post("DropDownListClusterDataRefreshInterval", "DropDownListClusterDataRefreshInterval", "10");
			admin.Post("CheckBoxEnableSmartCacheRouting", "CheckBoxEnableSmartCacheRouting", null);
		}

		[Fact]
		public void ReferenceServers_AreAddedAndRemoved()
		{
			Assert.Equal("https://127.0.0.1/AddServer.aspx", new Browser().Send("http://127.0.0.1/AddServer.aspx", null, false).Response.Headers.Location.ToString());
			var admin = WithReferenceServer();
			// A wrong password refuses the server with a message, and Cancel then goes back to the
			// admin page.
			Assert.Contains("Failed to authenticate against Connection server:", AddServer(admin, "127.0.0.4", "wrong").Html);
			Assert.Equal("/Admin.aspx", admin.Post("ButtonCancel").Url.AbsolutePath);

			AddServer(admin, "127.0.0.4", AdminPw);
			Assert.Equal("/Admin.aspx", admin.Url.AbsolutePath);
			Assert.Contains(">127.0.0.4</label>", admin.Html);
			Assert.Contains("No servers selected for removal", admin.Post("ButtonRemoveSelectedServer").Html);
			admin.Post("ButtonRemoveSelectedServer", admin.NameOf("127.0.0.4"), "127.0.0.4");
			Assert.DoesNotContain(">127.0.0.4</label>", admin.Send("Admin.aspx").Html);
			Assert.Contains(">127.0.0.2</label>", admin.Html);
		}

		[Fact]
		public void CacheView_ListsSignedInUsers_AndClearEmptiesIt()
		{
			var admin = WithReferenceServer();
			SignIn("alice", "AlicePw1");
			// Signed-in users are listed as alias::server.
			Assert.Contains("alice::127.0.0.2", admin.Send("Admin.aspx").Post("ButtonViewCache").Html);
			// Clearing the cache leaves the shown count at 0, and the cache page then lists
			// {none}.
			Assert.Contains(">0</span>", admin.Send("Admin.aspx").Post("ButtonClearCache").Html);
			Assert.Contains("{none}", admin.Send("CacheView.aspx").Html);
		}

		[Fact]
		public void ClusterView_ShowsTheMap_AndUpdatePollsEachServer()
		{
			var admin = WithReferenceServer();
			Assert.Contains("Cluster info:", admin.Post("ButtonViewClusterInfo").Html);
			admin.Post("ButtonUpdateData");
			Assert.Contains("127.0.0.3</b>, role=Secondary, state=Normal", admin.Html);
			Assert.Contains("127.0.0.4</b>, role=Primary, state=Normal", admin.Html);
		}

		[Fact]
		public void SubDomainMappings_AreAddedRefusedAndDeleted()
		{
			var admin = SignedInAdmin().Post("ButtonEditSubDomainMapping");
			admin.Post("ButtonAddMapping", "textOldSubDomain", "mail", "textNewSubDomain", "webmail");
			// Mappings are listed as old => new, and the delete below uses that same text as the
			// selected value.
			Assert.Contains("value=\"mail => webmail\"", admin.Html);
			// A bare post with no mapping fields is refused with a script alert.
			Assert.Contains("alert(\"Failed adding name remapping\")", admin.Post("ButtonAddMapping").Html);
			Assert.Contains("Only letters and digits are allowed for sub domain names",
				admin.Post("ButtonAddMapping", "textOldSubDomain", "mail.old").Html);
			Assert.Contains("You must provide a subdomain name", admin.Post("ButtonAddMapping", "textOldSubDomain", "").Html);
			admin.Post("buttonDeleteSelected", admin.NameOf("mail => webmail"), "mail => webmail");
			Assert.DoesNotContain("value=\"mail => webmail\"", admin.Send("SubDomainMappingView.aspx").Html);
		}
	}
}
