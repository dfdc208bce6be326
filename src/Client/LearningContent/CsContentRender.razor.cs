/*
 * Resolves the current address to a piece of learning content, loads it through the state service
 * and renders it as an external course, an article or course content. Page changes go from
 * CheckRoute through LoadContent to RenderComponents. CheckRoute runs after the first render and
 * on every location change. Course content is kept in a three-slot buffer, and the neighbouring
 * items are prefetched into the slots that are not showing. The browser scroll tracker calls back
 * into TrackSession and ScrolledToUnit through a DotNetObjectReference. Unit progress, bookmarks,
 * sessions and the course tree are updated as the reader moves through a course.
 */
#pragma warning disable CS8618
#pragma warning disable CS8632
#pragma warning disable BL0007

using Garmerio.API.Models.Community;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Components.Client.Articles;
using Garmerio.Components.Client.Community;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Models;
using Garmerio.Services;
using Garmerio.Components.Navigation;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.Shared.Services;

namespace Garmerio.Components.Client.LearningContent;

/// <summary>
/// Implements IDisposable so the LocationChanged subscription made in OnInitializedAsync is removed
/// when the component goes away.
/// </summary>
public class CsContentRender : ComponentBase, IDisposable
{
    [Inject] protected NavigationManager NavigationManager { get; set; }
    [Inject] protected ICacheService CacheService { get; set; }
    [Inject] protected IStateService StateService { get; set; }
    [Inject] protected IDataService DataService { get; set; }
    [Inject] protected IAPIRouteService APIRouteService { get; set; }
    [Inject] protected IClientRouteService ClientRouteService { get; set; }
    [Inject] protected IClientRoutes ClientRoutes { get; set; }
    [Inject] protected IJSRuntime JS { get; set; }
    [Inject] protected IConfiguration Configuration { get; set; }
    /// <summary>
    /// The course tree passed in from the parent. Its preview flags, root id and expansion are
    /// driven from here, and CompleteUnit waits for it to become available.
    /// </summary>
    [Parameter] public CsTree CsTree { get; set; }
    /// <summary>
    /// Raised with the newly shown content after each load, and again when finishing a unit unlocks
    /// the next content.
    /// </summary>
    [Parameter] public EventCallback<EditableContent> ContentChanged { get; set; }
    /// <summary>
    /// A per-instance identifier passed as LayoutId to every CsContentView slot, so all slots of
    /// one renderer share the same value.
    /// </summary>
    private Guid id = Guid.NewGuid();
    /// <summary>
    /// A three-slot buffer of loaded content. One slot is active and the other two hold prefetched
    /// next and previous items, so moving to an adjacent item can flip the pointer without another
    /// fetch. Empty slots stay null.
    /// </summary>
    protected EditableContent[] Content { get; set; } = new EditableContent[3];
    /// <summary>
    /// DOM id of the loading wrapper, which is hidden and shown through JsHelpers.
    /// </summary>
    private readonly string loadingId = Strings.GuidToId(Guid.NewGuid());
    /// <summary>
    /// DOM id of the main element, which is unhidden once content has loaded.
    /// </summary>
    private readonly string contentId = Strings.GuidToId(Guid.NewGuid());
    protected bool NotFound = false;
    /// <summary>
    /// The index into Content of the slot being shown. It is always in 0..2.
    /// </summary>
    protected int CurrentContentPointer = 0;
    protected string? ItemId { get; set; }
    protected string? Route { get; set; }
    protected string? PreviewToken { get; set; }
    /// <summary>
    /// The last route handled, stored in lower case, so repeated location events for the same
    /// address (ignoring case) do not reload.
    /// </summary>
    private string? LastUrl { get; set; }
    /// <summary>
    /// Set when the route carried a preview token. It is used for rendering choices (CSS classes,
    /// hiding comments), unlike DataService.PreviewMode, which governs data access.
    /// </summary>
    private bool PreviewMode { get; set; } = false;
    /// <summary>
    /// The reading session reported to the server. It is reused across TrackSession calls until it
    /// is reset to null when session tracking restarts.
    /// </summary>
    private Session? Session { get; set; }
    private bool FirstLoad = true;
    protected CsCourseNavigation? CourseNavigation { get; set; }
    /// <summary>
    /// Handed to the ScrollTracker script so it can invoke the JSInvokable methods on this
    /// instance.
    /// </summary>
    private DotNetObjectReference<CsContentRender> DotNet { get; set; } = null!;
    /// <summary>
    /// Null whenever the active slot has not been filled yet, which the render tree treats as
    /// "still loading".
    /// </summary>
    public EditableContent? CurrentContent => Content[CurrentContentPointer];
    protected int RenderLoading { get; set; }
    public bool ShowTree { get; set; } = false;
    protected CsCommunityDiscussion Discussion { get; set; }

