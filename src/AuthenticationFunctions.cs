using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading.Tasks;
using Calranex.UnityConnection.RestFunctions;  //REST web interface functions

namespace Calranex.UnityConnection.ClientWebRedirector
{
    
    /// <summary>
    /// Logs a user in by trying the cached host first, then searching every reference server in
    /// parallel for the alias. On success it sets a JSESSIONID cookie and queues a redirect on the
    /// current response.
    /// </summary>
    public class AuthenticationFunctions : IAuthenticationFunctions
    {
        //global function references and the default cookie domain
        private readonly IClusterFunctions _clusterFunctions;
        private readonly IReferenceServerFunctions _referenceServerFunctions;
        private readonly string _cookieDomain;


        /// <summary>
        /// All three dependencies are required. A null reference or an empty cookie domain throws
        /// here, so no later method has to check them.
        /// </summary>
        public AuthenticationFunctions(IClusterFunctions pClusterFunctions, IReferenceServerFunctions pReferenceServerFunctions, string pCookieDomain) 
        {
            //allow dependency injection of dependent function references 
            if (pClusterFunctions == null)
                throw new ArgumentException("Null cluster functions reference passed to AuthenticationFunctions constructor");
            if (pReferenceServerFunctions == null)
                throw new ArgumentException("Null reference server functions reference passed to AuthenticationFunctions constructor");
            if (string.IsNullOrEmpty(pCookieDomain))
                throw new ArgumentException("Empty cookie domain string passed to AuthenticationFunctions constructor");

            _clusterFunctions = pClusterFunctions;
            _referenceServerFunctions = pReferenceServerFunctions;
            _cookieDomain = pCookieDomain;
        }

        /// <summary>
        /// Returns true only after a login has succeeded and its cookie and redirect are on the
        /// response. pError is "" on success and otherwise holds a message meant for the end user.
        /// The cached host is always tried before the reference-server search.
        /// </summary>
        public bool AuthenticateUser(ConnectionServerRest pCxnServer, string pAlias, string pPassword, bool pLoadWebInbox,  out string pError)
        {
            Log.Debug("Entering AuthenticateUser with Alias=" + pAlias);
            Log.Info("** starting login sequence for alias="+pAlias+" **");
            pError = "";

            //get host-server info from cache
            var host = UserCache.GetHostsForUser(pAlias);

            //store failures solely for server selection - but only from the cache lookup case
            var serverList = new List<string>();

            //if we know the server and have established a cached record of it then see if the user validates
            if (!string.IsNullOrEmpty(host))
            {
                //make an attempt to validate against the cached user-server combination.  Chances are pretty decent
                //that this is valid - particularly if the cache was just loaded.
                if (UserValidatesAgainstServer(pCxnServer, pLoadWebInbox, pAlias, pPassword, host, out pError, out serverList))
                {
                    pError = "";
                    return true;
                }
                //if the match had been cached for a long time then there's a chance that the user-host combination has
                //moved.  We'll determine that - and recache - later in the authentication path.
            }

            //the else condition is that we didn't assume anything based on cached info, so now look for an Alias match
            //on reference servers that have been established previously.

            //search all reference servers - return the first match or none
            ConnectionServerRest cxnServerThatFoundTheMatch;
            // host is reused for the looked-up server. The second attempt goes through the
            // reference server that found the alias, not pCxnServer.
            host = FindAliasReference(pAlias, out cxnServerThatFoundTheMatch);
            if (string.IsNullOrEmpty(host))
            {
                //alias not found on any reference server - cannot proceed 
                pError = "Connection server not found for that login name";
                Log.Info("Server not found for user by alias=" + pAlias);
                return false;
            }

            //the server in the cluster we're using when working from a cached match has already been tried so we don't need to 
            //re-double back on ourselves again - the hosting server is not in the cluster (obviously) and not the last attempt, so we only have a few possibilities here - one being that there was a single server cluster which would only happen for a missed alias match.  In  that case the first servers match will be the same as attempted and we can simply skip.
            if (serverList.Contains(host, StringComparer.InvariantCultureIgnoreCase)) 
                return false;

            //validate against the preferred server identified
            if (UserValidatesAgainstServer(cxnServerThatFoundTheMatch, pLoadWebInbox, pAlias, pPassword, host, out pError, out serverList))
            {
                // Reaching here means the looked-up server differs from the one already tried from
                // the cache, so a second network round of login is made.
                pError = "";
                return true;
            }
            return false;
        }

