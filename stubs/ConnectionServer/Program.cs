// Stand-in for Unity Connection servers (a host program that is not rebuilt here). It answers as every server
// listed in servers.json, each on its own loopback address, port 443, TLS with a self-signed certificate made at
// start: the REST calls ClientWebRedirector makes (/vmrest, basic authentication by an admin account, XML) and the
// forms logins of the PCA (/ciscopca/) and the Web Inbox (/inbox/). Everything it answers comes from servers.json.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "servers.json")),
	new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

using var rsa = RSA.Create(2048);
var certificate = new CertificateRequest("CN=connection-stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
	.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k =>
{
	foreach (var server in data.Servers)
		k.Listen(IPAddress.Parse(server.Address), 443, l => l.UseHttps(certificate));
});
var app = builder.Build();

// the server that a request reached, by the address it came in on
Server Me(HttpContext c) => data.Servers.First(s => s.Address == c.Connection.LocalIpAddress.MapToIPv4().ToString());

bool IsAdmin(HttpContext c)
{
	var header = c.Request.Headers.Authorization.ToString();
	if (!header.StartsWith("Basic ")) return false;
	var login = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])).Split(':', 2);
	return login.Length == 2 && data.Admins.Any(a => a.Name == login[0] && a.Password == login[1]);
}

IResult Xml(XElement x) => Results.Content(x.ToString(), "application/xml");
XElement LocationXml(Location l) => new("ConnectionLocation", new XElement("ObjectId", l.ObjectId),
	new XElement("HostAddress", l.HostAddress), new XElement("SmtpDomain", l.SmtpDomain));

var rest = app.MapGroup("/vmrest").AddEndpointFilter(async (ctx, next) => IsAdmin(ctx.HttpContext) ? await next(ctx) : Results.Unauthorized());
rest.MapGet("/locations/local", (HttpContext c) => Xml(LocationXml(data.Locations.First(l => l.ObjectId == Me(c).Location))));
rest.MapGet("/locations/connectionlocations", () => Xml(new XElement("ConnectionLocations", data.Locations.Select(LocationXml))));
rest.MapGet("/locations/connectionlocations/{id}", (string id) =>
	data.Locations.FirstOrDefault(l => l.ObjectId == id) is { } l ? Xml(LocationXml(l)) : Results.NotFound());
rest.MapGet("/globalusers", (string query) =>
{
	// Only a query of the exact form (Alias is name) is read here; any other form matches the
	// empty alias and gives an empty GlobalUsers list, whereas Connection's own REST interface
	// also takes other operators, such as startswith.
	var alias = Regex.Match(query ?? "", @"^\(Alias is (.*)\)$").Groups[1].Value;
	return Xml(new XElement("GlobalUsers", data.Users.Where(u => u.Alias.Equals(alias, StringComparison.OrdinalIgnoreCase))
		.Select(u => new XElement("GlobalUser", new XElement("Alias", u.Alias), new XElement("LocationObjectId", u.Location)))));
});
rest.MapGet("/vmsservers", (HttpContext c) => Xml(new XElement("VmsServers", data.Servers.Where(s => s.Location == Me(c).Location)
	.Select(s => new XElement("VmsServer", new XElement("HostName", s.Address), new XElement("ServerState", s.State))))));

// forms logins: JSESSIONID -> the alias signed in with it, "" until then
var sessions = new ConcurrentDictionary<string, string>();
IResult Page(string text) => Results.Content("<html><body><form method=\"post\" action=\"j_security_check\">" + text
	+ "<input name=\"j_username\"/><input name=\"j_password\" type=\"password\"/></form></body></html>", "text/html");
foreach (var (name, home) in new[] { ("ciscopca", "/ciscopca/home.do"), ("inbox", "/inbox/") })
{
	app.MapGet(home, (HttpContext c) =>
	{
		if (sessions.TryGetValue(c.Request.Cookies["JSESSIONID"] ?? "", out var alias) && alias != "")
			return Results.Content("<html><body>" + name + " of " + alias + " on " + Me(c).Address + "</body></html>", "text/html");
		var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
		sessions[id] = "";
		c.Response.Cookies.Append("JSESSIONID", id, new CookieOptions { Path = "/" + name + "/", Secure = true, HttpOnly = true });
		return Page("Sign in");
	});
	app.MapPost("/" + name + "/j_security_check", async (HttpContext c) =>
	{
		var form = await c.Request.ReadFormAsync();
		var id = c.Request.Cookies["JSESSIONID"] ?? "";
		var user = data.Users.FirstOrDefault(u => u.Alias == form["j_username"] && u.Location == Me(c).Location);
		if (!sessions.ContainsKey(id) || user == null) return Page("Invalid credentials");
		if (user.Locked) return Page("Account has been locked");
		if (user.Password != form["j_password"]) return Page("Invalid credentials");
		sessions[id] = user.Alias;
		return Results.Redirect(home);
	});
}

app.Run();

record Account(string Name, string Password);
record Location(string ObjectId, string HostAddress, string SmtpDomain);
record Server(string Address, string Location, string State);
record User(string Alias, string Password, string Location, bool Locked);
record Data(Account[] Admins, Location[] Locations, Server[] Servers, User[] Users);
