/*
 * Draws a paging bar for a list whose item type is known only at runtime, and loads each page
 * through the injected state service. A load starts when ParentId or ListType changes, when Reset,
 * UpdateSearchQuery or SetQueryParams is called, or when a page control is clicked. Each path sets
 * Start and calls UpdateData. UpdateData calls the service's generic Search or Get through
 * reflection, forwards the items through ContentUpdated and stores the returned Paging.
 * BuildRenderTree uses that Paging to draw a drop-down for small screens and numbered buttons for
 * larger ones. The shared busy flag makes clicks during a load do nothing.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Components.FormInput;
using Garmerio.Core.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.Navigation
{
    public class ContentPagingComponent : ComponentBase
    {
        /// <summary>
        /// Used as a flag: it stays zero until OnParametersSetAsync first sees a new ParentId or
        /// ListType, and only then may BuildRenderTree draw anything.
        /// </summary>
        protected int RenderLoading;

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Parameter]
        public Type ListType { get; set; }

        [Parameter]
        public Guid? ParentId { get; set; }

        [Parameter]
        public Type ParentType { get; set; }

        [Parameter]
        public string ParentProperty { get; set; }

        [Parameter]
        public int? PageSize { get; set; }

        [Parameter]
        public string SearchQuery { get; set; }

        [Parameter]
        public string PropertiesAndWeights { get; set; }

        [Parameter]
        public EventCallback<bool> ContentLoading { get; set; }

        [Parameter]
        public EventCallback<List<EditableContent>> ContentUpdated { get; set; }

        [Parameter]
        public int AdjacentPageButtonCount { get; set; } = 2;

        /// <summary>
        /// Extra filters for the Get path; the Search call never receives them.
        /// </summary>
        [Parameter]
        public Dictionary<string, string> QueryParams { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Holds the ParentId and ListType of the last parameter-driven load, so parameter updates
        /// that change neither one do not reload.
        /// </summary>
        private Guid? CurrentParentId { get; set; }
        private Type CurrentListType { get; set; }
        /// <summary>
        /// Zero-based item offset sent to the service; UpdatePaging compares against it so clicking
        /// the page already shown does nothing.
        /// </summary>
        private int Start { get; set; }
        /// <summary>
        /// Null until the first load completes; BuildRenderTree draws nothing while it is null.
        /// </summary>
        private Paging Paging { get; set; }
        /// <summary>
        /// Set for the whole of a load; UpdatePaging refuses to start another while it is true, and
        /// it also shows the spinner.
        /// </summary>
        private bool busy = false;
        /// <summary>
        /// The page load most recently started by UpdatePaging, or a completed task when a click
        /// was rejected, so click handlers can always await it.
        /// </summary>
        private Task pagingLoad = Task.CompletedTask;

        public async Task Reset()
        {
            PropertiesAndWeights = "";
            SearchQuery = "";
            QueryParams.Clear();
            Start = 0;
            await UpdateData();
        }

        /// <summary>
        /// A non-empty searchQuery takes the Search path; with the default empty query the list is
        /// loaded through Get instead.
        /// </summary>
        public async Task UpdateSearchQuery(string propertiesAndWeights = "Name:10", string searchQuery = "")
        {
            SearchQuery = searchQuery;
            PropertiesAndWeights = propertiesAndWeights;
            QueryParams.Clear();
            Start = 0;
            await UpdateData();
        }

        /// <summary>
        /// The caller's dictionary is stored by reference, so a later Reset or UpdateSearchQuery
        /// clears that same dictionary.
        /// </summary>
        public async Task SetQueryParams(Dictionary<string, string> query)
        {
            PropertiesAndWeights = "";
            SearchQuery = "";
            QueryParams = query;
            Start = 0;
            await UpdateData();
        }

        /// <summary>
        /// ContentLoading is raised here only with true; the parent learns that loading finished
        /// through ContentUpdated.
        /// </summary>
        private async Task UpdateData()
        {
            busy = true;
            await ContentLoading.InvokeAsync(busy);

            // The service methods are generic over the result type, which is built at runtime as
            // EntityList of ListType.
            Type list = typeof(EntityList<>).MakeGenericType(ListType);

            object task;
            if (Strings.HasValue(SearchQuery))
            {
                // Search
                MethodInfo method = typeof(StateService).GetMethod("Search");
                MethodInfo generic = method.MakeGenericMethod(list);
                task = generic.Invoke(
                    StateService,
                    new object[] { Strings.Right(ListType.ToString(), "."), PropertiesAndWeights, SearchQuery, true, Start, PageSize });
            }
            else
            {
                // Load data
                MethodInfo method = typeof(StateService).GetMethod("Get");
                MethodInfo generic = method.MakeGenericMethod(list);
                string key = null;
                if(ParentType != null)
                {
                    // ParentProperty must be set whenever ParentType is, because it is lowercased
                    // for a case-insensitive match. The key uses the property's declared casing,
                    // so ParentType Order with ParentProperty "items" yields
                    // "Order.<ParentId>.Items".
                    PropertyInfo prop = ParentType.GetProperties().Where(p => p.Name.ToLower() == ParentProperty.ToLower()).FirstOrDefault();
                    if(prop != null)
                    {
                        key = ParentType.Name + "." + ParentId.ToString() + "." + prop.Name;
                    }
                } else
                {
                    // Without a parent, the key is the item type's simple name.
                    key = ListType.Name;
                }
                if (Strings.HasValue(key))
                {
                    task = generic.Invoke(
                        StateService,
                        new object[] { key, 0, true, true, Start, PageSize, QueryParams });
                } else
                {
                    // When the parent property was not found, nothing is loaded, busy stays true
                    // and ContentUpdated is not raised.
                    task = null;
                }
            }

            if (task != null)
            {
                // Awaiting through the non-generic Task base works because only completion is
                // needed here; the typed result is read next.
                await (Task)task;

                // Get paging information
                List<EditableContent> editableContent = new List<EditableContent>();
                // The result type is only known at runtime, so Result, ContentItem and Response
                // are all read by reflection.
                dynamic result = task.GetType().GetProperty("Result").GetValue(task);
                dynamic content = result.GetType().GetProperty("ContentItem").GetValue(result);
                foreach (Content ec in content)
                {
                    // Each item must actually be an EditableContent, otherwise this cast throws.
                    editableContent.Add((EditableContent)ec);
                }
                APIResponse response = (APIResponse)result.GetType().GetProperty("Response").GetValue(result);
                // This Paging drives the next render: page count, current page and whether the bar
                // shows at all.
                Paging = response.Paging;

                // Return the loaded content to the parent component
                await ContentUpdated.InvokeAsync(editableContent);
                busy = false;
                // Needed because loads started from Reset, UpdateSearchQuery or SetQueryParams are
                // not tied to an event handler that would re-render on its own.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Starts a load only when idle, when start lies in 0 to TotalResults minus one, and when
        /// start differs from Start. With 95 results, start 100 or the -1 "Go to Page..." option is
        /// rejected. Paging must already be non-null, which holds because only rendered controls
        /// call this.
        /// </summary>
        protected EventCallback UpdatePaging(int start)
        {
            pagingLoad = Task.CompletedTask;
            if (!busy && start >= 0 && start < Paging.TotalResults && start != Start)
            {
                Start = start;
                // UpdateData is started here and the click handlers await it; it calls
                // StateHasChanged itself once the data arrives.
                pagingLoad = LoadPage();
            }

            // Callers ignore this value; they await pagingLoad instead.
            return new EventCallback();
        }

        private async Task LoadPage()
        {
            try
            {
                await UpdateData();
            }
            catch
            {
                // Clears busy on failure so the next click is not blocked, then rethrows so the
                // awaiting click handler sees the error.
                busy = false;
                throw;
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // On the first call both stored values are null, so a load starts as soon as ListType
            // or ParentId is supplied.
            if (ParentId != CurrentParentId || ListType != CurrentListType)
            {
                CurrentParentId = ParentId;
                CurrentListType = ListType;
                Start = 0;
                RenderLoading = 1;
                await UpdateData();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The bar is drawn only when there is more than one page, that is, when fewer results
            // came back than exist in total.
            if (RenderLoading > 0 && Paging != null && Paging.ReturnedResults < Paging.TotalResults)
            {
                // Sequence numbers are fixed literals tied to each source position so Blazor's
                // diff can match elements between renders.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "paging");

                Dictionary<string, object> allPages = new Dictionary<string, object>();
                if (AdjacentPageButtonCount < 1 || AdjacentPageButtonCount > 10)
                {
                    // Out-of-range values overwrite the parameter itself with the default of 2.
                    AdjacentPageButtonCount = 2;
                }
                int windowSize = AdjacentPageButtonCount * 2 + 1;
                Dictionary<string, object> visiblePages;
                int currentPage = Paging.StartIndex / Paging.PageSize;
                // Index of the first page of the last full window. With 200 results, PageSize 10
                // and 2 adjacent buttons: windowSize 5, pageCount 20, lastViablePage 15.
                int lastViablePage = (int)Math.Ceiling((double)Paging.TotalResults / Paging.PageSize) - windowSize;
                int pageCount = (int)Math.Ceiling((double)Paging.TotalResults / Paging.PageSize);
                bool showFirstPage = false;
                bool showLastPage = false;
                int firstVisible = 0;

                // Maps labels "Page 1", "Page 2"… to start offsets 0, PageSize, 2×PageSize… up to
                // the last partial page.
                for (int index = 0; index < Paging.TotalResults; index += Paging.PageSize)
                {
                    allPages.Add("Page " + (index / Paging.PageSize + 1).ToString(), index);
                }

                // Windowing applies only when there are more pages than window slots; otherwise
                // every page is listed.
                if (Paging.TotalResults > 0 && windowSize < allPages.Count)
                {
                    int position = 0;
                    firstVisible = currentPage - AdjacentPageButtonCount;
                    // Near the start the window is pinned to page index 0, and near the end to
                    // lastViablePage; otherwise it is centred. In the example, currentPage 8 gives
                    // firstVisible 6, showing pages 7 to 11.
                    if (currentPage < windowSize)
                    {
                        firstVisible = 0;
                    }
                    else if (currentPage >= lastViablePage)
                    {
                        firstVisible = lastViablePage;
                    }
                    // Page 1 plus an ellipsis appear only once the window has moved past the first
                    // windowSize pages; firstVisible 1 is handled separately in the buttons below.
                    if (currentPage >= windowSize && firstVisible > 1)
                    {
                        showFirstPage = true;
                    }
                    if (firstVisible < lastViablePage)
                    {
                        showLastPage = true;
                    }
                    else
                    {
                        firstVisible = lastViablePage;
                    }
                    // When exactly one page would be left between the window and the last page,
                    // the window is widened to include it instead of showing an ellipsis. With 6
                    // pages and 2 adjacent buttons, lastViablePage is 1, and currentPage 0 gives
                    // firstVisible 0, so the window grows to 6 and shows every page.
                    if (firstVisible + windowSize + 1 == pageCount)
                    {
                        showLastPage = false;
                        windowSize++;
                    }

                    visiblePages = new Dictionary<string, object>();
                    // Position counts pages in offset order, so it equals the zero-based page
                    // index used by firstVisible.
                    foreach (KeyValuePair<string, object> page in allPages.OrderBy(o => (int)o.Value))
                    {
                        if (position >= firstVisible && position < firstVisible + windowSize)
                        {
                            visiblePages.Add(page.Key, page.Value);
                        }
                        position++;
                    }
                }
                else
                {
                    visiblePages = new Dictionary<string, object>(allPages);
                }

                Dictionary<string, object> options = new Dictionary<string, object>();
                // -1 is a placeholder entry; selecting it is rejected by UpdatePaging's range
                // check.
                options.Add("Go to Page...", -1);
                foreach (KeyValuePair<string, object> page in visiblePages.OrderBy(o => (int)o.Value))
                {
                    options.Add(page.Key, page.Value);
                }
                visiblePages = new Dictionary<string, object>(options);

                // Page selector for small screens
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "hide-tabp-and-up");
                builder.OpenComponent<SfListboxComponent>(4);
                builder.AddAttribute(5, "Options", visiblePages);
                builder.AddAttribute(6, "OptionType", typeof(int));
                builder.AddAttribute(7, "ChangeEvent", EventCallback.Factory.Create<object>(this, async i =>
                {
                    // The list box reports the chosen value as an object, so it is parsed back to
                    // the start offset.
                    UpdatePaging(int.Parse(i.ToString()));
                    await pagingLoad;
                }));
                builder.AddAttribute(8, "IncludeEmptySelection", false);
                builder.AddAttribute(9, "Value", (object)Paging.StartIndex);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(10, "\r\n        ");

                // Page buttons for larger screens
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "pages hide-below-tabp");

                builder.OpenElement(13, "a");
                // The disabled class only changes styling; a click still runs, asks for offset 0
                // and is ignored when already there.
                builder.AddAttribute(14, "class", "prev " + (Paging.StartIndex <= 0 ? "disabled" : ""));
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e =>
                {
                    UpdatePaging(Paging.StartIndex < Paging.PageSize ? 0 : Paging.StartIndex - Paging.PageSize);
                    await pagingLoad;
                }));
                builder.AddMarkupContent(16, "<i class=\"fal fa-arrow-left\" aria-hidden=\"true\"></i>");
                builder.CloseElement();

                if (showFirstPage)
                {
                    builder.OpenElement(17, "a");
                    builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e =>
                    {
                        UpdatePaging(0);
                        await pagingLoad;
                    }));
                    builder.AddContent(19, "1");
                    builder.CloseElement();
                    builder.AddMarkupContent(20, "\r\n                ");
                    builder.AddMarkupContent(21, "<span><i class=\"fal fa-ellipsis-h\"></i></span>");
                }
                else if (firstVisible == 1)
                {
                    // With the window starting at page index 1, page 1 sits directly before it, so
                    // no ellipsis is needed.
                    builder.OpenElement(22, "a");
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e =>
                    {
                        UpdatePaging(0);
                        await pagingLoad;
                    }));
                    builder.AddContent(24, "1");
                    builder.CloseElement();
                }

                foreach (KeyValuePair<string, object> page in visiblePages.OrderBy(o => (int)o.Value))
                {
                    // Skips the -1 "Go to Page..." entry, which belongs only to the drop-down.
                    if ((int)page.Value > -1)
                    {
                        builder.OpenElement(25, "a");
                        builder.AddAttribute(26, "class", Paging.StartIndex == (int)page.Value ? "current" : "");
                        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e =>
                        {
                            UpdatePaging((int)page.Value);
                            await pagingLoad;
                        }));
                        // Strips the label prefix so the button shows only the number, for example
                        // "Page 7" becomes "7".
                        builder.AddContent(28, page.Key.Replace("Page ", ""));
                        builder.CloseElement();
                    }
                }

                if (showLastPage)
                {
                    builder.AddMarkupContent(29, "<span><i class=\"fal fa-ellipsis-h\"></i></span>\r\n                ");
                    builder.OpenElement(30, "a");
                    builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e =>
                    {
                        // lastViablePage + windowSize equals pageCount here, so this is the start
                        // offset of the final page: 20 pages of 10 gives 190.
                        UpdatePaging((lastViablePage + windowSize) * Paging.PageSize - Paging.PageSize);
                        await pagingLoad;
                    }));
                    builder.AddContent(32, lastViablePage + windowSize);
                    builder.CloseElement();
                }

                builder.OpenElement(33, "a");
                // As with prev, disabled is only styling; an out-of-range offset is rejected by
                // UpdatePaging.
                builder.AddAttribute(34, "class", "next " + (Paging.StartIndex >= Paging.TotalResults - Paging.PageSize ? "disabled" : ""));
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e =>
                {
                    UpdatePaging(Paging.StartIndex + Paging.PageSize);
                    await pagingLoad;
                }));
                builder.AddMarkupContent(36, "<i class=\"fal fa-arrow-right\" aria-hidden=\"true\"></i>");
                builder.CloseElement();

                // Shown while a load started from this bar is still running, since the handlers
                // re-render before awaiting it.
                if (busy)
                {
                    builder.AddMarkupContent(37, "<span><i class=\"fal fa-sync fa-spin fa-fw\"></i></span>");
                }

                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
