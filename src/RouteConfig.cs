/*
 * Registers extensionless friendly URLs, with automatic redirecting off, so requests naming the
 * .aspx file are not redirected.
 */
using Microsoft.AspNet.FriendlyUrls;
using System.Web.Routing;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    public static class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            var settings = new FriendlyUrlSettings();
            settings.AutoRedirectMode = RedirectMode.Off;
            routes.EnableFriendlyUrls(settings);
        }
    }
}
