/*
 * Loads one page of ListType content through the state service, reports the items through
 * ContentUpdated and renders a CsPaging control for moving between pages. Reflection picks the
 * service's Search method when SearchQuery has a value and its Get method otherwise, keyed by the
 * list type or by a parent path. On first use, OnParametersSetAsync sets ParametersLoaded, and the
 * next OnAfterRenderAsync runs Update once. Update takes start, skip, take, sort and search from
 * the URL and fills defaults from ListGrid and ListColumn attributes. Page selections go through
 * UpdatePaging, whose busy flag drops requests that overlap a load, and after each load UpdateHash
 * can write the state back into the URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Garmerio.Services;
using System.Reflection;
using Garmerio.API.Models.Attributes;

namespace Garmerio.Components.Navigation
{
    public class CsContentPaging : ComponentBase
    {
        #region Injected Vars

        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }

        #endregion

        #region Parameters

        [Parameter] public System.Type ListType { get; set; }
        [Parameter] public System.Guid? ParentId { get; set; }
        [Parameter] public System.Type ParentType { get; set; }
        [Parameter] public string ParentProperty { get; set; }
        [Parameter] public int Levels { get; set; }
        [Parameter] public int? PageSize { get; set; }
        [Parameter] public string SearchQuery { get; set; }
        [Parameter] public bool InitializeData { get; set; } = true;

        [Parameter] public EventCallback<bool> ContentLoading { get; set; }
        [Parameter] public EventCallback<List<DataEntity>> ContentUpdated { get; set; }
        [Parameter] public EventCallback<CsContentPaging> FieldsUpdated { get; set; }

        [Parameter] public string SortField { get; set; }
        [Parameter] public int Start { get; set; }
        [Parameter] public int? Skip { get; set; }
        [Parameter] public int? Take { get; set; }
        [Parameter] public bool UseQueryString { get; set; } = true;
        [Parameter] public bool UseQuerySearch { get; set; } = false;
        [Parameter] public bool StartAtLastPage { get; set; } = false;
        [Parameter] public bool UseCache { get; set; } = true;
        [Parameter] public bool ShowUnpublished { get; set; } = false;
        [Parameter] public List<Guid> ExcludeItems { get; set; }
        [Parameter] public bool InvertColors { get; set; } = false;
        [Parameter] public int AdjacentPageButtonCount { get; set; } = 2;

        #endregion

        #region Local Vars

        /// <summary>
        /// Stays 0 until the first Update has been started, then is set to 1 so OnAfterRenderAsync
        /// runs Update at most once.
        /// </summary>
        protected int RenderLoading;
        /// <summary>
        /// Set by UpdatePaging before a load and cleared at the end of UpdateData or when the load
        /// throws. While it is set, Update returns early and CsPaging receives it as UpdatingData.
        /// </summary>
        private bool busy = false;
        private CsPaging PagingComponent;
        private bool ParametersLoaded = false;
        /// <summary>
        /// Comma-separated "Property:weight" pairs handed to the service's Search, e.g.
        /// "Name:10,Email:5".
        /// </summary>
        private string PropertiesAndWeights { get; set; }

        #endregion

        #region Local Parameters

        /// <summary>
        /// Holds the paging data from the last response with status 200 and is null before one
        /// arrives. UpdatePaging, PrevPage and NextPage read its members, so they need a successful
        /// load first.
        /// </summary>
        Garmerio.API.Models.Response.Paging Paging { get; set; }
        [Parameter] public Dictionary<string, string> QueryParams { get; set; } = new Dictionary<string, string>();
        [Parameter] public bool SortAsc { get; set; } = true;

        #endregion

        #region Public Functions

        /// <summary>
        /// Returns the search, sort, filter and paging settings to their defaults. ListType, the
        /// parent settings and ExcludeItems are left as they are. Update passes false so it can
        /// read the URL before loading.
        /// </summary>
        public async Task Reset(bool update = true)
        {
            PropertiesAndWeights = "";
            SearchQuery = "";
            if (QueryParams != null) QueryParams.Clear();
            Start = 0;
            Skip = null;
            Take = null;
            StartAtLastPage = false;
            ShowUnpublished = false;
            UseQueryString = true;
            UseQuerySearch = false;
            UseCache = true;
            SortField = null;
            SortAsc = true;
            Levels = 0;
            PageSize = null;

            if (update) await UpdateData();
        }
        public async Task Reload()
        {
            await UpdateData();
        }
        /// <summary>
        /// Sets the search weights explicitly and drops any filter parameters. Start goes back to 0
        /// so the results begin at the first page.
        /// </summary>
        public async Task UpdateSearchQuery(string propertiesAndWeights = "Name:10,FirstName:10,LastName:10,Email:5,Excerpt:5,Description:5", string searchQuery = "")
        {
            SearchQuery = searchQuery;
            PropertiesAndWeights = propertiesAndWeights;
            if (QueryParams != null) QueryParams.Clear();
            Start = 0;

            await UpdateData();
        }
        /// <summary>
        /// A supplied dictionary is stored as the same instance, not a copy. Existing search
        /// weights are kept, and the default weights are used only when none are set.
        /// </summary>
        public async Task UpdateSearchQuery(string searchQuery = "", Dictionary<string, string> queryParams = null)
        {
            SearchQuery = searchQuery;

            // UpdateData adds its exclude entry to this same dictionary, so that entry stays in
            // the caller's dictionary and in QueryParams for later loads.
            if (queryParams != null) QueryParams = queryParams;
            else if (QueryParams != null) QueryParams.Clear();

            if (Strings.IsEmpty(PropertiesAndWeights)) PropertiesAndWeights = "Name:10,FirstName:10,LastName:10,Email:5,Excerpt:5,Description:5";
            Start = 0;

            await UpdateData();
        }
        public async Task UpdateSort(string field, bool asc)
        {
            SortField = field;
            SortAsc = asc;

            await UpdateData();
        }
        public void SetParentId(Guid? parentId)
        {
            ParentId = parentId;
        }
        /// <summary>
        /// Replaces the filter parameters. With resetSearch the search text is cleared, so the load
        /// goes through Get rather than Search. A sort field or direction is changed only when one
        /// is given.
        /// </summary>
        public async Task SetQueryParams(Dictionary<string, string> query, bool resetStart = true, bool resetSearch = true, string sortField = null, bool? sortAsc = null)
        {
            if (resetSearch)
            {
                PropertiesAndWeights = "";
                SearchQuery = "";
            }

            QueryParams = query;
            
            if (resetStart) Start = 0;

            if (Strings.HasValue(sortField)) SortField = sortField;
            if (sortAsc.HasValue) SortAsc = sortAsc.Value;

            await UpdateData();
        }
        /// <summary>
        /// Calls the chosen service method by reflection, awaits the Task it returns and reads
        /// Result. A status 200 response supplies the items, the paging data and the corrected
        /// Start. ContentUpdated is raised whenever a call was made, even with an empty list.
        /// </summary>
        public async Task UpdateData()
        {
            // The service methods are generic over the list type, e.g. ListType Course gives
            // EntityList<Course> as the type argument.
            var entityList = typeof(EntityList<>).MakeGenericType(new Type[] { ListType });
            var excludeParams = QueryParams;

            if(ExcludeItems != null && ExcludeItems.Any())
            {
                if (excludeParams == null)
                {
                    excludeParams = new Dictionary<string, string>();
                }

                // An exclude value already in the parameters wins over ExcludeItems. Otherwise the
                // ids are joined with commas, e.g. two ids give "id1,id2".
                if (!excludeParams.ContainsKey("exclude"))
                {
                    excludeParams.Add("exclude", string.Join(",", ExcludeItems.Select(i => i.ToString())));
                }
            }

            object funcCall;

            if (Strings.HasValue(SearchQuery))
            {
                // The argument order has to match the parameter order of StateService's public
                // Search method, or Invoke throws. Invoke returns the method's Task as a plain
                // object.
                funcCall = typeof(StateService).GetMethod("Search").MakeGenericMethod(new System.Type[] { entityList }).Invoke(StateService, new object[] { ListType.Name, PropertiesAndWeights, SearchQuery, ParentId, ParentProperty, ShowUnpublished, Start, PageSize, SortField, SortAsc, Skip, Take, excludeParams });
            }
            else
            {
                string contentKey = null;

                if (ParentType != null)
                {
                    // The property name is matched case-insensitively, but the key uses the
                    // property's own casing, e.g. "Course.<ParentId>.Articles". When no property
                    // matches, the key stays null and nothing is loaded.
                    var parentProperty = ParentType.GetProperties().FirstOrDefault(p => p.Name.ToLower() == ParentProperty.ToLower());

                    if (parentProperty != null)
                        contentKey = ParentType.Name + "." + ParentId.ToString() + "." + parentProperty.Name;
                }
                else
                {
                    contentKey = ListType.Name;
                }

                // With no content key, funcCall is null, so nothing is loaded or reported, and
                // only busy is cleared.
                funcCall = Strings.HasValue(contentKey)
                    ? typeof(StateService).GetMethod("Get").MakeGenericMethod(new System.Type[] { entityList }).Invoke(StateService, new object[] { contentKey, Levels, ShowUnpublished, UseCache, Start, PageSize, excludeParams, SortField, SortAsc, Skip, Take })
                    : null;
            }

            if (funcCall != null)
            {
                await (Task)funcCall;

                var list = new List<DataEntity>();
                // The task's result type is known only at runtime, so Result, Response and
                // ContentItem are all read through reflection.
                var result = funcCall.GetType().GetProperty("Result").GetValue(funcCall);

                // Any status other than 200 leaves the list empty and keeps the previous Paging,
                // but ContentUpdated and UpdateHash still run.
                if (result != null && ((APIResponse)result.GetType().GetProperty("Response").GetValue(result)).Status.Code == 200)
                {
                    foreach (DataEntity item in (IEnumerable)result.GetType().GetProperty("ContentItem").GetValue(result))
                        list.Add(item);

                    var response = (APIResponse)result.GetType().GetProperty("Response").GetValue(result);

                    Paging = response.Paging;
                    // Start takes the index the service actually served, so a requested start of
                    // -1 or one out of range is replaced by the real value.
                    Start = Paging.StartIndex;

                    if (!Strings.HasValue(SortField))
                    {
                        var properties = list.GetType().GetProperties().Where(p => p.GetCustomAttribute<ListColumn>() != null);

                        if (properties.Any())
                        {
                            var firstProperty = properties.OrderBy(p => p.GetCustomAttribute<ListColumn>().Order).First();
                            var firstAttribute = firstProperty.GetCustomAttribute<ListColumn>();

                            SortField = Strings.HasValue(firstAttribute.SortField) ? firstAttribute.SortField : firstProperty.Name;
                        }
                    }
                }

                await ContentUpdated.InvokeAsync(list);

                await UpdateHash();
            }

            // Reached on every path that does not throw, so the next page request is accepted.
            busy = false;
            StateHasChanged();
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Given to CsPaging as its PageSelected callback. It reads Paging.TotalResults, so it must
        /// only run after a successful load.
        /// </summary>
        protected async Task UpdatePaging(int start)
        {
            // Starts outside 0 to TotalResults, the start already shown, and any start asked for
            // while a page is still loading are ignored.
            if (!busy && start >= 0 && start < Paging.TotalResults && start != Start)
            {
                Start = start;
                // Set before loading so that a second click during the load is ignored. The catch
                // clears it again so a failed load does not block paging.
                busy = true;

                try
                {
                    await UpdateData();
                }
                catch
                {
                    busy = false;
                    throw;
                }
            }

            await Task.FromResult(true);
        }
        #endregion

        #region Functions
        public async Task PrevPage()
        {
            // With PageSize 25, StartIndex 10 goes to 0 and StartIndex 50 goes to 25.
            await UpdatePaging((Paging.StartIndex < Paging.PageSize) ? 0 : Paging.StartIndex - Paging.PageSize);
        }
        public async Task NextPage()
        {
            // With PageSize 25, StartIndex 25 asks for 50. When that reaches TotalResults,
            // UpdatePaging ignores it.
            await UpdatePaging(Paging.StartIndex + Paging.PageSize);
        }
        /// <summary>
        /// Rebuilds the current URL with the paging, sort and search state and passes it to the
        /// page script. Update reads these same keys back, so the state can be rebuilt from the
        /// URL. A null Skip or Take becomes an empty string through ToString.
        /// </summary>
        protected async Task UpdateHash()
        {
            if (UseQueryString)
            {
                var urlWithSearch = ClientRouteService.FullCurrentRoute;
                urlWithSearch = ClientRouteService.SetQueryParam(urlWithSearch, "start", Start.ToString());
                urlWithSearch = ClientRouteService.SetQueryParam(urlWithSearch, "skip", Skip.ToString());
                urlWithSearch = ClientRouteService.SetQueryParam(urlWithSearch, "take", Take.ToString());
                urlWithSearch = ClientRouteService.SetQueryParam(urlWithSearch, "sort", SortField);
                urlWithSearch = ClientRouteService.SetQueryParam(urlWithSearch, "sortdir", SortAsc ? "asc" : "desc");
                urlWithSearch = ClientRouteService.SetQueryParam(urlWithSearch, "search", SearchQuery);

                await JS.InvokeAsync<string>("CoreHelpers.changeUrl", urlWithSearch);
            }
        }
        public async Task Update(bool reset = false, bool initialize = true)
        {
            // Does nothing while a page load is still running.
            if (busy) return;

            if (reset)
            {
                await Reset(false);
                // Passes null so the parent can clear its list before any new data arrives.
                await ContentUpdated.InvokeAsync(null);

                StateHasChanged();
            }

            var currentPath = ClientRouteService.FullCurrentRoute;

            // With reset, every URL value stays null, so the defaults set by Reset stand. The
            // search value is also read when only UseQuerySearch is set.
            var queryStart = UseQueryString && !reset ? ClientRouteService.GetQueryParam(currentPath, "start") : null;
            var querySkip = UseQueryString && !reset ? ClientRouteService.GetQueryParam(currentPath, "skip") : null;
            var queryTake = UseQueryString && !reset ? ClientRouteService.GetQueryParam(currentPath, "take") : null;
            var querySort = UseQueryString && !reset ? ClientRouteService.GetQueryParam(currentPath, "sort") : null;
            var querySortDir = UseQueryString && !reset ? ClientRouteService.GetQueryParam(currentPath, "sortdir") : null;
            var querySearch = (UseQueryString || UseQuerySearch) && !reset ? ClientRouteService.GetQueryParam(currentPath, "search") : null;

            if (Strings.HasValue(queryStart))
                Start = int.TryParse(queryStart, out int start) ? start : 0;

            if (Strings.HasValue(querySkip))
                Skip = int.TryParse(querySkip, out int skip) ? skip : 0;

            if (Strings.HasValue(queryTake))
                Take = int.TryParse(queryTake, out int take) ? take : 0;

            if (Strings.HasValue(querySort))
                SortField = querySort;

            if (Strings.HasValue(querySortDir))
                SortAsc = querySortDir == null || querySortDir.Equals("asc");

            if (Strings.HasValue(querySearch))
                SearchQuery = querySearch;

            // The weights are overwritten on every Update, either from the ListGrid attribute or
            // with the default list, replacing any set earlier through UpdateSearchQuery.
            var listAttribute = ListType.GetCustomAttribute<ListGrid>();
            if (listAttribute != null && Strings.HasValue(listAttribute.SearchFields))
            {
                PropertiesAndWeights = listAttribute.SearchFields;
            }
            else
            {
                PropertiesAndWeights = "Name:10,FirstName:10,LastName:10,Email:5,Excerpt:5,Description:5";
            }

            // The default sort comes from ListGrid's DefaultSortField and direction. Failing that,
            // it comes from the ListColumn property with the lowest Order, using its SortField or
            // else the property name.
            if (!Strings.HasValue(SortField))
            {
                if (listAttribute != null && Strings.HasValue(listAttribute.DefaultSortField))
                {
                    SortField = listAttribute.DefaultSortField;
                    SortAsc = listAttribute.DefaultSortAsc;
                }
                else
                {
                    var properties = ListType.GetProperties().Where(p => p.GetCustomAttribute<ListColumn>() != null);
                    var firstProperty = properties.OrderBy(p => p.GetCustomAttribute<ListColumn>().Order).FirstOrDefault();
                    if (firstProperty != null)
                    {
                        var firstAttribute = firstProperty.GetCustomAttribute<ListColumn>();
                        SortField = Strings.HasValue(firstAttribute.SortField) ? firstAttribute.SortField : firstProperty.Name;
                    }
                }
            }

            // When nothing set a start and StartAtLastPage is on, -1 is sent as the start. The
            // served StartIndex then replaces it after the load.
            if (Start == 0 && StartAtLastPage) Start = -1;

            // FieldsUpdated is raised before loading so the parent sees the settings taken from
            // the URL. With initialize false, no load happens here.
            await FieldsUpdated.InvokeAsync(this);
            if (initialize) await UpdateData();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Runs after every render, but RenderLoading limits the call to Update to the first pass
        /// where parameters are loaded.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (RenderLoading == 0 && ParametersLoaded)
            {
                RenderLoading = 1;
                await Update(false, InitializeData);
            }
        }
        /// <summary>
        /// Sets the flag that OnAfterRenderAsync waits for, and queues a render so that an
        /// after-render pass follows.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            if (!ParametersLoaded)
            {
                ParametersLoaded = true;
                StateHasChanged();
            }
        }
        /// <summary>
        /// Renders only the CsPaging control. Paging is null until the first successful load, busy
        /// is passed as UpdatingData and page selections go to UpdatePaging.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsPaging>(0);
            builder.AddAttribute(1, "Paging", Paging);
            builder.AddAttribute(2, "AdjacentPageButtonCount", AdjacentPageButtonCount);
            builder.AddAttribute(3, "UpdatingData", busy);
            builder.AddAttribute(4, "PageSelected", EventCallback.Factory.Create<int>(this, UpdatePaging));
            builder.AddAttribute(5, "InvertColors", InvertColors);
            builder.AddComponentReferenceCapture(6, component => PagingComponent = (CsPaging)component);
            builder.CloseComponent();
        }
        #endregion
    }
}