        /// <summary>
        /// pServerList is always a new list. After a failed attempt it holds the one server that
        /// was actually tried: the least-used server in pHost's cluster, which need not be pHost.
        /// An empty pHost returns false with an empty list and an empty pError.
        /// </summary>
        private bool UserValidatesAgainstServer(ConnectionServerRest pCxnServer, bool pLoadWebInbox, string pAlias, string pPassword, string pHost, 
            out string pError, out List<string> pServerList)
        {
            Log.Debug("Entering UserValidatesAgainstServer on Default.aspx.cs");

            pError = "";
            pServerList = new List<string>();
            if (string.IsNullOrEmpty(pHost))
            {
                Log.Warn("Empty host name passed to UserValidatesAgainstServer on AuthenticationFunctions.cs");
                return false;
            }

            // "" selects PCA and "inbox/" selects the web inbox. LoginToTargetDestination and
            // GetJsessionId compare against this exact string, so all three must stay identical.
            var destination = "";
            if (pLoadWebInbox)
                destination = "inbox/";

            //look for a lightly used server in the cluster
            var leastUsedInCluster = _clusterFunctions.GetLeastUsedServerInCluster(pHost);
                
            //try the authentication path against the best host we've found
            if (AttemptAuthenticationOfUserAgainstServer(pCxnServer, pAlias, pPassword, leastUsedInCluster, destination, out pError)) return true;
            
            //we've eliminated cached, preferred and cluster host - return failure to find the server (which is trouble)
            //caller has to know this failed (check it's not already in the list) since it's specifically the lookup path
            //that may fail and we're not needing to "redirect" in this case                                                   
            pServerList.Add(leastUsedInCluster);

            return false;
        }

        //returns true if the alias is validated against the target server
        private bool AttemptAuthenticationOfUserAgainstServer (ConnectionServerRest pCxnServer, string pAlias, string pPassword, 
            string pServerName, string pDestination, out string pError)
        {
            // Two round trips to the same server, in this order: fetch a JSESSIONID from the
            // unauthenticated page, then post the credentials under that session. The login post
            // is only valid for a session issued by the same server.
            Log.Debug("Entering AttemptAuthenticationOfUserAgainServer - Searching for Alias=" + pAlias + " on server=" + pServerName);

            // The base address always ends in "/" so relative paths such as "inbox/" or
            // "ciscopca/home.do" can be appended directly.
            var baseAddress = "https://" + pServerName + "/";

            //grab the target cookie from the non-auth PCA page
            var jSessionId = GetJsessionId(pCxnServer, baseAddress, pDestination);

            //couldn't establish the cookie for some reason
            if (string.IsNullOrEmpty(jSessionId))
            {
                pError = "Error getting session info from Connection - please contact your administrator";
                Log.Error("(error) fetching JSESSIONID from base CPCA web page");
                return false;
            }

            //attempt to authenticate against the negotiated server - using a target server-cluster i-net domain
            var result = LoginToTargetDestination(pCxnServer, baseAddress, pAlias, pPassword, jSessionId, pDestination); 

            //decide on an outcome                  
            if (result != AuthenticationResults.Authenticated)
            {
                // Only AccountLocked gets its own message. Every other result, including transport
                // failures that were mapped to PasswordInvalid, shows the wrong-credentials text.
                pError = result == AuthenticationResults.AccountLocked ? "Account locked, please contact your administrator." : "User name or password not correct, please check your entries and try again";
                Log.Error("(error) failed to log into destination:"+result);
                return false;
            }

            //keep the cache updated with the last known good user-server pairing
            UserCache.UpdateUser(pAlias, pServerName);
            pError = "";

            // By this point LoginToTargetDestination has already queued the redirect, and the
            // cache now points at the server actually logged into.
            Log.Info("Redirected client to destination:" + pServerName);
            return true;
        }

