/*
 * Holds an API response together with the date it was cached, marked serializable so the pair can
 * be serialized as one object.
 */
using Garmerio.API.Models.Response;
using System;

namespace Garmerio.Components.Reporting
{
    [Serializable]
    public class CachedReport
    {
        public CachedReport(DateTime cacheDate, APIResponse response)
        {
            this.CacheDate = cacheDate;
            this.Response = response;
        }

        public DateTime CacheDate { get; set; }

        public APIResponse Response { get; set; }
    }
}
