/*
 * Declares the client-side route helper. It reads the current route, matches it against base
 * paths, and edits query parameters and hash fragments of route strings.
 */
using Microsoft.AspNetCore.Components;
using NavigationManager = Microsoft.AspNetCore.Components.NavigationManager;
using System.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace Garmerio.Services
{
	public interface IClientRouteService: IRouteService
	{
		string ClientPrefix { get; }
		string CurrentRoute { get; }
		string FullCurrentRoute { get; }
		bool RouteStartsWith(string basePath);

		bool RouteDoesMatch(string basePath, bool startsWith = false, string param = "", string paramValue = "", bool debug = false);
		/// <summary>
		/// With one argument C# picks this overload, since it leaves no optional parameter
		/// unfilled. For the same reason, RouteDoesMatch(a, b) with two strings picks the next
		/// overload over the three-parameter form.
		/// </summary>
		bool RouteDoesMatch(string basePath);
		bool RouteDoesMatch(string basePath, string param = "");
		bool RouteDoesMatch(string basePath, string param = "", string paramValue = "");
		string GetQueryParam(string route, string name);
		string SetQueryParam(string route, string name, string value);
		string RemoveQueryParam(string route, string name);
		string LocalUrl(string url);
		string GetHash(string route);
		string SetHash(string route, string hash);
		bool IsValidRoute(string route);
		Dictionary<string, string> MatchRoutes(List<string> routes);
	}
}