    /// <summary>
    /// Loads the content named by ItemId or Route, shows it, and performs the course-related side
    /// effects. Every exit path, including the catch path, ends with DataService.RevertPreviewMode,
    /// so a preview user set during CheckRoute does not outlive one load.
    /// </summary>
    private async Task RenderComponents()
    {
        // With neither an id nor a route there is nothing to load.
        if (!ItemId.HasValue() && !Route.HasValue())
        {
            await DataService.RevertPreviewMode();
            return;
        }

        // The tree's preview and unpublished flags mirror the data service's preview state for
        // this load.
        if (CsTree != null)
        {
            if (DataService.PreviewMode)
            {
                CsTree.SetPreviewMode(true);
                CsTree.SetUnpublished(true);
            }
            else
            {
                CsTree.SetPreviewMode(false);
                CsTree.SetUnpublished(false);
            }
        }
        try
        {
            EditableContent? content = null;

            // If the wanted item is already buffered (for example, prefetched as a neighbour),
            // only the pointer moves. For example, with Route "/a" and Content[2].Url "/a", the
            // pointer becomes 2 and no fetch is made.
            if ((ItemId.HasValue() && Content.Any(c => c != null && c.Id.ToString() == ItemId)) ||
                (Route.HasValue() && Content.Any(c => c != null && c.Url == Route)))
            {
                content = Content.First(c => c != null && ((ItemId.HasValue() && c.Id.ToString() == ItemId) || (Route.HasValue() && c.Url == Route)));

                for (int i = 0; i < Content.Length; i++)
                {
                    if (Content[i] != null && Content[i].Id == content.Id)
                    {
                        CurrentContentPointer = i;
                        break;
                    }
                }
            }
            else
            {
                if (Route.HasValue())
                {
                    // Renders before an uncached fetch, so the view reflects the current state
                    // while the request is in flight.
                    if (!await StateService.CacheExists($"route:{Route}"))
                        StateHasChanged();

                    // A route lookup uses the "route:" cache key. An id lookup uses the id itself.
                    content = (await StateService.Get<EditableContent>($"route:{Route}", 0, DataService.PreviewMode)).ContentItem;
                }
                else if (ItemId.HasValue())
                {
                    if (!await StateService.CacheExists(StateService.GetCacheKey<DataEntity>(ItemId, 0, DataService.PreviewMode)))
                        StateHasChanged();

                    content = (await StateService.Get<EditableContent>(ItemId, 0, DataService.PreviewMode)).ContentItem;
                }
                // A failed lookup switches the view to the not-found message and hides the tree.
                if (content == null)
                {
                    NotFound = true;
                    ShowTree = false;
                    StateHasChanged();
                    await DataService.RevertPreviewMode();
                    return;
                }
                // A course itself is never displayed. The reader is sent to the completion content
                // when the course is fully complete, otherwise to the next content (preferring its
                // own Url), and otherwise back to the course list.
                if (content is Course userCourse && content is not ExternalCourse)
                {
                    if (userCourse.PercentComplete == 1 && userCourse.CompletionContent.Entity != null)
                    {
                        NavigationManager.NavigateTo(ClientRoutes.ViewUrl(userCourse.Id.Value, userCourse.CompletionContent.Entity.Id), false);
                    }
                    else if (userCourse.NextContent.Entity != null)
                    {
                        NavigationManager.NavigateTo(userCourse.NextContent.Entity.Url.HasValue() ? userCourse.NextContent.Entity.Url : ClientRoutes.ViewUrl(content.Id.Value, userCourse.NextContent.Entity.Id), false);
                    }
                    else
                    {
                        NavigationManager.NavigateTo(ClientRoutes.CourseListUrl(), false);
                    }
                    await DataService.RevertPreviewMode();
                    return;
                }
                else
                {
                    // Advances the pointer cyclically into the next slot. An empty buffer starts
                    // at 0. Otherwise 0 becomes 1, 1 becomes 2, and 2 wraps to 0. The fetched item
                    // overwrites whatever that slot held.
                    CurrentContentPointer = Content[0] == null ? 0 : CurrentContentPointer == Content.Length - 1 ? 0 : CurrentContentPointer + 1;
#pragma warning disable CS8624
                    Content[CurrentContentPointer] = content;
#pragma warning restore CS8624
                    StateHasChanged();

                    // The tree is shown only for course content outside preview mode, and never
                    // for an external course.
                    if (!DataService.PreviewMode && CurrentContent is CourseContent && CurrentContent is not ExternalCourse)
                        ShowTree = true;
                }
            }
            // Marks loading as finished and records the shown page id for other components that
            // read the state service.
            StateService.ContentLoading = false;
            StateService.CurrentPageId = CurrentContent.Id;
            if (!FirstLoad)
            {
                // Hides the loader and reveals the active slot's container, whose id matches the
                // "contentview" + index divs built in BuildRenderTree.
                await JS.InvokeVoidAsync("JsHelpers.hideObject", loadingId);
                await JS.InvokeVoidAsync("JsHelpers.unhideObject", $"contentview{CurrentContentPointer}");
                await JS.InvokeVoidAsync("JsHelpers.unhideObject", contentId);
            }
            var courseContent = (CurrentContent as CourseContent) ?? null;
            // The course the current content belongs to, or null when the content is not course
            // content or its root is not a Course.
            var course = courseContent?.RootContent.Entity as Course ?? null;
            if (FirstLoad)
            {
                await JS.InvokeVoidAsync("JsHelpers.hideObject", loadingId);
                await JS.InvokeVoidAsync("JsHelpers.unhideObject", $"contentview{CurrentContentPointer}");
                await JS.InvokeVoidAsync("JsHelpers.unhideObject", contentId);
            }
            // Parents are notified before the activity log and the course side effects run.
            await ContentChanged.InvokeAsync(CurrentContent);
            // Fire-and-forget activity log call. It is skipped in preview mode.
            if (!DataService.PreviewMode)
                _ = DataService.GetAsync(APIRouteService.LogActivityUrl(3, CurrentContent.Id));

            StateHasChanged();
            if (!DataService.PreviewMode)
            {
                if (courseContent != null)
                {
                    // Progress tracking, bookmarks and sessions apply only to members viewing
                    // content inside a Course.
                    if (course != null && StateService.CurrentUser is Member)
                    {
                        if (CurrentContent is not Course)
                        {
                            // Unit scroll tracking starts only while the content's progress is
                            // missing or not completed, so finished content is not tracked again.
                            if (courseContent.CourseProgress == null || !courseContent.CourseProgress.Completed)
                                _ = JS.InvokeVoidAsync("ScrollTracker.track", "content-" + Strings.GuidToId(CurrentContent.Id), DotNet);

                            // Records the current content as the member's bookmark in the course,
                            // without waiting for the result.
                            _ = DataService.GetAsync(APIRouteService.BookmarkUrl(course.Id.Value, courseContent.Id.Value));
                            
                            if (course.CourseProgress != null)
                            {
                                // Updates the cached course with the new current content id, so
                                // later reads of that course from the cache see the reader's
                                // position.
                                course.CourseProgress.CurrentContentId = courseContent.Id.Value;

                                StateService.CacheAdd<Course>(course.Id.ToString(), new GetResult<Course> { ContentItem = course });
                            }
                        }
                        else
                        {
                            // This branch runs only when the current content is a Course, so the
                            // check passes only for an ExternalCourse. It then starts a fresh
                            // timed session instead of unit tracking.
                            if (CurrentContent is not Course || CurrentContent is ExternalCourse)
                            {
                                if (courseContent.CourseProgress == null || !courseContent.CourseProgress.Completed)
                                {
                                    Session = null;
                                    _ = JS.InvokeVoidAsync("ScrollTracker.trackSession", DotNet);
                                }
                            }
                        }
                    }
                    // The root of the current course is published as the current root id for other
                    // components.
                    StateService.CurrentRootId = courseContent.RootContent.Entity.Id.ToString();

                    if (CurrentContent is not ExternalCourse)
                    {
                        CourseNavigation?.Refresh(courseContent);

                        // Prefetches the next item unless it is already buffered. The cache key
                        // joins the item id and the root id with a dot.
                        if (courseContent.NextContent.Entity != null && !Content.Any(c => c?.Id == courseContent.NextContent.Entity.Id))
                            _ = StateService.Get<CourseContent>($"{courseContent.NextContent.Entity.Id}.{courseContent.RootContent.Entity.Id}", 0, DataService.PreviewMode).ContinueWith((t) =>
                            {
                                // The slot is chosen when the fetch completes, from the pointer at
                                // that moment, and is never the active slot. Pointer 0 uses slot
                                // 1, while pointer 1 or 2 uses slot 0. No render is triggered, so
                                // the item appears on the next render.
                                int destructorPointer = CurrentContentPointer > 0 ? 0 : 1;
                                Content[destructorPointer] = t.Result.ContentItem;
                            });

                        if (courseContent.PrevContent.Entity != null && !Content.Any(c => c?.Id == courseContent.PrevContent.Entity.Id))
                            _ = StateService.Get<CourseContent>($"{courseContent.PrevContent.Entity.Id}.{courseContent.RootContent.Entity.Id}", 0, DataService.PreviewMode).ContinueWith((t) =>
                            {
                                // The previous item goes in slot 2 unless slot 2 is active, in
                                // which case it goes in slot 1. Together with the next-item rule,
                                // the two prefetches never share a slot. With pointer 1, next goes
                                // to 0 and previous to 2.
                                int destructorPointer = CurrentContentPointer < Content.Length - 1 ? Content.Length - 1 : Content.Length - 2;
                                Content[destructorPointer] = t.Result.ContentItem;
                            });

                        // Points the tree at this course's root, then refreshes it and expands it
                        // down to the current page.
                        await CsTree.SetRootContentId(courseContent.RootContent.Entity.Id.Value);
                        CsTree.Refresh();
                        CsTree.ExpandToCurrentPage();
                    }
                }
                else if (CurrentContent is CourseCompletionContent courseCompletionContent && courseCompletionContent.Course != null)
                {
                    StateService.CurrentRootId = courseCompletionContent.Course.Id.ToString();
                    await CsTree.SetRootContentId(courseCompletionContent.Course.Id.Value);
                    CsTree.Refresh();
                    CsTree.ExpandToCurrentPage();
                }
            }
        }
        catch (Exception ex)
        {
            StateService.ContentLoading = false;
            Console.Error.WriteLine(ex);
        }

        await DataService.RevertPreviewMode();
    }