        //attempts login to configured destination (PCA or Inbox)
        private AuthenticationResults LoginToTargetDestination(ConnectionServerRest pCxnServer, string pBaseAddress, string pUserName, string pPassword, 
            string pJsessionId, string pSubTarget)
        {
            // On success this writes a cookie and a redirect through HttpContext.Current. It must
            // therefore run on the request thread, not inside the background tasks used by
            // FindAliasReference.
            Log.Debug("Entering LoginToTargetDestination with address=" + pBaseAddress);

            AuthenticationResults result;
            if (pSubTarget == "inbox/")
            {
                Log.Debug("LoginToTargetDestination :: AuthenticateAgainstInbox ");
                result = AuthenticateAgainstInbox(pCxnServer, pBaseAddress, pUserName, pPassword, pJsessionId);
            }
            else
            {
                Log.Debug("LoginToTargetDestination :: AuthenticateAgainstCalranexPca ");
                result = AuthenticateAgainstCalranexPca(pCxnServer, pBaseAddress, pUserName, pPassword, pJsessionId);
            }

            // Failures return before the response is touched, so no cookie or redirect is sent for
            // a failed login.
            if (result != AuthenticationResults.Authenticated)
                return result;
            

            //redirect the requesting client's browser to authenticated client (inbox) - adding a cookie for jsessionid to the client
            //conditional by a configuration setting - so here's a work-around for that logic
            if (string.IsNullOrEmpty(pSubTarget))
            {
                // Empty sub-target means PCA, and the client is sent to the PCA home page. The
                // leading "." widens the cookie to every host under the domain, e.g. a cookie
                // domain of corp.local gives .corp.local.
                var cookie = new HttpCookie("JSESSIONID", pJsessionId + "; Domain=." + _cookieDomain + "; Secure; SameSite=Lax; HttpOnly");
                HttpContext.Current.Response.Cookies.Add(cookie);
                HttpContext.Current.Response.Redirect(pBaseAddress + "ciscopca/home.do", false);        //adding false eliminates the ThreadAbortedException
                Log.Debug("LoginToTargetDestination: redirection to PCA sent to requesting client");
                return AuthenticationResults.Authenticated;
            }

            // Any non-empty sub-target lands here. UserValidatesAgainstServer only ever produces
            // "inbox/".
            var cookie2 = new HttpCookie("JSESSIONID", pJsessionId + "; SameSite=Lax")
            {
                Domain = "." + _cookieDomain,
                Secure = true,
                HttpOnly = true
            };
            HttpContext.Current.Response.Cookies.Add(cookie2);
            HttpContext.Current.Response.Redirect(pBaseAddress + pSubTarget, false);        //adding false eliminates the ThreadAbortedException
            Log.Debug("LoginToTargetDestination: redirection to web inbox sent to requesting client");

            return AuthenticationResults.Authenticated;
        }

        //attempt to establish the jsessionid cookie - doing a web request/response for the target and then scavenging the
        //results from the cookies returned.
        private string GetJsessionId(ConnectionServerRest pCxnServer, string pBaseAddress, string pDestination)
        {
            // Returns "" on any failure, and callers treat an empty id as failure. The page
            // fetched must match the later login path so the session belongs to the same web
            // application.
            Log.Debug("Entering GetJsessionId with address=" + pBaseAddress);
            
            //get an unauthenticated request form - either the PCA page or the web inbox page
            var headers = new Dictionary<string, string>();
            Log.Debug("pDestination : " + pDestination);
            string getPostSource;
            // Any value other than "inbox/", including "", fetches the PCA home page.
            if (pDestination=="inbox/")
            {
                getPostSource = "inbox/";
            }
            else
            {
                getPostSource = "ciscopca/home.do";
            }
            var result = pCxnServer.GetHttpResponse(pBaseAddress + getPostSource, MethodType.Get, "", true, headers,true,false);

            //check the form result
            if (!result.Success || result.SetCookieStrings == null)
            {
                Log.Error("(error) initiating PCA/inbox link in GetJsessionId:" + result);
                return "";
            }

            //pull out the jsessionid cookie string
            foreach (var thisString in result.SetCookieStrings)
            {
                //these will look like:
                //JSESSIONID=5C443CC02DCE6FF9FE57E57536B6A788; Path=/inbox/
                if (!thisString.Contains("JSESSIONID=")) continue;
                // With a cookie like the sample above, splitting on '=' leaves the id followed by
                // "; Path" in element 1. The text before the first ';' is the id. Only the first
                // cookie string containing JSESSIONID= is used.
                var stringStart = thisString.Split('=');
                var stringEnd = stringStart[1].IndexOf(';');
                return stringStart[1].Substring(0, stringEnd);
            }
            return "";
        }

