/*
 * Checks an alias and password against a server, returning success or an error text.
 */
using Calranex.UnityConnection.RestFunctions;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	public interface IAuthenticationFunctions
	{
		bool AuthenticateUser(ConnectionServerRest pCxnServer, string pAlias, string pPassword, bool pLoadWebInbox, out string pError);
	}
}
