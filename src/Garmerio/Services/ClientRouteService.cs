using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;

namespace Garmerio.Services
{
	/// <summary>
	/// The current address over NavigationManager, its query and hash, and route templates with
	/// {name} segments. ClientPrefix is the Client app's address (setting "ClientPrefix").
	/// </summary>
	public class ClientRouteService : IClientRouteService
	{
		private NavigationManager NavigationManager { get; }

		public ClientRouteService(NavigationManager navigationManager, IConfiguration configuration)
		{
			NavigationManager = navigationManager;
			ClientPrefix = configuration["ClientPrefix"] ?? "/";
			if (!ClientPrefix.EndsWith("/")) ClientPrefix += "/";
		}

		public string ClientPrefix { get; }

		public string FullCurrentRoute => "/" + NavigationManager.ToBaseRelativePath(NavigationManager.Uri);

		public string CurrentRoute => FullCurrentRoute.Split('?', '#')[0];

		public bool RouteStartsWith(string basePath) => CurrentRoute.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);

		public bool RouteDoesMatch(string basePath) => RouteDoesMatch(basePath, false, "", "", false);
		public bool RouteDoesMatch(string basePath, string param = "") => RouteDoesMatch(basePath, false, param, "", false);
		public bool RouteDoesMatch(string basePath, string param = "", string paramValue = "") => RouteDoesMatch(basePath, false, param, paramValue, false);

		/// <summary>
		/// The path equals basePath (or starts with it), and when param is given the query holds it
		/// (with paramValue, if given).
		/// </summary>
		public bool RouteDoesMatch(string basePath, bool startsWith = false, string param = "", string paramValue = "", bool debug = false)
		{
			var match = startsWith ? RouteStartsWith(basePath) : string.Equals(CurrentRoute.TrimEnd('/'), basePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
			if (match && !string.IsNullOrEmpty(param))
			{
				var value = GetQueryParam(FullCurrentRoute, param);
				match = value != null && (string.IsNullOrEmpty(paramValue) || value == paramValue);
			}
			if (debug) Console.WriteLine($"RouteDoesMatch {basePath}: {match}");
			return match;
		}

		private static (string Path, List<KeyValuePair<string, string>> Query, string Hash) Split(string route)
		{
			route ??= string.Empty;
			var hashAt = route.IndexOf('#');
			var hash = hashAt > -1 ? route.Substring(hashAt + 1) : null;
			if (hashAt > -1) route = route.Substring(0, hashAt);
			var queryAt = route.IndexOf('?');
			var query = new List<KeyValuePair<string, string>>();
			if (queryAt > -1)
			{
				foreach (var pair in route.Substring(queryAt + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					var parts = pair.Split('=', 2);
					query.Add(new KeyValuePair<string, string>(WebUtility.UrlDecode(parts[0]), parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : string.Empty));
				}
				route = route.Substring(0, queryAt);
			}
			return (route, query, hash);
		}

		private static string Join(string path, List<KeyValuePair<string, string>> query, string hash) =>
			path + (query.Count > 0 ? "?" + string.Join("&", query.Select(q => WebUtility.UrlEncode(q.Key) + "=" + WebUtility.UrlEncode(q.Value))) : "") + (string.IsNullOrEmpty(hash) ? "" : "#" + hash);

		/// <summary>
		/// The decoded value of the named query parameter, or null when the route has none.
		/// </summary>
		public string GetQueryParam(string route, string name) =>
			Split(route).Query.Where(q => string.Equals(q.Key, name, StringComparison.OrdinalIgnoreCase)).Select(q => q.Value).FirstOrDefault();

		public string SetQueryParam(string route, string name, string value)
		{
			var parts = Split(route);
			parts.Query.RemoveAll(q => string.Equals(q.Key, name, StringComparison.OrdinalIgnoreCase));
			parts.Query.Add(new KeyValuePair<string, string>(name, value ?? string.Empty));
			return Join(parts.Path, parts.Query, parts.Hash);
		}

		// Resolve a return URL and keep it only when it points inside this app
		public string LocalUrl(string url)
		{
			// Null or empty passes through unchanged.
			if (string.IsNullOrEmpty(url))
				return url;
			Uri target;
			try
			{
				target = NavigationManager.ToAbsoluteUri(url);
			}
			catch (UriFormatException)
			{
				return null;
			}
			// Returns the absolute form only when it begins with the app's base URI, compared
			// case-insensitively; an off-site or malformed "ret" yields null, so callers fall back
			// to their own address.
			return target.AbsoluteUri.StartsWith(NavigationManager.BaseUri, StringComparison.OrdinalIgnoreCase) ? target.AbsoluteUri : null;
		}

		public string RemoveQueryParam(string route, string name)
		{
			var parts = Split(route);
			parts.Query.RemoveAll(q => string.Equals(q.Key, name, StringComparison.OrdinalIgnoreCase));
			return Join(parts.Path, parts.Query, parts.Hash);
		}

		public string GetHash(string route) => Split(route).Hash;

		public string SetHash(string route, string hash)
		{
			var parts = Split(route);
			return Join(parts.Path, parts.Query, hash);
		}

		/// <summary>
		/// Whether a page of the app (a component with a route other than a catch-all) answers
		/// this route.
		/// </summary>
		public bool IsValidRoute(string route)
		{
			var path = Split(route).Path;
			var assemblies = new[] { Assembly.GetEntryAssembly(), typeof(ClientRouteService).Assembly }.Where(a => a != null).Distinct();
			return assemblies.SelectMany(a => a.GetTypes())
				.SelectMany(t => t.GetCustomAttributes<RouteAttribute>())
				.Where(r => !r.Template.Contains("{*"))
				.Any(r => Match(r.Template, path) != null);
		}

		/// <summary>
		/// The values of the first template that the current route matches, by placeholder name, or
		/// null when none does. Literal segments compare without case; each {name} takes one segment.
		/// </summary>
		public Dictionary<string, string> MatchRoutes(List<string> routes)
		{
			foreach (var template in routes)
			{
				var values = Match(template, CurrentRoute);
				if (values != null) return values;
			}
			return null;
		}

		private static Dictionary<string, string> Match(string template, string path)
		{
			var templateParts = template.Trim('/').Split('/');
			var pathParts = path.Trim('/').Split('/');
			if (templateParts.Length != pathParts.Length) return null;
			var values = new Dictionary<string, string>();
			for (int i = 0; i < templateParts.Length; i++)
			{
				var part = templateParts[i];
				if (part.StartsWith("{") && part.EndsWith("}"))
				{
					if (pathParts[i].Length == 0) return null;
					values[part.Trim('{', '}').Split(':')[0].TrimEnd('?')] = WebUtility.UrlDecode(pathParts[i]);
				}
				else if (!string.Equals(part, pathParts[i], StringComparison.OrdinalIgnoreCase)) return null;
			}
			return values;
		}
	}
}
