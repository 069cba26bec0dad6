/*
 * State of a cluster server: offline, normal, failover or unknown.
 */
namespace Calranex.UnityConnection.ClientWebRedirector
{
	public enum ServerState { OffLine, Normal, Failover, Unknown }
}
