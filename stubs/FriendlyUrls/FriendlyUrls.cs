// Stand-in for Microsoft.AspNet.FriendlyUrls, which no package registry here serves: only the members
// RouteConfig calls. An extensionless URL is routed to the .aspx page of that name (/Admin to ~/Admin.aspx).
using System.Web;
using System.Web.Compilation;
using System.Web.Routing;
using System.Web.UI;

namespace Microsoft.AspNet.FriendlyUrls
{
	public enum RedirectMode { Off, Permanent, Temporary }

	public class FriendlyUrlSettings
	{
		// the stand-in never redirects from Page.aspx to Page
		public RedirectMode AutoRedirectMode { get; set; }
	}

	public static class RouteCollectionExtensions
	{
		public static void EnableFriendlyUrls(this RouteCollection routes, FriendlyUrlSettings settings)
		{
			routes.Add(new Route("{page}", new FriendlyUrlRouteHandler()));
		}

		private class FriendlyUrlRouteHandler : IRouteHandler
		{
			public IHttpHandler GetHttpHandler(RequestContext requestContext)
			{
				string virtualPath = "~/" + requestContext.RouteData.Values["page"] + ".aspx";
				return (IHttpHandler)BuildManager.CreateInstanceFromVirtualPath(virtualPath, typeof(Page));
			}
		}
	}
}
