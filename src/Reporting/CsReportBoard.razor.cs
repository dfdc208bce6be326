/*
 * Blazor code-behind for a report panel that fetches one page of a report type's results from the
 * API, or downloads the whole report as CSV. Searches, page picks, role changes and timed
 * refreshes all go through LoadData, which builds a query from the current search text, roles,
 * filters and sort. LoadData can reuse a cached page when the report type's Report attribute
 * declares a refresh interval. SetupRefresh starts a self-rescheduling timer once a LastRefresh
 * time is known, and Refresh forces a server-side refresh and then reloads, skipping the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User.Role;
using Garmerio.Components.FormInput;
using Garmerio.Core.Models.Attributes;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Garmerio.Components.Reporting
{
    public partial class CsReportBoard : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        
        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }
        
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        
        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Parameter]
        public List<Guid> Roles { get; set; } = new List<Guid>();
        
        [Parameter]
        public RenderFragment FilterTemplate { get; set; }
        
        [Parameter]
        public RenderFragment<List<object>> ResultsTemplate { get; set; }
        
        [Parameter]
        public RenderFragment NoResultsTemplate { get; set; }
        
        [Parameter]
        public Type ReportType { get; set; }

        [Parameter]
        public CsListbox RoleList { get; set; }
        
        [Parameter]
        public DateTime? LastRefresh { get; set; }
        
        [Parameter]
        public EventCallback RefreshClicked { get; set; }
        
        [Parameter]
        public bool AllowSearch { get; set; }

        [Parameter]
        public int PageSize { get; set; } = 10;
        
        [Parameter]
        public bool SingleMode { get; set; }

        [Parameter]
        public string ReportSection { get; set; }
        
        [Parameter]
        public bool ShowFramework { get; set; } = true;
        
        /// <summary>
        /// Flags that the view can read while a refresh or load is running; LoadData clears
        /// LoadingData when it finishes.
        /// </summary>
        protected bool Refreshing;
        protected bool LoadingData = false;
        /// <summary>
        /// Stays null until the first load that gets status 200, then holds the current page's
        /// rows.
        /// </summary>
        protected List<object> Data = null;
        protected Dictionary<string, object> Filters = null;

        /// <summary>
        /// Makes sure OnParametersSetAsync starts the refresh timer only once for the component's
        /// lifetime.
        /// </summary>
        private bool refreshSetup;
        
        /// <summary>
        /// Roles list last seen by OnParametersSetAsync, which uses it to tell whether a reload is
        /// needed.
        /// </summary>
        private List<Guid> LastRoles = new List<Guid>();

        private Paging Paging { get; set; }

        protected CsTextbox Search { get; set; }

        public async Task PerformSearch(string query)
        {
            await LoadData(search: query);
        }

        public async Task PageSelected(int page)
        {
            // The page number is passed as LoadData's start argument.
            await LoadData(page);
        }
        
        public string SortField;
        public bool SortAsc = false;
        
        /// <summary>
        /// Only stores the filters; they take effect on the next LoadData call, together with the
        /// other query values.
        /// </summary>
        public void UpdateFilters(Dictionary<string, object> filters)
        {
            Filters = filters;
        }
        
        /// <summary>
        /// Only stores the sort; the next LoadData sends it as sort and sortasc.
        /// </summary>
        public void UpdateSort(string field, bool asc = false)
        {
            SortField = field;
            SortAsc = asc;
        }
        
        public async Task Refresh()
        {
            Refreshing = true;
            LoadingData = true;
            StateHasChanged();
            // Asks the API to refresh the report first, then reloads with the cache skipped so the
            // new data is shown.
            await DataService.GetAsync(APIRouteService.RefreshReportUrl(ReportType));
            await LoadData(overrideUseCache:false);
            LastRefresh = DateTime.UtcNow;
            await RefreshClicked.InvokeAsync();
            Refreshing = false;
            StateHasChanged();
        }

        /// <summary>
        /// Remembers the last explicit search, so page changes keep sending it.
        /// </summary>
        private string SearchQuery = null;

        public async Task Download()
        {
            await LoadData(export: true);
        }

        public async Task LoadData(int? start = null, string search = null, bool export = false, bool? overrideUseCache = null)
        {
            // Filter keys must not be "search" or "roles", because Dictionary.Add throws on a key
            // that is already present.
            Dictionary<string, object> query = new Dictionary<string, object>();
            if (!export)
            {
                // A load with no search text and no start, such as a role change or a timed
                // refresh, clears the search box and the stored query.
                if (search == null && !start.HasValue && Search != null)
                {
                    await Search.SetValue(String.Empty);
                    SearchQuery = null;
                }
                else if (search != null)
                {
                    query.Add("search", search);
                    SearchQuery = search;
                }
                else if (SearchQuery != null)
                {
                    query.Add("search", SearchQuery);
                }
            }
            if (Roles.Any())
            {
                // Role ids are sent as one comma-separated string.
                query.Add("roles", String.Join(',', Roles.ToArray()));
            }
            if (Filters != null)
            {
                foreach (KeyValuePair<string, object> kvp in Filters)
                {
                    // Filters whose value is null are left out of both the query and the export
                    // file name.
                    if (kvp.Value != null)
                    {
                        query.Add(kvp.Key, kvp.Value);
                    }
                }
            }
            if (!export)
            {
                var reportInfo = ReportType.GetCustomAttribute<Core.Models.Attributes.Report>();

                APIResponse response = null;
                // Caching is on when the attribute declares any interval or nightly refresh.
                bool useCache = reportInfo.RefreshMinutes > 0 || reportInfo.RefreshHours > 0 ||
                                reportInfo.RefreshDays > 0 || reportInfo.RefreshNightly;
                string cacheKey = null;

                // In SingleMode the attribute's DetailedPageSize replaces the PageSize parameter.
                int pageSize = SingleMode ? reportInfo.DetailedPageSize : PageSize;


                if (useCache)
                {
                    // The cache key is the full request URL with the API prefix removed, so each
                    // combination of query, page, size and sort is cached separately.
                    cacheKey = DataService.GetUrl(APIRouteService.ReportUrl(ReportType), query, start: start ?? 0, total:pageSize, sort: SortField, sortasc: SortAsc);
                    

                    cacheKey = cacheKey.Replace(APIRouteService.ApiPrefix, String.Empty);

                    // Refresh passes false here to skip the cache lookup, but the fresh response
                    // is still written to the cache below.
                    if(overrideUseCache==null || overrideUseCache.Value == true)
                        if (await DataService.CacheExists("courseContent", cacheKey))
                        {
                            var cached = await DataService.CacheGet<CachedReport>("courseContent", cacheKey);
                            // A cached page is used only if it was stored no earlier than
                            // LastRefresh; older entries fall through to a fresh fetch.
                            if (LastRefresh == null || cached.CacheDate >= LastRefresh)
                            {
                                response = cached.Response;
                            }
                        }
                }

                if (response == null)
                {
                    // The time is taken before the request, so the stored CacheDate is never later
                    // than the data it covers.
                    DateTime cacheDate = DateTime.UtcNow;
                    LoadingData = true;
                    StateHasChanged();

                    response = await DataService.GetAsync(APIRouteService.ReportUrl(ReportType), query, start: start ?? 0, total:pageSize,
                        sort: SortField, sortasc: SortAsc);

                    if (useCache)
                    {
                        await DataService.CacheAdd("courseContent", cacheKey, new CachedReport(cacheDate, response));
                    }
                }

                // A response that is not 200 leaves the earlier Data and Paging in place.
                if (response != null && response.Status.Code == 200)
                {
                    Data = new List<object>();
                    foreach (var d in response.Result)
                    {
                        Data.Add(d);
                    }

                    Paging = response.Paging;
                }
            }
            else
            {
                // Export passes the local UTC offset in whole hours, for example -5 for UTC-05:00,
                // and never applies the search text.
                APIResponse response = await DataService.GetAsync(
                    APIRouteService.DownloadReportUrl(ReportType,
                        TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours), query);
                if (response.Status.Code == 200)
                {
                    string name = ReportType.Name;
                    if (RoleList != null && RoleList.SelectedOption != null)
                    {
                        // The file name joins the type name, the selected role label and the
                        // filter values, all with spaces removed, for example
                        // SalesReport_Admin_2024.csv.
                        name += $"_{RoleList.SelectedOption.Label.Replace(" ", "")}";
                    }

                    if (Filters != null)
                    {
                        foreach (KeyValuePair<string, object> kvp in Filters)
                        {
                            if (kvp.Value != null)
                            {
                                name += $"_{kvp.Value.ToString().Replace(" ", "")}";
                            }
                        }
                    }
                    // The raw result bytes go to the browser as base64 text for the JavaScript
                    // download helper.
                    await JS.InvokeVoidAsync("JsHelpers.downloadBytes", Convert.ToBase64String((byte[])(object)response.Result), "text/csv", name + ".csv");
                }
            }
            LoadingData = false;
            StateHasChanged();
        }

        public void SetupRefresh()
        {
            var reportInfo = ReportType.GetCustomAttribute<Core.Models.Attributes.Report>();

            // RefreshNightly is not part of this span, so a report that is only nightly gets zero
            // and no timer is scheduled.
            TimeSpan refreshFrequency = new TimeSpan(reportInfo.RefreshDays, reportInfo.RefreshHours,
                reportInfo.RefreshMinutes, 0);

            if (refreshFrequency.TotalSeconds > 0)
            {
                Task.Run(async () =>
                {
                    // Delay is the interval minus the time since LastRefresh, plus one minute, so
                    // it fires just after the cache entry is due; for example, a 30-minute
                    // interval with the last refresh 10 minutes ago waits 21 minutes. LastRefresh
                    // must not be null here.
                    TimeSpan delay = refreshFrequency.Subtract((DateTime.UtcNow - LastRefresh).Value).Add( new TimeSpan(0,1,0));
                    if (delay < TimeSpan.Zero)
                    {
                        delay = TimeSpan.Zero;
                    }
                    await Task.Delay(delay);
                    // LastRefresh is stamped before the reload, so cache entries older than this
                    // moment are ignored and fetched again.
                    LastRefresh = DateTime.UtcNow;
                    await LoadData();
                    // Schedules the next cycle, which repeats for as long as the interval is
                    // positive.
                    SetupRefresh();
                });
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            
            // Roles and LastRoles both start empty, so the first render loads nothing unless roles
            // are passed. A reload needs a different sequence of ids.
            if (!Roles.SequenceEqual(LastRoles))
            {
                // This keeps the same list reference, so a later in-place change to that list
                // compares equal to itself and does not cause a reload.
                LastRoles = Roles;
                await LoadData();
            }

            if (ReportType != null)
            {
                // The timer starts only when the parent passes a LastRefresh value, because the
                // delay is worked out from it.
                if (LastRefresh != null && !refreshSetup)
                {
                    refreshSetup = true;
                    SetupRefresh();
                }  
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
    }
}
