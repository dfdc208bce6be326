// The platform's model types, written from how their callers use them.
using System;
using System.Collections.Generic;
using Garmerio.Core.Models;

namespace Garmerio.API.Models.Response
{
    /// <summary>What every API call answers: a status, the result and, for lists, paging.</summary>
    public class APIResponse
    {
        public Status Status { get; set; } = new Status();
        /// <summary>The answer: an entity, a list of them, or raw data; dynamic so callers can cast or enumerate it.</summary>
        public dynamic Result { get; set; }
        public Paging Paging { get; set; }
    }

    /// <summary>An APIResponse whose result has a known type.</summary>
    public class APIResponse<T> : APIResponse
    {
        public new T Result
        {
            get { return base.Result is T typed ? typed : default(T); }
            set { base.Result = value; }
        }
    }

    public class Status
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public class Paging
    {
        public int StartIndex { get; set; }
        public int PageSize { get; set; }
        public int ReturnedResults { get; set; }
        public int TotalResults { get; set; }
    }

    /// <summary>Platform totals.</summary>
    public class Stats
    {
        public int NumCourses { get; set; }
        public int NumPublishedCourses { get; set; }
        public int NumMembers { get; set; }
        public int NumUsers { get; set; }
    }

    /// <summary>When a report was last refreshed.</summary>
    public class ReportTime : DataEntity
    {
        public string ReportType { get; set; }
        public DateTime? LastRefresh { get; set; }
    }

    /// <summary>Activity counts per period.</summary>
    public class ActivityResult : DataEntity
    {
        public Dictionary<DateTime, int> Counts { get; set; } = new Dictionary<DateTime, int>();
    }
}
