using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace ClientWebRedirector.Tests
{
	/// <summary>
	/// A browser for the site that the README's command started: keeps its session cookie, follows the redirects
	/// that stay on the site and posts the pages' own forms
	/// </summary>
	public class Browser
	{
		public const string Site = "https://127.0.0.1/";
		private const string Prefix = "ctl00$MainContent2$";
		/// <summary>
		/// Matches one whole input tag. A '&gt;' inside a quoted attribute value does not end the
		/// match.
		/// </summary>
		private const string Input = "<input(?:[^>\"]|\"[^\"]*\")*>";
		/// <summary>
		/// Redirects are not followed here so that Send can follow only those that stay on the
		/// site. The cookie container keeps the session cookie across calls.
		/// </summary>
		private readonly HttpClient _client = new HttpClient(new HttpClientHandler
			{ AllowAutoRedirect = false, CookieContainer = new CookieContainer(), ServerCertificateCustomValidationCallback = (m, c, ch, e) => true })
			{ Timeout = TimeSpan.FromMinutes(3) };

		public Uri Url;
		public HttpResponseMessage Response;
		public string Html;

		static Browser()
		{
			// HttpWebRequest calls made in this process use ServicePointManager rather than the
			// handler above, so they also accept self-signed certificates.
			ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
		}

		public Browser Send(string pUrl, Dictionary<string, string> pForm = null, bool pFollow = true)
		{
			Url = new Uri(new Uri(Site), pUrl);
			var request = new HttpRequestMessage(pForm == null ? HttpMethod.Get : HttpMethod.Post, Url);
			if (pForm != null)
				request.Content = new FormUrlEncodedContent(pForm);
			Response = _client.SendAsync(request).Result;
			Html = Response.Content.ReadAsStringAsync().Result;
			var location = Response.Headers.Location == null ? null : new Uri(Url, Response.Headers.Location);
			// A redirect that leaves the site, such as one to a Connection server, is returned
			// unfollowed so the caller can read its Location. A followed redirect is always sent
			// as a GET with no form.
			return pFollow && location != null && location.ToString().StartsWith(Site) ? Send(location.ToString()) : this;
		}

		private static string Attribute(string pTag, string pName)
		{
			var match = Regex.Match(pTag, "\\b" + pName + "=\"([^\"]*)\"");
			return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
		}

		/// <summary>
		/// Posts the form as a browser does after pControl was clicked or changed: the fields as they stand, with
		/// pFields (name, value pairs; a null value clears the field) changed
		/// </summary>
		public Browser Post(string pControl, params string[] pFields)
		{
			var form = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(Html, Input))
			{
				string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type");
				// As a browser does, this posts no submit buttons (the clicked one is added
				// below), no disabled fields and no unchecked boxes or radios. A checked box with
				// no value posts "on".
				if (name == null || type == "submit" || input.Value.Contains("disabled=\"disabled\"")
					|| (type == "checkbox" || type == "radio") && !input.Value.Contains("checked=\"checked\""))
					continue;
				form[name] = Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : "");
			}
			foreach (Match select in Regex.Matches(Html, "<select (?![^>]*disabled)[^>]*>.*?</select>", RegexOptions.Singleline))
			{
				// This expects selected="selected" to come right before value in the option tag.
				// Otherwise the drop-down is not posted.
				var selected = Regex.Match(select.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				if (selected.Success)
					form[Attribute(select.Value, "name")] = HttpUtility.HtmlDecode(selected.Groups[1].Value);
			}
			// Fields come in name, value pairs, so an odd count throws here. For example,
			// "textUsername" becomes "ctl00$MainContent2$textUsername".
			for (var i = 0; i < pFields.Length; i += 2)
			{
				var name = pFields[i].StartsWith("ctl00") ? pFields[i] : Prefix + pFields[i];
				if (pFields[i + 1] == null) form.Remove(name);
				else form[name] = pFields[i + 1];
			}
			// a button posts its own name; a check box or drop-down that posts back names itself as the event target
			if (Html.Contains("type=\"submit\" name=\"" + Prefix + pControl + "\""))
				form[Prefix + pControl] = "clicked";
			else
				form["__EVENTTARGET"] = Prefix + pControl;
			return Send(new Uri(Url, Attribute(Regex.Match(Html, "<form[^>]*>").Value, "action")).ToString(), form);
		}

		/// <summary>
		/// The form name of the check box or radio button whose value is pValue
		/// </summary>
		public string NameOf(string pValue)
		{
			// This throws when no input carries that value.
			return Regex.Matches(Html, Input).Cast<Match>().Select(o => o.Value)
				.Where(o => Attribute(o, "value") == pValue).Select(o => Attribute(o, "name")).First();
		}
	}
}
