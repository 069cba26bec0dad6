/*
 * Role a server has in its cluster, or Unknown.
 */
namespace Calranex.UnityConnection.ClientWebRedirector
{
	public enum ServerRole { Primary, Secondary, Unknown }
}