        //authenticate against the target server using the cookied credentials
        private AuthenticationResults AuthenticateAgainstCalranexPca(ConnectionServerRest pCxnServer, string pBaseAddress, string pUserName, 
            string pPassword, string pJsessionId)
        {
            // Form login against PCA. A 302 is the only status counted as success. Any other
            // status is a failure, and the body is then searched for lock text.
            Log.Debug("Entering AuthenticateAgainstCalranexPca with address=" + pBaseAddress + ", username=" + pUserName);

            //submit the alias and password to the CPCA URL in the form
            var headers = new Dictionary<string, string>();
            // The body is form-encoded, so the alias and password are URL-encoded in the post. An
            // '&' or '=' in a password would otherwise split or end the field.
            headers.Add("Content-Type", "application/x-www-form-urlencoded");
            headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            //include a cookie containing the jsessionid to coordinate with the session already established 
            headers.Add("Cookie", "JSESSIONID=" + pJsessionId +";Path=/ciscopca/; Secure");
                            
            //make a web call to post the forms login
            var result = pCxnServer.GetHttpResponse(pBaseAddress + "ciscopca/j_security_check", MethodType.Post, 
                "j_username=" + HttpUtility.UrlEncode(pUserName) + "&j_password=" + HttpUtility.UrlEncode(pPassword), true, headers, false, true);

            // A transport failure is reported as PasswordInvalid, so the user sees the
            // wrong-credentials message.
            if (!result.Success)
            {

                Log.Error("(error) authenticating user:" + result);
                return AuthenticationResults.PasswordInvalid;
            }

            // A successful form login answers with a redirect. Any other status, such as 200 with
            // the login page again, means the credentials were refused.
            if (result.StatusCode != 302)
            {
                // The lock phrases are matched verbatim. If the server's wording differs, a locked
                // account is reported as a bad password.
                return result.ResponseText.Contains("Account is locked, contact administrator.") | result.ResponseText.Contains("Account has been locked")
                    ? AuthenticationResults.AccountLocked
                    : AuthenticationResults.PasswordInvalid;
            }

            return AuthenticationResults.Authenticated;
        }

        //authenticate against the target server with inbox using the cookied credentials
        private AuthenticationResults AuthenticateAgainstInbox(ConnectionServerRest pCxnServer, string pBaseAddress, string pUserName, 
            string pPassword, string pJsessionId)
        {
            // Same flow as the PCA login, except that both the post and the session cookie use the
            // /inbox/ path.
            Log.Debug("Entering AuthenticateAgainstInbox with address=" + pBaseAddress + ", username=" + pUserName);

            //submit the alias and password to the inbox URL in the form
            var headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/x-www-form-urlencoded");
            headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            //include a cookie containing the jsessionid to coordinate with the session already established 
            headers.Add("Cookie", "JSESSIONID=" + pJsessionId + ";Path=/inbox/; Secure");

            var result = pCxnServer.GetHttpResponse(pBaseAddress + "inbox/j_security_check", MethodType.Post,
                "j_username=" + HttpUtility.UrlEncode(pUserName) + "&j_password=" + HttpUtility.UrlEncode(pPassword), true, headers, false, true);            

            //evaluate the call result
            if (!result.Success)
            {
                Log.Error("(error) authenticating user:" + result);
                return AuthenticationResults.PasswordInvalid;
            }

            // Same rule as PCA: only a 302 counts as authenticated.
            if (result.StatusCode != 302)
            {
                return result.ResponseText.Contains("Account is locked, contact administrator.") || result.ResponseText.Contains("Account has been locked") 
                    ? AuthenticationResults.AccountLocked 
                    : AuthenticationResults.PasswordInvalid;
            }

            return AuthenticationResults.Authenticated;
        }

