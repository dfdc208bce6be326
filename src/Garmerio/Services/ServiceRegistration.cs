using System;
using System.IO;
using System.Net.Http;
using Blazor.FileReader;
using Garmerio.Shared.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Garmerio.Services
{
	public static class ServiceRegistration
	{
		/// <summary>
		/// Registers the library's services as its components inject them. The API's address comes
		/// from the setting "ApiPrefix", the Client app's from "ClientPrefix".
		/// </summary>
		public static IServiceCollection AddGarmerio(this IServiceCollection services)
		{
			services.AddMemoryCache();
			services.AddHttpContextAccessor();
			services.AddSingleton<Halide.ICacheService, Halide.MemoryCacheService>();
			services.AddSingleton<ICachingService, CachingService>();
			services.AddScoped(_ => new HttpClient { Timeout = TimeSpan.FromSeconds(ApiSettings.TimeoutSeconds) });
			services.AddScoped<IAPIRouteService, APIRouteService>();
			services.AddScoped<IClientRouteService, ClientRouteService>();
			services.AddScoped<IClientRoutes, ClientRoutes>();
			services.AddScoped<IShortCodeService, ShortCodeService>();
			services.AddScoped<IDataService, DataService>();
			services.AddScoped<IStateService, StateService>();
			services.AddFileReaderService();
			return services;
		}

		/// <summary>
		/// The builder of a Blazor Server program that hosts the library's screens, with its services.
		/// </summary>
		public static WebApplicationBuilder CreateHostBuilder(string[] args)
		{
			// StateService.CreateAssetCache writes wwwroot/_asset-cache at run time; the web root has
			// to exist when the host starts, or the static-file provider serves nothing from it.
			Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot"));

			var builder = WebApplication.CreateBuilder(args);

			// The library's and the framework's static web assets (_content/...,
			// _framework/blazor.server.js) are served from the build output in every environment,
			// not only in Development.
			builder.WebHost.UseStaticWebAssets();

			builder.Services.AddRazorPages();
			builder.Services.AddServerSideBlazor();
			builder.Services.AddGarmerio();
			return builder;
		}

		/// <summary>Static files, the Blazor hub, and the _Host page for every address no other route takes.</summary>
		public static WebApplication MapGarmerioHost(this WebApplication app)
		{
			app.UseStaticFiles();
			app.UseRouting();

			app.MapStaticAssets();
			app.MapBlazorHub();
			app.MapFallbackToPage("/_Host");
			return app;
		}
	}
}
