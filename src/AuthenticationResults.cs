/*
 * Names the three outcomes of a sign-in attempt against a server.
 */
namespace Calranex.UnityConnection.ClientWebRedirector
{
	public enum AuthenticationResults { Authenticated, AccountLocked, PasswordInvalid }
}