        //prime directive - find which cluster has an alias match and return the hosting server name
        private string FindAliasReference(string pAlias, out ConnectionServerRest pServerThatFoundTheMatch)
        {
            // Every reference server is queried at once. The first non-empty answer by completion
            // time wins, not the first in list order. pServerThatFoundTheMatch stays null whenever
            // "" is returned.
            Log.Debug("Entering FindAliasReference for alias=" + pAlias);

            pServerThatFoundTheMatch = null;

            //get the list of reference servers that need searching - each representing a cluster or standalone server
            var refServers = _referenceServerFunctions.GetReferenceServerList();

            // Without reference servers there is nothing to search. This also keeps Task.WaitAny
            // from being handed an empty array.
            if (refServers == null || refServers.Count == 0)
            {
                Log.Error("FindAliasReference called with no reference servers established");
                return "";
            }

            //returns the first server that can find the alias from the list of available reference servers
                
            //create a task list of background tasks to process reference servers
            var tasks = new Task<string>[refServers.Count];

            //kick off all the tasks - put result in same order as reference servers
            var counter = 0;
            foreach (var t in refServers)
            {
                //must create a reference in this context for server values to be passed uniquely through the delegate
                //otherwise there could be racing conditions and only one server could be processed
                var oCxn = t;
                // tasks[i] always belongs to refServers[i]. That alignment lets Array.IndexOf map
                // a finished task back to its server.
                tasks[counter]=Task.Factory.StartNew(() => BackgroundAliasSearch(oCxn, pAlias));
                counter = counter + 1;
            }

            //wait for results - check for each result in the order completed
            var pending = new List<Task<string>>(tasks);
            // Runs exactly once per task and removes one finished task each pass, so the pending
            // array is never empty when waited on. After an early return the remaining tasks keep
            // running, and their results are ignored.
            for (var i = 0; i < refServers.Count; i++)
            {
                // WaitAny returns an index into the array it was given, so it indexes pending, not
                // tasks.
                var completedTask = pending[Task.WaitAny(pending.ToArray())];
                pending.Remove(completedTask);

                // If BackgroundAliasSearch threw, reading Result rethrows that exception wrapped
                // in an AggregateException, and it leaves this method.
                var result = completedTask.Result;        //the value returned from the task
                if (string.IsNullOrEmpty(result)) continue;

                //preserve a reference to the hosting server on the way out
                pServerThatFoundTheMatch = refServers[Array.IndexOf(tasks, completedTask)];

                //return as soon as we have a valid result
                return result;

            }

            //didn't find it
            return "";
            
        }

        /// <summary>
        /// Background functions for multi-threaded server search.
        /// </summary>
        private string BackgroundAliasSearch(ConnectionServerRest pServer, string pAlias)
        {
            //1) find the global user on the specific server to resolve their locationId
            GlobalUser user;
            // Runs on a thread-pool thread. Returns "" when the alias is not found or any lookup
            // fails, and the caller reads "" as no match.
            var result = GlobalUser.GetUser(out user, pServer, "", pAlias);
            if (!result.Success || user == null)
            {
                Log.Error("(error) fetching global user by alias in FindAliasReference=" + result);
                return "";
            }

            /*Version 1.0.8.0 change: to support Smart Cluster Selection we need to find the hosting cluster by a location query 
             * instead of assuming the reference server was already a member.  In this way we'll ignore the server the user happened to be
             * fetched from and constraint on the Cluster containing that location.
             */
            if (Global.EnableSmartClusterRouting)
            {
                //find the cluster in the locations that map matches the user's location - return the FQDN for one of the servers in the cluster
                foreach (var oneCluster in _clusterFunctions.GetClusterInfo())
                {
                    // The first cluster whose location matches the user's is used, and its first
                    // server picks the least-used member. If no cluster matches, the location
                    // lookup below still runs.
                    if (oneCluster.LocationObjectId != user.LocationObjectId) continue;

                    //return the first found server in he cluster as a representative for the cluster - from the
                    //perspective of router selection, that's appropriate.
                    return _clusterFunctions.GetLeastUsedServerInCluster(oneCluster.Servers.First().FQDN);
                }
            }

            //2) fetch the location object - the inet domain name is embedded in the result
            Location location;
            // The location's SMTP domain is returned as the host name. The caller then resolves it
            // to the least-used server in that host's cluster.
            result = Location.GetLocation(out location, pServer, user.LocationObjectId, "");
            if (!result.Success || location == null)
            {
                Log.Error("(error) fetching location object by objectid in FindAliasReference" + result);
                return "";
            }

            //use this server as a target for the IP address that we'll need to know when we're referencing alternate clusters
            return location.SmtpDomain;
        }
    }

    
}
