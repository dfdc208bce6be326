/*
 * Turns the current browser route into a displayed learning-content item, keeping up to three
 * items (the current one and its neighbours) rendered in a small ring of slots. The first render
 * and every navigation event feed CheckRoute, which parses view or preview routes, prepares
 * preview or sign-in state, and then calls RenderComponents. RenderComponents reuses a slot if the
 * item is already loaded, or else fetches it through the state service. It then updates the tree,
 * course navigation, bookmark and progress, and preloads the next and previous items into the
 * other slots. The loading wrapper and the slots are shown or hidden through JavaScript interop,
 * using the element ids that BuildRenderTree writes.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Parameter;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.LearningContent
{
    public class ContentRenderComponent : ComponentBase, IDisposable
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected ICachingService CachingService { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        /// <summary>
        /// May still be null when loading starts; RenderComponents polls for it for up to ten
        /// seconds before it skips the tree steps.
        /// </summary>
        [Parameter] public TreeComponent TreeComponent { get; set; }
        /// <summary>
        /// Raised with the current item after each load and after each edit that arrives through
        /// ContentUpdated.
        /// </summary>
        [Parameter] public EventCallback<EditableContent> ContentChanged { get; set; }

        /// <summary>
        /// Set when a lookup finds no item and cleared at the start of each new route check; while
        /// it is set, BuildRenderTree shows only the not-found text.
        /// </summary>
        protected bool NotFound;
        /// <summary>
        /// Three-slot ring: the current item sits at CurrentContentPointer and its neighbours in
        /// the other two slots; a null slot is empty, and every slot is rendered as its own view.
        /// </summary>
        protected EditableContent[] Content { get; set; } = new EditableContent[3];
        /// <summary>
        /// Always 0, 1 or 2; it selects the slot that CurrentContent returns and the slot that is
        /// shown.
        /// </summary>
        protected int CurrentContentPointer;
        protected string ItemId { get; set; }
        /// <summary>
        /// CheckRoute clears Route when a view route carries an item id; when both are set, a fresh
        /// lookup uses Route first.
        /// </summary>
        protected string Route { get; set; }
        protected string PreviewToken { get; set; }
        /// <summary>
        /// The last route handled, so repeated location events for the same route do nothing.
        /// </summary>
        private string LastUrl { get; set; }
        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it exists only after a
        /// CourseContent has been rendered.
        /// </summary>
        protected CourseNavigationComponent CourseNavigation { get; set; }
        public EditableContent CurrentContent { get { return Content[CurrentContentPointer]; } }
        protected int RenderLoading { get; set; } = 0;
        /// <summary>
        /// Passed as LayoutId to the view in every slot.
        /// </summary>
        private Guid id = Guid.NewGuid();
        /// <summary>
        /// New GUID-based ids per instance, so the ids targeted by the JavaScript helpers differ
        /// between instances.
        /// </summary>
        private readonly string loadingId = Strings.GuidToId(Guid.NewGuid());
        private readonly string contentId = Strings.GuidToId(Guid.NewGuid());
        public bool ShowTree { get; set; } = false;
        private bool FirstLoad = true;


        /// <summary>
        /// Loads the content for the current route or item id
        /// and displays it together with its adjacent content
        /// </summary>
        private async System.Threading.Tasks.Task RenderComponents()
        {
            if (!Strings.HasValue(ItemId) && !Strings.HasValue(Route))
            {
                return;
            }

            try
            {
                APIResponse response = new APIResponse();
                response.Status = new Garmerio.API.Models.Response.Status { Code = Garmerio.API.Models.Response.StatusCode.REQUEST_FAILED, Message = "Request failed after initialization" };
                SysOut.WriteLine("CourseView => Check Tree", true, true);
                if (TreeComponent != null)
                {
                    // Set unpublished flag of TreeComponent
                    if (DataService.PreviewMode)
                    {
                        TreeComponent.SetPreviewMode(true);
                        TreeComponent.SetUnpublished(true);
                    }
                    else
                    {
                        TreeComponent.SetPreviewMode(false);
                        TreeComponent.SetUnpublished(false);
                    }
                }

                // Check if the current content has already been selected
                EditableContent currentContent = null;
                // A hit in one of the three slots, such as a neighbour preloaded by an earlier
                // load, needs no fetch: only the pointer moves, and the tree flag and the other
                // slots stay as they were.
                if (
                    (Strings.HasValue(ItemId) && Content.Any(c => c != null && c.Id.ToString() == ItemId)) ||
                    (Strings.HasValue(Route) && Content.Any(c => c != null && c.Url == Route))
                )
                {
                    // First picks the item by id or by route; the loop then maps that item back to
                    // its slot index by comparing Id.
                    currentContent = Content.First(c => c != null && ((Strings.HasValue(ItemId) && c.Id.ToString() == ItemId) || (Strings.HasValue(Route) && c.Url == Route)));
                    for (int i = 0; i < Content.Length; i++)
                    {
                        if (Content[i] != null && Content[i].Id == currentContent.Id)
                        {
                            CurrentContentPointer = i;
                            break;
                        }
                    }
                }
                else
                {
                    // Get content by url or id
                    if (Strings.HasValue(Route))
                    {
                        // When the item is not cached yet, a render is requested before the fetch;
                        // a cached item is read without one.
                        if (!await StateService.CacheExists("route:" + Route, preview: DataService.PreviewMode))
                        {
                            StateHasChanged();
                        }
                        // Route lookups use a key prefixed with "route:", while id lookups use the
                        // bare id; both follow preview mode and pass useBackup: true.
                        GetResult<EditableContent> r = await StateService.Get<EditableContent>("route:" + Route, preview: DataService.PreviewMode, useBackup: true);
                        currentContent = r.ContentItem;
                    }
                    else if (Strings.HasValue(ItemId))
                    {
                        if (!await StateService.CacheExists(ItemId, preview: DataService.PreviewMode))
                        {
                            StateHasChanged();
                        }
                        GetResult<EditableContent> r = await StateService.Get<EditableContent>(ItemId, preview: DataService.PreviewMode, useBackup: true);
                        currentContent = r.ContentItem;
                    }

                    if (currentContent == null) // Content does not exist
                    {
                        // Only the flags change here, and the slots keep their items;
                        // BuildRenderTree checks NotFound and renders the not-found text instead
                        // of them.
                        NotFound = true;
                        await JS.InvokeVoidAsync("JsHelpers.hideObject", loadingId);
                        ShowTree = false;
                        StateHasChanged();
                        return;
                    }

                    // Do not display course and jump straight to first content.
                    if (currentContent is Course && !(currentContent is ExternalCourse))
                    {
                        // A course page itself is never shown: navigation goes to its next
                        // content's URL, or to a view URL built from the course id and item id
                        // when that URL is empty, or to the course list when there is no next
                        // content; client-side navigation raises LocationChanged, which starts a
                        // new route check.
                        Course c = (Course)currentContent;
                        if (c.NextContent.Entity != null)
                        { NavigationManager.NavigateTo(Strings.HasValue(c.NextContent.Entity.Url) ? c.NextContent.Entity.Url : ClientRouteService.ViewUrl(((DataEntity)currentContent).Id.Value, c.NextContent.Entity.Id), forceLoad: false); }
                        else
                        { NavigationManager.NavigateTo(ClientRouteService.CourseListUrl(), forceLoad: false); }
                        return;
                    }

                    // Setup content adjacency
                    CurrentContentPointer = Content[0] == null ? 0 : (CurrentContentPointer == Content.Length - 1) ? 0 : CurrentContentPointer + 1;

                    // The pointer has just moved one slot forward, wrapping 2 to 0 and starting at
                    // 0 while slot 0 is empty, so from pointer 1 the new item lands in slot 2, and
                    // from pointer 2 in slot 0.
                    Content[CurrentContentPointer] = currentContent;
                    StateHasChanged();

                    // Only display menu tree for non-external content
                    if (!(CurrentContent is ExternalCourse))
                    {
                        ShowTree = true;
                    }
                }



                // Reached by both the reuse path and the fetch path, so the page id always follows
                // the item now current.
                StateService.ContentLoading = false;
                StateService.CurrentPageId = ((DataEntity)currentContent).Id;

                // Render the content

                if (!FirstLoad)
                {
                    await JS.InvokeVoidAsync("JsHelpers.hideObject", loadingId);
                    // The slot is found by the "contentview" plus index id that BuildRenderTree
                    // gives each slot.
                    await JS.InvokeVoidAsync("JsHelpers.unhideObject", "contentview" + CurrentContentPointer.ToString());
                    await JS.InvokeVoidAsync("JsHelpers.unhideObject", contentId);
                }
                // With FirstLoad set, the loading wrapper is hidden and the slot revealed only
                // after the ContentChanged handlers finish; otherwise this happens before them.
                await ContentChanged.InvokeAsync(Content[CurrentContentPointer]);
                if (FirstLoad)
                {
                    await JS.InvokeVoidAsync("JsHelpers.hideObject", loadingId);
                    await JS.InvokeVoidAsync("JsHelpers.unhideObject", "contentview" + CurrentContentPointer.ToString());
                    await JS.InvokeVoidAsync("JsHelpers.unhideObject", contentId);
                }

                // Set setting for navigation in TreeComponent
                CourseContent courseContent = currentContent as CourseContent;
                // Only CourseContent goes on to the bookmark, progress, tree and preloading steps;
                // other item types stop after the final render.
                if(courseContent != null)
                {
                    // Root-dependent steps are skipped when the item has no root entity.
                    if (courseContent.RootContent.Entity != null)
                    {
                        Member user;
                        // Bookmark and progress are handled only when the current user is a
                        // Member.
                        if ((user = StateService.CurrentUser as Member) != null)
                        {
                            // Set bookmark
                            DataService.GetAsync(APIRouteService.BookmarkUrl(courseContent.RootContent.Entity.Id.Value, courseContent.Id.Value));
                            // Set visited
                            CourseProgress courseProgress = user.CourseProgress.Where(c => c.Course.Entity != null && c.Course.Entity.Id == courseContent.RootContent.Entity.Id).FirstOrDefault();
                            if (courseProgress != null)
                            {
                                // The progress entry is matched by the root course id; when the
                                // user has none, nothing is saved.
                                courseProgress.CurrentContentId = courseContent.Id;
                                await DataService.SetCurrentUser(user, false);
                            }
                        }

                        StateService.CurrentRootId = courseContent.RootContent.Entity.Id.ToString();
                    }


                    // Wait until TreeComponent is loaded
                    Fynydd.Halide.StopWatch sw = new StopWatch();
                    sw.Start();
                    // Polls every 100 ms until the parent supplies the tree or the stopwatch
                    // passes 10000 ms, which is about 100 checks.
                    while (TreeComponent == null && sw.GetTime<int>() < 10000)
                    {
                        await System.Threading.Tasks.Task.Delay(100);
                    }

                    sw.Stop();

                    if (TreeComponent != null)
                    {
                        // The tree must know the root before it is refreshed and expanded to the
                        // current page.
                        if (courseContent.RootContent.Entity != null)
                        {
                            await TreeComponent.SetRootContentId(courseContent.RootContent.Entity.Id.Value);
                        }
                        TreeComponent.Refresh();
                        await TreeComponent.ExpandToCurrentPage();
                    }

                    // Uses the navigation component reference captured during rendering.
                    CourseNavigation.Refresh(courseContent);

                    // Ensure adjacent content is in the content array
                    if (courseContent.NextContent.Entity != null && !Content.Any(c => c != null && c.Id == courseContent.NextContent.Entity.Id))
                    {
                        // Neighbours are fetched as CourseContent under a key that joins the
                        // neighbour id and the root id with a dot, and only when no slot already
                        // holds them.
                        EditableContent adjacentContent = (await StateService.Get<CourseContent>(courseContent.NextContent.Entity.Id.ToString() + "." + courseContent.RootContent.Entity.Id.ToString(), preview:DataService.PreviewMode, useBackup: true)).ContentItem;
                        // Next goes to slot 0, or to slot 1 when the current item is in slot 0:
                        // pointer 2 gives slot 0 and pointer 0 gives slot 1.
                        int preLoadPointer = CurrentContentPointer > 0 ? 0 : 1;
                        Content[preLoadPointer] = adjacentContent;
                    }
                    if (courseContent.PrevContent.Entity != null && !Content.Any(c => c != null && c.Id == courseContent.PrevContent.Entity.Id))
                    {
                        EditableContent adjacentContent = (await StateService.Get<CourseContent>(courseContent.PrevContent.Entity.Id.ToString() + "." + courseContent.RootContent.Entity.Id.ToString(), preview:DataService.PreviewMode, useBackup: true)).ContentItem;
                        // Previous goes to slot 2, or to slot 1 when the current item is in slot
                        // 2; with the rule for next, pointer 0 gives 1 and 2, pointer 1 gives 0
                        // and 2, and pointer 2 gives 0 and 1, so neither neighbour overwrites the
                        // current item or the other.
                        int preLoadPointer = CurrentContentPointer == Content.Length - 1 ? Content.Length - 2 : Content.Length - 1;
                        Content[preLoadPointer] = adjacentContent;
                    }
                }

                // Renders the preloaded neighbours into their hidden slots.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, leaving the loading wrapper and slots as
                // they were last set.
                SysOut.WriteLine(ex.ToString(), true, true);
            }
        }

        /// <summary>
        /// The slot views raise this with an edited item, and it always replaces the current slot;
        /// because of the cast, only a CourseContent is accepted, and any other type throws
        /// InvalidCastException.
        /// </summary>
        protected async System.Threading.Tasks.Task ContentUpdated(EditableContent Content)
        {
            this.Content[CurrentContentPointer] = (CourseContent) Content;
            StateHasChanged();

            await ContentChanged.InvokeAsync(CurrentContent);

            // Set setting for navigation in TreeComponent
            if (CurrentContent is CourseContent)
            {
                CourseNavigation.Refresh((CourseContent)CurrentContent);
            }
        }

        private async System.Threading.Tasks.Task CheckRoute()
        {

            Route = ClientRouteService.CurrentRoute;

            if (Route != LastUrl)
            {
                // Stored before the validity check, so a menu route is not checked again either.
                LastUrl = Route;

                // Only view routes are handled here; a route the service reports as valid ends the
                // check with nothing loaded.
                if (!ClientRouteService.IsValidRoute(Route)) // Route is not a menu item but a view route
                {
                    ItemId = null;
                    PreviewToken = null;

                    // For example, "/preview/tok/42" yields previewToken "tok" and itemId "42",
                    // while "/view/42" yields only itemId.
                    Dictionary<string, string> parameters = ClientRouteService.MatchRoutes(new List<string>
                    {
                        "/view/{itemId}",
                        "/preview/{previewToken}/{itemId}"
                    });

                    if (parameters != null)
                    {
                        // Copy route parameters into properties
                        foreach (string key in parameters.Keys)
                        {
                            switch (key)
                            {
                                case "itemId":
                                    ItemId = parameters[key];
                                    break;
                                case "previewToken":
                                    PreviewToken = parameters[key];
                                    break;
                            }
                        }
                    }

                    if(Strings.HasValue(ItemId))
                    {
                        // Means this is a direct view url
                        Route = null;
                    }

                    // Setup loading
                    StateService.ContentLoading = true;
                    RenderLoading = 0;
                    NotFound = false;

                    // Hide content and show loading screen
                    await JS.InvokeVoidAsync("JsHelpers.hideObjects", "contentview");
                    await JS.InvokeVoidAsync("JsHelpers.unhideObject", loadingId);

                    if (Strings.HasValue(PreviewToken))
                    {
                        // The token is unpacked into an access token, the content renders only
                        // when the preview user is accepted, and preview mode is reverted once
                        // rendering finishes, so the preview state lasts for this load only.
                        AccessToken accessToken = Objects.DecodeAndUnPackage<AccessToken>(PreviewToken, true);
                        if (await DataService.SetPreviewUser(accessToken))
                        {
                            await RenderComponents();
                            await DataService.RevertPreviewMode();
                        }
                    }
                    else
                    {
                        // Outside preview, content loads only for an authenticated user; otherwise
                        // the loading wrapper stays visible.
                        await StateService.EnsureUserAuthenticated(false);

                        if (StateService.IsAuthenticated)
                        {
                            await RenderComponents();
                        }
                    }
                }
            }
        }

        protected override async System.Threading.Tasks.Task OnAfterRenderAsync(bool isFirstRender)
        {
            // The first check runs after the first render, because the JavaScript calls target the
            // loading wrapper that exists in the DOM only from then on.
            if (isFirstRender)
            {
                await CheckRoute();
            }
        }

        public override async System.Threading.Tasks.Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
        }

        protected override async System.Threading.Tasks.Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Each later navigation reruns the route check through LocationChanged.
            NavigationManager.LocationChanged += LocationChanged;
        }

        private void LocationChanged(object sender, LocationChangedEventArgs e)
        {
            // The handler is synchronous, so it starts CheckRoute and returns without waiting for
            // the load.
            CheckRoute();
        }

        void IDisposable.Dispose()
        {
            // Removes the handler added in OnInitializedAsync, so later navigation no longer calls
            // into this component.
            NavigationManager.LocationChanged -= LocationChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Always rendered with loadingId, so the JavaScript helpers can toggle it in every
            // state.
            builder.OpenComponent<LoadingComponent>(0);
            builder.AddAttribute(1, "NoPadding", false);
            builder.AddAttribute(2, "WrapperId", loadingId);
            builder.CloseComponent();

            // Nothing but the loading wrapper, and possibly the not-found text, is rendered until
            // a current item exists, or after a miss.
            if (CurrentContent != null && !NotFound)
            {
                builder.OpenElement(3, "main");
                builder.AddAttribute(4, "id", contentId);
                ExternalCourse externalCourse = CurrentContent as ExternalCourse;
                // An external course gets one dedicated view, without slots, preloaded neighbours
                // or course navigation.
                if (externalCourse != null)
                {
                    builder.OpenComponent<ExternalCourseViewComponent>(5);
                    builder.AddAttribute(6, "Content", externalCourse);
                    builder.CloseComponent();
                }
                else
                {
                    CourseContent courseContent = CurrentContent as CourseContent;
                    // All three slots are rendered even when empty; only the current one lacks the
                    // hide class, so moving to a loaded neighbour changes only the classes.
                    for (int i = 0; i < Content.Length; i++)
                    {
                        builder.OpenElement(7, "div");
                        builder.AddAttribute(8, "id", "contentview" + i.ToString());
                        builder.AddAttribute(9, "class", "contentview " + (CurrentContentPointer == i ? "" : "hide"));
                        builder.AddAttribute(10, "data-name", Content[i] != null ? Content[i].Name : "");
                        builder.OpenComponent<ContentViewComponent>(11);
                        builder.AddAttribute(12, "LayoutId", id.ToString());
                        builder.AddAttribute(13, "Content", Content[i]);
                        builder.AddAttribute(14, "ContentUpdated", EventCallback.Factory.Create<EditableContent>(this, ContentUpdated));
                        // Every slot receives the root id of the current item, not of its own
                        // item.
                        builder.AddAttribute(15, "RootId", courseContent != null && courseContent.RootContent.Entity != null ? courseContent.RootContent.Entity.Id.ToString() : null);
                        builder.AddAttribute(16, "PreviewMode", DataService.PreviewMode);
                        builder.AddAttribute(17, "TreeComponent", TreeComponent);
                        // Keying by slot index keeps each view instance tied to its slot when the
                        // tree is diffed.
                        builder.SetKey(i);
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    if (courseContent != null)
                    {
                        builder.OpenComponent<CourseNavigationComponent>(18);
                        builder.AddAttribute(19, "TreeComponent", TreeComponent);
                        builder.AddAttribute(20, "Content", courseContent);
                        // This capture sets CourseNavigation, which RenderComponents and
                        // ContentUpdated call Refresh on.
                        builder.AddComponentReferenceCapture(21, component => CourseNavigation = (CourseNavigationComponent)component);
                        builder.CloseComponent();
                    }
                }
                builder.CloseElement();
                return;
            }

            if (NotFound)
            {
                // Shown on a miss, also after an item has been shown.
                builder.AddMarkupContent(22, "<main><div>\r\n            Nothing exists at this address\r\n        </div></main>");
            }
        }
    }
}
