// Stand-in for Calranex.UnityConnection.RestFunctions, the maker's Unity Connection REST SDK, which is not
// to be fetched. It holds only the members ClientWebRedirector calls, written from those calls: a small
// HTTPS client that talks XML to a Connection server's /vmrest API (here stubs/ConnectionServer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Calranex.UnityConnection.RestFunctions
{
	public enum MethodType { Get, Post }

	/// <summary>
	/// VMS server states as Connection reports them for a cluster member
	/// </summary>
	public enum ServerState
	{
		Unknown, CuclusterSplitBrain, FormativePrimaryServer, HeartbeatLostBetweenServers, HeartbeatReceivedFromServer,
		PrimaryControllingServer, PrimaryServer, PrimaryServerFailureInterrupted, VerifyPairedServer, VersionMismatch, VmsOnly,
		WanFailoverInProcess, FailoverServerHasBootstrapped, HeartbeatReceivedFromPublisher, LocalFailoverInProcess,
		OverbuildSecondaryWhenStockSecondaryHasFailedOver, PeerReImagingInProcess, RedirectingSecondaryServer,
		SecondaryControllingServer, SecondaryServer, SecondaryServerRebootedImmediately, WanFailover
	}

	public class WebCallResult
	{
		public bool Success;
		public int StatusCode;
		public string Url = "";
		public string ResponseText = "";
		public string ErrorText = "";
		public List<string> SetCookieStrings;

		public override string ToString()
		{
			return string.Format("URL={0}, Success={1}, StatusCode={2}, Error={3}", Url, Success, StatusCode, ErrorText);
		}
	}

	public class ConnectionServerRest
	{
		public class LogEventArgs : EventArgs
		{
			public string Line { get; private set; }
			public LogEventArgs(string pLine) { Line = pLine; }
		}

		public event EventHandler<LogEventArgs> DebugEvents;
		public event EventHandler<LogEventArgs> ErrorEvents;

		public string ServerName { get; private set; }
		public string LoginName { get; private set; }
		public string LoginPw { get; private set; }
		public string PrimaryLocationObjectId { get; private set; }
		public bool DebugMode { get; set; }

		static ConnectionServerRest()
		{
			// Connection servers commonly carry self-signed certificates
			ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		}

		public ConnectionServerRest(string pServerName, string pLoginName, string pLoginPw)
			: this(pServerName, pLoginName, pLoginPw, true, false, false)
		{
		}

		/// <summary>
		/// Logs in to the server's REST interface and fetches its own location; throws when the login fails
		/// </summary>
		public ConnectionServerRest(string pServerName, string pLoginName, string pLoginPw, bool pLoginAsAdmin, bool pAllowSelfSignedCertificates,
			bool pDebugMode)
		{
			if (string.IsNullOrEmpty(pServerName) || string.IsNullOrEmpty(pLoginName))
				throw new ArgumentException("Empty server name or login passed to ConnectionServerRest constructor");
			ServerName = pServerName;
			LoginName = pLoginName;
			LoginPw = pLoginPw;
			DebugMode = pDebugMode;
			XElement xml;
			var res = GetXml("locations/local", out xml);
			var location = xml == null ? null : xml.Element("ObjectId");
			// a login the server refused, or no answer (unreachable, timed out, failing)
			if (location == null && (res.StatusCode == 401 || res.StatusCode == 403))
				throw new UnauthorizedAccessException("Login failed to Connection server " + pServerName + ": " + res);
			if (location == null)
				throw new WebException("Login failed to Connection server " + pServerName + ": " + res);
			PrimaryLocationObjectId = location.Value;
		}

		/// <summary>
		/// Makes one HTTP call; a redirect is returned as it comes and never followed
		/// </summary>
		/// <param name="pUrl">full URL</param>
		/// <param name="pMethod">GET, POST...</param>
		/// <param name="pBody">request body, sent when not empty</param>
		/// <param name="pAnonymous">true to send no basic authentication (forms pages), false for the REST interface</param>
		/// <param name="pHeaders">extra headers, may be null</param>
		/// <param name="pReadCookies">fill in SetCookieStrings from the response</param>
		/// <param name="pReadBody">read the response text</param>
		public WebCallResult GetHttpResponse(string pUrl, MethodType pMethod, string pBody, bool pAnonymous, Dictionary<string, string> pHeaders,
			bool pReadCookies, bool pReadBody)
		{
			var res = new WebCallResult { Url = pUrl };
			HttpWebResponse response = null;
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(pUrl);
				request.Method = pMethod.ToString().ToUpperInvariant();
				request.AllowAutoRedirect = false;
				request.Accept = "application/xml";
				if (!pAnonymous)
					request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(LoginName + ":" + LoginPw));
				foreach (var header in pHeaders ?? new Dictionary<string, string>())
				{
					if (header.Key == "Content-Type") request.ContentType = header.Value;
					else if (header.Key == "Accept") request.Accept = header.Value;
					else request.Headers[header.Key] = header.Value;
				}
				if (!string.IsNullOrEmpty(pBody))
				{
					var bytes = Encoding.UTF8.GetBytes(pBody);
					using (var stream = request.GetRequestStream())
						stream.Write(bytes, 0, bytes.Length);
				}
				OnDebug("Calling " + request.Method + " " + pUrl);
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException ex)
				{
					response = ex.Response as HttpWebResponse;
					if (response == null) throw;
				}
				res.StatusCode = (int)response.StatusCode;
				res.Success = res.StatusCode < 400;
				if (pReadCookies)
					res.SetCookieStrings = (response.Headers.GetValues("Set-Cookie") ?? new string[0]).ToList();
				if (pReadBody)
					using (var reader = new StreamReader(response.GetResponseStream()))
						res.ResponseText = reader.ReadToEnd();
			}
			catch (Exception ex)
			{
				res.Success = false;
				res.ErrorText = ex.Message;
			}
			finally
			{
				if (response != null) response.Close();
			}
			if (!res.Success)
			{
				res.ErrorText += " " + res.ResponseText;
				if (ErrorEvents != null) ErrorEvents(this, new LogEventArgs("Failed call: " + res));
			}
			return res;
		}

		// GET a /vmrest path and return the XML answer, or the failure
		internal WebCallResult GetXml(string pPath, out XElement pXml)
		{
			var res = GetHttpResponse("https://" + ServerName + "/vmrest/" + pPath, MethodType.Get, "", false, null, false, true);
			pXml = null;
			try
			{
				if (res.Success) pXml = XElement.Parse(res.ResponseText);
			}
			catch (Exception ex)
			{
				res.Success = false;
				res.ErrorText = "No XML returned: " + ex.Message;
			}
			return res;
		}

		private void OnDebug(string pLine)
		{
			if (DebugMode && DebugEvents != null)
				DebugEvents(this, new LogEventArgs(pLine));
		}

		public override string ToString()
		{
			return string.Format("{0} [{1}] location={2}", ServerName, LoginName, PrimaryLocationObjectId);
		}
	}

	public class GlobalUser
	{
		public string LocationObjectId { get; private set; }

		/// <summary>
		/// Finds a global user by alias (the object id is not looked up here)
		/// </summary>
		public static WebCallResult GetUser(out GlobalUser pUser, ConnectionServerRest pServer, string pObjectId, string pAlias)
		{
			pUser = null;
			XElement xml;
			var res = pServer.GetXml("globalusers?query=" + Uri.EscapeDataString("(Alias is " + pAlias + ")"), out xml);
			var found = res.Success ? xml.Element("GlobalUser") : null;
			if (found != null)
				pUser = new GlobalUser { LocationObjectId = (string)found.Element("LocationObjectId") };
			return res;
		}
	}

	public class Location
	{
		public string HostAddress { get; private set; }
		public string SmtpDomain { get; private set; }

		private static Location FromXml(XElement pXml)
		{
			return new Location
			{
				HostAddress = (string)pXml.Element("HostAddress"),
				SmtpDomain = (string)pXml.Element("SmtpDomain")
			};
		}

		/// <summary>
		/// Fetches a location by object id (the last argument is not used here)
		/// </summary>
		public static WebCallResult GetLocation(out Location pLocation, ConnectionServerRest pServer, string pObjectId, string pUnused)
		{
			XElement xml;
			var res = pServer.GetXml("locations/connectionlocations/" + Uri.EscapeDataString(pObjectId ?? ""), out xml);
			pLocation = res.Success ? FromXml(xml) : null;
			return res;
		}

		public static WebCallResult GetLocations(ConnectionServerRest pServer, out List<Location> pLocations)
		{
			XElement xml;
			var res = pServer.GetXml("locations/connectionlocations", out xml);
			pLocations = res.Success ? xml.Elements("ConnectionLocation").Select(FromXml).ToList() : new List<Location>();
			return res;
		}
	}

	public class VmsServer
	{
		public string HostName { get; private set; }
		public ServerState ServerState { get; private set; }

		/// <summary>
		/// Fetches the servers of the cluster that the given server belongs to
		/// </summary>
		public static WebCallResult GetVmsServers(ConnectionServerRest pServer, out List<VmsServer> pServers)
		{
			XElement xml;
			var res = pServer.GetXml("vmsservers", out xml);
			pServers = res.Success
				? xml.Elements("VmsServer").Select(o => new VmsServer
				{
					HostName = (string)o.Element("HostName"),
					ServerState = (ServerState)Enum.Parse(typeof(ServerState), (string)o.Element("ServerState"))
				}).ToList()
				: new List<VmsServer>();
			return res;
		}
	}
}
