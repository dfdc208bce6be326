using System;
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

    /// <summary>
    /// ICachingService over the app's IMemoryCache: values kept by key for a number of seconds.
    /// </summary>
    public class CachingService : ICachingService
    {
        public CachingService(IMemoryCache memoryCache)
        {
            MemoryCache = memoryCache;
        }

        public IMemoryCache MemoryCache { get; set; }

        public bool Exists(string key) => MemoryCache.TryGetValue(key, out _);

        /// <summary>The cached value, or default(T) when the key is missing or holds another type.</summary>
        public T GetValue<T>(string key) => MemoryCache.TryGetValue(key, out object value) && value is T typed ? typed : default;

        public void Add<T>(string key, T value, int expirationSeconds = CachingSettings.AuthCacheSeconds) =>
            MemoryCache.Set(key, value, TimeSpan.FromSeconds(Math.Max(1, expirationSeconds)));

        public void Delete(string key) => MemoryCache.Remove(key);
    }
}
