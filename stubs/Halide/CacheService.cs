// Stand-in for the Halide library's ICacheService, written from the callers (Exists, Value<T>,
// Add<T> with a lifetime in seconds), with an implementation over IMemoryCache.
using Microsoft.Extensions.Caching.Memory;
using System;

namespace Halide
{
    public interface ICacheService
    {
        bool Exists(string key);
        T Value<T>(string key);
        void Add<T>(string key, T value, int expirationSeconds);
    }

    public class MemoryCacheService : ICacheService
    {
        private readonly IMemoryCache cache;

        public MemoryCacheService(IMemoryCache memoryCache) => cache = memoryCache;

        public bool Exists(string key) => cache.TryGetValue(key, out _);

        /// <summary>The cached value, or default(T) when the key is missing or holds another type.</summary>
        public T Value<T>(string key) => cache.TryGetValue(key, out object value) && value is T typed ? typed : default;

        public void Add<T>(string key, T value, int expirationSeconds) =>
            cache.Set(key, value, TimeSpan.FromSeconds(Math.Max(1, expirationSeconds)));
    }
}
