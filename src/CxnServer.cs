namespace Calranex.UnityConnection.ClientWebRedirector
{
	/// <summary>
	/// Contains a single CxnServer's data synchronised with the database
	/// </summary>
	public class CxnServer
	{
		/// <summary>
		/// These values go unchanged to ConnectionServerRest when reference servers are loaded.
		/// </summary>
		public string ServerName;
		public string LoginName;
		public string Password;
	}
}
