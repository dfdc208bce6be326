using System;
using System.Net.Http;
using Blazor.FileReader;
using Garmerio.Shared.Services;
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
	}
}