    /// <summary>
    /// Bridges the CsContentView UnitCompleted callback to CompleteUnit for the active content.
    /// </summary>
    protected async Task UnitCompleted(Guid unitId)
    {
        await CompleteUnit(CurrentContent.Id.Value, unitId);
    }

    /// <summary>
    /// Runs after the first render and on each navigation. It reads the current client route and,
    /// when that route changed and is not a valid known route, parses it as a content address and
    /// loads it.
    /// </summary>
    private async Task CheckRoute()
    {
        Route = ClientRouteService.CurrentRoute;

        if (Route.ToLower() != LastUrl)
        {
            LastUrl = Route.ToLower();

            if (!ClientRouteService.IsValidRoute(Route))
            {
                ItemId = null;
                string? type = null;
                PreviewToken = null;

                // Extracts id, type and previewToken from the view, preview and typed-route URL
                // patterns. Values from unmatched patterns stay null.
                var routes = ClientRouteService.MatchRoutes(new List<string>() { "/view/{id}", "/preview/{previewToken}/{id}", "/route/{type}/{id}", "/preview/{previewToken}/{type}/{id}" });

                if (routes != null)
                {
                    foreach (string? k in routes.Keys)
                    {
                        switch (k)
                        {
                            case "id":
                                ItemId = routes[k];
                                break;
                            case "type":
                                type = routes[k];
                                break;
                            case "previewToken":
                                PreviewToken = routes[k];
                                break;
                        }
                    }
                }
                // Continues when an id was found, or when no type was found, so a bare unknown
                // route is still treated as a content route.
                if (ItemId.HasValue() || !type.HasValue())
                {
                    // With an id, lookup goes by id. Otherwise Route keeps the raw path and
                    // RenderComponents looks it up under the "route:" key.
                    if (ItemId.HasValue()) Route = null;

                    if (PreviewToken.HasValue())
                    {
                        PreviewMode = true;

                        // The token is unpacked into an AccessToken, and content loads only if the
                        // data service accepts it as the preview user.
                        var token = Objects.DecodeAndUnPackage<AccessToken>(PreviewToken, false);

                        if (await DataService.SetPreviewUser(token))
                        {
                            ShowTree = false;
                            await LoadContent();
                        }
                    }
                    else
                    {
                        PreviewMode = false;
                        // Outside preview mode, loading waits until the user is authenticated. An
                        // unauthenticated user gets no load here.
                        await StateService.EnsureUserAuthenticated(false);

                        if (StateService.IsAuthenticated)
                        {
                            if (type.HasValue())
                                LoadRoute(type, ItemId, false);
                            else
                                await LoadContent();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called by the ScrollTracker script after trackSession starts. Each call extends the same
    /// session by moving EndDate forward and reports its id, entity and root to the server.
    /// </summary>
    [JSInvokable("TrackSession")]
    public async Task TrackSession()
    {
        if (CurrentContent != null)
        {
            if (CurrentContent is CourseContent courseContent)
            {
                // Create Session
                Session ??= new Session()
                {
                    Id = Guid.NewGuid(),
                    MemberId = StateService.CurrentUser.Id.Value,
                    EntityId = courseContent.Id.Value,
                    RootEntityId = courseContent.RootContent?.Entity?.Id ?? courseContent.Id.Value,
                    StartDate = DateTime.UtcNow
                };

                // Update Session
                Session.EndDate = DateTime.UtcNow;

                await DataService.GetAsync(APIRouteService.TrackSessionUrl(Session.Id.Value, Session.EntityId, Session.RootEntityId));
            }
        }
    }

    /// <summary>
    /// Called by the ScrollTracker script when a unit has been read. Ids may carry a leading "w",
    /// the same form sent to trackFailed. Guid.Parse accepts the hyphen-less form.
    /// </summary>
    [JSInvokable("ScrolledToUnit")]
    public async Task ScrolledToUnit(string contentId, string unitId)
    {
        if (Identify.IsGuid(contentId.TrimStart('w')) && Identify.IsGuid(unitId.TrimStart('w')))
        {
            await CompleteUnit(Guid.Parse(contentId.TrimStart('w')), Guid.Parse(unitId.TrimStart('w')));
        }
        await Task.FromResult(Task.CompletedTask);
    }

    /// <summary>
    /// Records unit progress for members only, and only for course content already in the buffer.
    /// Content elsewhere is ignored.
    /// </summary>
    private async Task CompleteUnit(Guid contentId, Guid unitId)
    {
        if (StateService.CurrentUser != null && StateService.CurrentUser is Member && Content != null)
        {
            var content = Content.FirstOrDefault(c => c != null && c.Id.HasValue && c.Id.Value == contentId);

            if (content != null)
            {
                if (content is CourseContent courseContent)
                {
                    // Waits for the tree, and then for the tree item for this content, polling
                    // every 100 ms until the stopwatch reading reaches 10000. If either never
                    // appears, nothing is recorded.
                    Halide.StopWatch sw = new Halide.StopWatch();
                    sw.Start();
                    while (CsTree == null && sw.GetTime<int>() < 10000)
                        await Task.Delay(100);

                    if (CsTree != null)
                    {
                        sw.Reset();
                        sw.Start();
                        TreeItem? treeItem = CsTree.GetItemById(CsTree.RootContent, contentId);
                        while (treeItem == null && sw.GetTime<int>() < 10000)
                        {
                            await Task.Delay(100);
                            treeItem = CsTree.GetItemById(CsTree.RootContent, contentId);
                        }

                        if (treeItem != null)
                        {
                            // Records progress on the server for this root, content and unit.
                            var trackResZoo = await DataService.GetAsync(APIRouteService.TrackProgressUrl(CsTree.RootContent.Id.Value, contentId, unitId), null, 0);
                            if (trackResZoo.Status.Code == 200)
                            {
                                // On success, the tree's completion count for the content is
                                // incremented. Once the completed units reach the unit count, the
                                // next content is unlocked exactly once and parents and navigation
                                // are refreshed.
                                await CsTree.IncrementCompletion(contentId);
                                if (treeItem.CompletedUnits >= treeItem.NumUnits)
                                {
                                    if (courseContent.NextContentAccessible != true)
                                    {
                                        courseContent.NextContentAccessible = true;
                                        await ContentChanged.InvokeAsync(courseContent);
                                        CourseNavigation.Refresh(courseContent);
                                    }
                                }
                            }
                            else
                            {
                                // A failed save is reported back to the tracker using the "w" +
                                // lower-case, hyphen-less id form that ScrolledToUnit strips.
                                _ = JS.InvokeVoidAsync("ScrollTracker.trackFailed", "w" + contentId.ToString().ToLower().Replace("-", ""));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the view to its loading state, hiding every content slot and showing the loader,
    /// before RenderComponents fetches and reveals the content.
    /// </summary>
    private async Task LoadContent()
    {
        StateService.ContentLoading = true;
        RenderLoading = 0;
        NotFound = false;
        await JS.InvokeVoidAsync("JsHelpers.hideObjects", "contentview");
        await JS.InvokeVoidAsync("JsHelpers.unhideObject", loadingId.ToString());

        await RenderComponents();
    }

    /// <summary>
    /// Maps a content type to a URL template through the RouteMap configuration section, keyed by
    /// the lower-case type, and substitutes {id}. An unmapped type falls back to /view/{id}. The
    /// preview flag appends ?preview=1.
    /// </summary>
    private void LoadRoute(string type, string id, bool preview)
    {
        string? route = Configuration.GetSection("RouteMap").GetValue<string>(type.ToLower());

        if (route.HasValue())
            NavigationManager.NavigateTo(route.Replace("{id}", id) + (preview ? "?preview=1" : string.Empty), false);
        else
            NavigationManager.NavigateTo("/view/" + id + (preview ? "?preview=1" : string.Empty), false);
    }

    /// <summary>
    /// Reloads the captured discussion list after a comment is posted through the reply form.
    /// </summary>
    public async Task ReplyPosted(Post reply)
    {
        await Discussion.Refresh(true);
    }

    /// <summary>
    /// Route handling waits for the first render because it calls into JavaScript, which is not
    /// available before rendering.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool isFirstRender)
    {
        if (isFirstRender)
            await CheckRoute();
    }

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);
    }

    protected async override Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
    }

    protected async override Task OnInitializedAsync()
    {
        // The object reference is created before the first render, so it exists when the scroll
        // tracker is first given it.
        await base.OnInitializedAsync();

        DotNet = DotNetObjectReference.Create(this);

        NavigationManager.LocationChanged += LocationChanged;
    }

    private void LocationChanged(object? sender, LocationChangedEventArgs e)
    {
        _ = CheckRoute();
    }

#pragma warning disable CA1063
    /// <summary>
    /// Unsubscribes from navigation and stops any running scroll-tracker session without waiting
    /// for it.
    /// </summary>
    void IDisposable.Dispose()
#pragma warning restore CA1063
    {
        NavigationManager.LocationChanged -= LocationChanged;
        _ = JS.InvokeVoidAsync("ScrollTracker.stopSession");
    }

    /// <summary>
    /// Renders one of three states: loaded content, a not-found message, or a loader whose wrapper
    /// id is loadingId. The JS calls in LoadContent and RenderComponents toggle visibility by those
    /// ids.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CurrentContent != null && !NotFound)
        {
            builder.OpenElement(0, "main");
            builder.AddAttribute(1, "id", contentId);
            builder.AddAttribute(2, "cs-content-render", true);

            // External courses and articles render only the active item. All other content renders
            // every buffer slot.
            if (CurrentContent is ExternalCourse externalCourse)
            {
                builder.OpenComponent<CsExternalCourseView>(3);
                builder.AddAttribute(4, "Content", externalCourse);
                builder.CloseComponent();
            }
            else if (CurrentContent is Article article)
            {
                builder.OpenComponent<CsGrid>(5);
                builder.AddAttribute(6, "RowGap", "2.5rem");
                builder.AddAttribute(7, "TabpRowGap", "3rem");
                builder.AddAttribute(8, "CssClass", "article" + (PreviewMode ? " preview" : ""));
                builder.AddAttribute(9, "ChildContent", (RenderFragment)(gridBuilder => RenderArticle(gridBuilder, article)));
                builder.CloseComponent();
            }
            else
            {
                var courseContent = CurrentContent as CourseContent;

                // Each slot gets its own container id "contentview" + index. Inactive slots carry
                // the "hide" class, and the key keeps each slot's CsContentView instance tied to
                // its index across renders.
                for (int i = 0; i < Content.Length; i++)
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "id", "contentview" + i.ToString());
                    builder.AddAttribute(12, "class", "contentview " + (CurrentContentPointer == i ? "" : "hide"));
                    builder.AddAttribute(13, "data-name", Content[i] != null ? Content[i].Name : "");
                    builder.OpenComponent<CsContentView>(14);
                    builder.AddAttribute(15, "LayoutId", id.ToString());
                    builder.AddAttribute(16, "Content", Content[i]);
                    builder.AddAttribute(17, "Active", CurrentContentPointer == i);
                    builder.AddAttribute(18, "UnitCompleted", EventCallback.Factory.Create<Guid>(this, UnitCompleted));
                    builder.AddAttribute(19, "RootId", courseContent != null && courseContent.RootContent.Entity != null ? courseContent.RootContent.Entity.Id.ToString() : null);
                    builder.AddAttribute(20, "PreviewMode", PreviewMode);
                    builder.AddAttribute(21, "CsTree", CsTree);
                    builder.SetKey(i);
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // Course navigation is rendered only for course content outside preview mode. The
                // captured reference lets RenderComponents and CompleteUnit refresh it.
                if (courseContent != null && !DataService.PreviewMode)
                {
                    builder.OpenComponent<CsCourseNavigation>(22);
                    builder.AddAttribute(23, "CsTree", CsTree);
                    builder.AddAttribute(24, "Content", (EditableContent)courseContent);
                    builder.AddComponentReferenceCapture(25, value => CourseNavigation = (CsCourseNavigation)value);
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
            return;
        }

        // Reached when no current content exists or nothing was found; otherwise the loader below is shown.
        if (NotFound)
        {
            builder.AddMarkupContent(26, "<main cs-content-render><div class=\"article\">Nothing exists at this address</div></main>");
            return;
        }

        builder.OpenElement(27, "main");
        builder.AddAttribute(28, "cs-content-render", true);
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "article");
        builder.OpenComponent<CsLoading>(31);
        builder.AddAttribute(32, "NoOuterMargin", false);
        builder.AddAttribute(33, "WrapperId", loadingId);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out an article as a header block with a back link and title, then the article body
    /// through CsContentView, then a footer grid built by RenderArticleFooter.
    /// </summary>
    private void RenderArticle(RenderTreeBuilder builder, Article article)
    {
        builder.OpenComponent<CsGridItem>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenElement(2, "div");
            itemBuilder.AddAttribute(3, "cs-content-block", true);
            itemBuilder.AddAttribute(4, "class", "units-section elastic");
            itemBuilder.OpenElement(5, "div");
            itemBuilder.AddAttribute(6, "cs-unit", true);
            itemBuilder.OpenElement(7, "div");
            itemBuilder.AddAttribute(8, "cs-outer-wrapper", true);
            itemBuilder.OpenElement(9, "div");
            itemBuilder.AddAttribute(10, "cs-inner-wrapper", true);
            itemBuilder.OpenComponent<CsBackLink>(11);
            itemBuilder.AddAttribute(12, "CssClass", "header-back-link");
            itemBuilder.CloseComponent();
            itemBuilder.OpenComponent<CsArticlePageTitle>(13);
            itemBuilder.AddAttribute(14, "Content", article);
            itemBuilder.AddAttribute(15, "PreviewMode", PreviewMode);
            itemBuilder.CloseComponent();
            itemBuilder.CloseElement();
            itemBuilder.CloseElement();
            itemBuilder.CloseElement();
            itemBuilder.CloseElement();

            itemBuilder.OpenComponent<CsContentView>(16);
            itemBuilder.AddAttribute(17, "Content", CurrentContent);
            itemBuilder.AddAttribute(18, "CssClass", "article-content" + (PreviewMode ? " preview" : ""));
            itemBuilder.CloseComponent();

            itemBuilder.OpenElement(19, "div");
            itemBuilder.AddAttribute(20, "cs-content-block", true);
            itemBuilder.AddAttribute(21, "class", "units-section elastic");
            itemBuilder.OpenElement(22, "div");
            itemBuilder.AddAttribute(23, "cs-unit", true);
            itemBuilder.OpenElement(24, "div");
            itemBuilder.AddAttribute(25, "cs-outer-wrapper", true);
            itemBuilder.OpenElement(26, "div");
            itemBuilder.AddAttribute(27, "cs-inner-wrapper", true);
            itemBuilder.OpenComponent<CsGrid>(28);
            itemBuilder.AddAttribute(29, "RowGap", "2.5rem");
            itemBuilder.AddAttribute(30, "TabpRowGap", "3rem");
            itemBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(footerBuilder => RenderArticleFooter(footerBuilder, article)));
            itemBuilder.CloseComponent();
            itemBuilder.CloseElement();
            itemBuilder.CloseElement();
            itemBuilder.CloseElement();
            itemBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the article footer: links and tags side by side at the "Tabp" breakpoint, related
    /// articles below them, and, when comments are enabled outside preview mode, a comment form
    /// followed by the discussion list.
    /// </summary>
    private void RenderArticleFooter(RenderTreeBuilder builder, Article article)
    {
        builder.OpenComponent<CsGridItem>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<CsGrid>(2);
            itemBuilder.AddAttribute(3, "RowGap", "2.5rem");
            itemBuilder.AddAttribute(4, "TabpCols", "1fr 1fr");
            itemBuilder.AddAttribute(5, "TabpRowGap", "3rem");
            itemBuilder.AddAttribute(6, "TabpColGap", "2rem");
            itemBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<CsGridItem>(8);
                gridBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(linksBuilder =>
                {
                    linksBuilder.OpenComponent<CsArticleLinks>(10);
                    linksBuilder.AddAttribute(11, "Content", article);
                    linksBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<CsGridItem>(12);
                gridBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(tagsBuilder =>
                {
                    tagsBuilder.OpenComponent<CsArticleTags>(14);
                    tagsBuilder.AddAttribute(15, "Content", article);
                    tagsBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<CsGridItem>(16);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(relatedBuilder =>
        {
            relatedBuilder.OpenComponent<CsArticleRelatedArticles>(18);
            relatedBuilder.AddAttribute(19, "Content", article);
            relatedBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        if (article.CommentsEnabled && !PreviewMode)
        {
            builder.OpenComponent<CsGridItem>(20);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(replyBuilder =>
            {
                replyBuilder.OpenElement(22, "h2");
                replyBuilder.AddMarkupContent(23, "<i class=\"fas fa-comments\"></i>Discuss This ");
                // The word used in the heading comes from the state service's parsing of the
                // "{Article}" field.
                replyBuilder.AddContent(24, StateService.ParseContentField("{Article}"));
                replyBuilder.CloseElement();
                replyBuilder.OpenComponent<CsCommunityReply>(25);
                replyBuilder.AddAttribute(26, "Content", (IDiscussable)article);
                replyBuilder.AddAttribute(27, "Title", "Comment");
                replyBuilder.AddAttribute(28, "ButtonText", "Submit Comment");
                replyBuilder.AddAttribute(29, "ReplyPosted", EventCallback.Factory.Create<Post>(this, ReplyPosted));
                replyBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<CsGridItem>(30);
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(discussionBuilder =>
            {
                discussionBuilder.OpenComponent<CsCommunityDiscussion>(32);
                discussionBuilder.AddAttribute(33, "Content", (IDiscussable)article);
                // Captured so that ReplyPosted can refresh the list after a comment is posted.
                discussionBuilder.AddComponentReferenceCapture(34, value => Discussion = (CsCommunityDiscussion)value);
                discussionBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
