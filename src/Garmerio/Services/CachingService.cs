using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;

namespace Garmerio.Services
{
    public static class CachingSettings
    {
        /// <summary>
        /// Default lifetime in seconds used by ICachingService.Add when the caller gives none.
        /// </summary>
        public const int AuthCacheSeconds = 30;
    }

    public interface ICachingService
    {
        IMemoryCache MemoryCache { get; set; }
        bool Exists(string key);
        T GetValue<T>(string key);
        void Add<T>(string key, T value, int expirationSeconds = CachingSettings.AuthCacheSeconds);
        void Delete(string key);
    }
}
