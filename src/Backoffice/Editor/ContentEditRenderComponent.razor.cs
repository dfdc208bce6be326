/*
 * Backoffice editor host that turns the current client route into a content item or list type and
 * renders the matching editor child component. OnInitializedAsync subscribes to
 * NavigationManager.LocationChanged, and both the first OnAfterRenderAsync and every location
 * change call CheckRoute. CheckRoute skips a URL it has already handled, clears all route state,
 * fills the route fields from MatchRoutes, shows the loader and hides the content area through JS,
 * then awaits RenderComponents. RenderComponents branches on the URL prefix, sets
 * StateService.CurrentAdminPageId, reports the result through ContentChanged, syncs the tree, and
 * finally swaps the loader back out and re-renders. BuildRenderTree chooses the child component by
 * the same prefixes, and Dispose removes the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Fynydd.Halide;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace Garmerio.Components.Backoffice.Editor
{
    /// <summary>
    /// Holds per-route state in protected properties that CheckRoute clears and refills on each new
    /// URL, so one instance serves many routes over its lifetime.
    /// </summary>
    public class ContentEditRenderComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Random per instance and passed to ContentEditComponent as its LayoutId.
        /// </summary>
        protected Guid id = Guid.NewGuid();
        /// <summary>
        /// DOM ids generated once per instance; BuildRenderTree gives them to the loader wrapper
        /// and the content div, and the JsHelpers calls hide and unhide those elements by these
        /// ids.
        /// </summary>
        protected string loadingId = Strings.GuidToId(Guid.NewGuid());
        protected string contentAreaId = Strings.GuidToId(Guid.NewGuid());
        /// <summary>
        /// When true, BuildRenderTree renders only the loader and a not-found message.
        /// </summary>
        protected bool NotFound;
        
        /// <summary>
        /// Set to false when nothing is found or the content is an ExternalCourse, and true
        /// otherwise.
        /// </summary>
        public bool ShowTree { get; set; } = true;

        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected ICachingService CachingService { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }

        /// <summary>
        /// This reports back to MainLayout if the content has loaded, in this case.
        /// </summary>
        [Parameter]
        public EventCallback<EditableContent> ContentChanged { get; set; }

        /// <summary>
        /// May be null; every tree call below checks for null first.
        /// </summary>
        [Parameter]
        public TreeComponent TreeComponent { get; set; }

        /// <summary>
        /// Raw string values taken from the matched route template; GetGuid converts the id values
        /// when a Guid is needed.
        /// </summary>
        protected string RootContentId { get; set; }
        protected string ParentId { get; set; }
        protected string ParentTypeName { get; set; }
        protected string ParentProperty { get; set; }
        protected string ContentType { get; set; }
        protected string ContentId { get; set; }
        /// <summary>
        /// Last URL handled by CheckRoute, used to ignore repeated notifications for the same
        /// address.
        /// </summary>
        private string LastUrl { get; set; }

        protected EditableContent Content { get; set; }

        /// <summary>
        /// Filled only on /list/ routes, where ListType must be non-null for a list to render.
        /// </summary>
        protected Type ListType { get; set; }
        protected Type ParentType { get; set; }
        protected string ListProperty { get; set; }

        protected string ContentName { get; set; }

        /// <summary>
        /// Null or empty text gives a null Guid; any other text goes to Guid.Parse, which throws a
        /// FormatException when it is not a valid GUID.
        /// </summary>
        private Guid? GetGuid(string guid)
        {
            return string.IsNullOrEmpty(guid) ? new Guid?() : Guid.Parse(guid);
        }

        /// <summary>
        /// Finds a DataEntity subclass by case-insensitive simple name, scanning the loaded
        /// assemblies in order and stopping at the first assembly that has a match; returns null
        /// when none match. The name must not be null.
        /// </summary>
        private Type GetTypeByName(string name)
        {
            Type type = null;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(DataEntity)) && t.Name.ToLower() == name.ToLower()).FirstOrDefault();
                if (type != null) break;
            }

            return type;
        }

        /// <summary>
        /// Loads or creates what the current route needs, publishes it, and ends the loading state
        /// begun in CheckRoute; it expects CheckRoute to have set the route fields first.
        /// </summary>
        private async Task RenderComponents()
        {
            SysOut.WriteLine("CourseEdit => RenderComponents()", noLinesAbove: true);

            // True only when a new Course is created, which keeps ExpandToCurrentPage from running
            // at the end.
            bool addingCourse = false;

            var result = new APIResponse
            {
                Status = new Status { Code = 0, Message = "Request failed after initialization" },
            };

            string currentUrl = ClientRouteService.CurrentRoute;

            // Adding new content
            if (currentUrl.StartsWith("/add/"))
            {
                var timer = new StopWatch();
                timer.Start();

                SysOut.WriteLine(noLinesAbove: true);
                SysOut.WriteLine("CourseEdit => Adding Content...", noLinesAbove: true);

                // The display alias is the type name unless the type carries a MetaData attribute,
                // whose Name is used instead, e.g. "New " plus that name.
                Type type = GetTypeByName(ContentType);
                string contentTypeAlias = type?.Name;
                var meta = type != null ? type.GetCustomAttribute<MetaData>() : null;
                if (meta != null) contentTypeAlias = meta.Name;

                // The list property of an add route comes from the parentProperty segment, and is
                // null for the shorter add templates.
                ListProperty = ParentProperty;

                if (type != null)
                {
                    // The resolved type must have a parameterless constructor and derive from
                    // EditableContent for this cast to succeed.
                    Content = (EditableContent)Activator.CreateInstance(type);

                    Content.Name = "New " + contentTypeAlias;
                    // New items start at SortOrder 9999; a new Course is reset to 0 below.
                    Content.SortOrder = 9999;
                    Content.Id = Guid.NewGuid();
                    Content.IsNewItem = true;

                    if (Content is CourseContent || Content is PageContent)
                    {
                        // A tree root added without a parent gets its slug from the TreeRoot
                        // SlugTemplate, e.g. a template "x/{name}" becomes "x/" plus the slugged
                        // name; every other course or page uses the slugged name alone.
                        if(!ParentId.HasValue() && Content.GetType().GetCustomAttributes(typeof(TreeRoot), false).Any())
                        {
                            var root = Content.GetType().GetCustomAttribute<TreeRoot>();
                            Content.Slug = root.SlugTemplate.Replace("{name}", Content.Name.MakeSlug());
                        }
                        else
                        {
                            Content.Slug = Content.Name.MakeSlug();
                        }
                    }

                    // A new Course becomes its own root, so RootContentId and ContentId take its
                    // fresh Id and the tree is rerooted to it further down.
                    if (Content is Course)
                    {
                        SysOut.WriteLine("CourseEdit => Add Course", noLinesAbove: true);
                        Content.SortOrder = 0;
                        StateService.CurrentAdminPageId = Content.Id;
                        RootContentId = Content.Id.ToString();
                        ContentId = Content.Id.ToString();
                        addingCourse = true;
                        timer.Stop();

                        Console.WriteLine("Content added in " + timer.GetTime<int>() + " ms");
                    }
                    else
                    {
                        // Non-course items attach to the parentId route segment, which is null on
                        // the /add/{contentType} template.
                        Content.ParentId = GetGuid(ParentId);
                        StateService.CurrentAdminPageId = GetGuid(ParentId);
                        timer.Stop();

                        Console.WriteLine("Content added in " + timer.GetTime<int>() + " ms");
                    }
                }
                else
                {
                    // An unknown content type leaves Content and ListType null, so the not-found
                    // handling below also runs.
                    NavigationManager.NavigateTo(ClientRouteService.CourseListUrl());
                }
            }

            // Editing a course or page
            else if (currentUrl.StartsWith("/edit/"))
            {
                var timer = new StopWatch();
                timer.Start();

                SysOut.WriteLine("CourseEdit => Edit => Loading Content...", noLinesAbove: true);
                // Short templates such as /edit/{rootContentId} have no contentId, so the root
                // item itself is loaded; depth 0 loads no nested properties.
                var r = await StateService.Get<EditableContent>(ContentId ?? RootContentId, loadPropertiesToDepth: 0, leaveOut: true);
                Content = r.ContentItem;

                if (Content != null)
                {
                    SysOut.WriteLine("CourseEdit => Edit => Loaded Content...", noLinesAbove: true);

                    // For some content like multiple choice questions, the list to edit is a separate content but a list of a parent, so an override is needed
                    if (Content is MultipleChoiceQuestion)
                        ListProperty = "Questions";

                    // The parent is overwritten unless the route's parentId equals the item's own
                    // Id; with no parentId segment GetGuid gives null, which never equals an Id,
                    // so ParentId becomes null.
                    if (GetGuid(ParentId) != Content.Id)
                        Content.ParentId = GetGuid(ParentId);

                    // Items deriving from CourseContent mark themselves as the current admin page;
                    // other items mark their parent.
                    if (Content.GetType().IsSubclassOf(typeof(CourseContent)))
                    {
                        StateService.CurrentAdminPageId = Content.Id;
                    }
                    else
                    {
                        StateService.CurrentAdminPageId = GetGuid(ParentId);
                    }

                    timer.Stop();

                    SysOut.WriteLine("CourseEdit => Current Page is " + StateService.CurrentAdminPageId.ToString(), noLinesAbove: true);
                }
                else
                {
                    NavigationManager.NavigateTo(ClientRouteService.CourseListUrl());
                }
            }

            // Display a list component
            else if (currentUrl.StartsWith("/list/"))
            {
                // The current admin page for a list is its parent, or null on /list/{contentType}.
                StateService.CurrentAdminPageId = GetGuid(ParentId);

                // /list/{contentType} names the element type directly; the longer template instead
                // derives it from the parent type's list property.
                if (ContentType.HasValue())
                {
                    ListType = GetTypeByName(ContentType);
                }
                else
                {
                    // Get the list type being managed
                    ParentType = GetTypeByName(ParentTypeName);
                    ListProperty = ParentProperty;

                    if (ParentType != null && ListProperty.HasValue())
                    {
                        // The property is matched case-insensitively and its first generic
                        // argument becomes ListType, e.g. a property of type List<T> gives T; a
                        // non-generic property yields no arguments and ListType stays null.
                        var pi = ParentType.GetProperties().Where(p => p.Name.ToLower() == ListProperty.ToLower()).FirstOrDefault();

                        if (pi != null)
                        {
                            Type[] types = pi.PropertyType.GetGenericArguments();
                            ListType = types.FirstOrDefault();
                        }
                    }
                }
            }

            // Delete Content
            else if (currentUrl.StartsWith("/delete/"))
            {
                var timer = new StopWatch();
                timer.Start();

                // Delete, move, sort and versions all load the item, reattach its parent and set
                // the current admin page the same way.
                var r = await StateService.Get<EditableContent>(ContentId ?? RootContentId, loadPropertiesToDepth: 0, leaveOut: true);
                Content = r.ContentItem;

                if (Content != null)
                {
                    Content.ParentId = GetGuid(ParentId);

                    if (Content.GetType().IsSubclassOf(typeof(CourseContent)))
                    {
                        StateService.CurrentAdminPageId = Content.Id;
                    }
                    else
                    {
                        StateService.CurrentAdminPageId = GetGuid(ParentId);
                    }

                    timer.Stop();
                }
                else
                {
                    // Every delete, move, sort and versions template has a rootContentId segment,
                    // which the Value access here depends on.
                    NavigationManager.NavigateTo(ClientRouteService.EditUrl(GetGuid(RootContentId).Value, null, null));
                }
            }

            // Move content
            else if (currentUrl.StartsWith("/move/"))
            {
                var timer = new StopWatch();
                timer.Start();

                var r = await StateService.Get<EditableContent>(ContentId ?? RootContentId, loadPropertiesToDepth: 0, leaveOut: true);
                Content = r.ContentItem;

                if (Content != null)
                {
                    Content.ParentId = GetGuid(ParentId);

                    if (Content.GetType().IsSubclassOf(typeof(CourseContent)))
                    {
                        StateService.CurrentAdminPageId = Content.Id;
                    }
                    else
                    {
                        StateService.CurrentAdminPageId = GetGuid(ParentId);
                    }

                    timer.Stop();
                }
                else
                {
                    NavigationManager.NavigateTo(ClientRouteService.EditUrl(GetGuid(RootContentId).Value, null, null));
                }
            }

            // Sort content
            else if (currentUrl.StartsWith("/sort/"))
            {
                var timer = new StopWatch();
                timer.Start();

                // Sorting loads one level of properties through the positional arguments, where
                // the other branches load none.
                var r = await StateService.Get<EditableContent>(ContentId ?? RootContentId, 1, true);
                Content = r.ContentItem;

                if (Content != null)
                {
                    Content.ParentId = GetGuid(ParentId);

                    if (Content.GetType().IsSubclassOf(typeof(CourseContent)))
                    {
                        StateService.CurrentAdminPageId = Content.Id;
                    }
                    else
                    {
                        StateService.CurrentAdminPageId = GetGuid(ParentId);
                    }

                    timer.Stop();
                }
                else
                {
                    NavigationManager.NavigateTo(ClientRouteService.EditUrl(GetGuid(RootContentId).Value, null, null));
                }

            }

            // View content version history 
            else if (currentUrl.StartsWith("/versions/"))
            {
                var timer = new StopWatch();
                timer.Start();

                var r = await StateService.Get<EditableContent>(ContentId ?? RootContentId, 0, true);
                Content = r.ContentItem;

                if (Content != null)
                {
                    Content.ParentId = GetGuid(ParentId);

                    if (Content.GetType().IsSubclassOf(typeof(CourseContent)))
                    {
                        StateService.CurrentAdminPageId = Content.Id;
                    }
                    else
                    {
                        StateService.CurrentAdminPageId = GetGuid(ParentId);
                    }

                    timer.Stop();
                }
                else
                {
                    NavigationManager.NavigateTo(ClientRouteService.EditUrl(GetGuid(RootContentId).Value, null, null));
                }
            }

            // Neither an item nor a list type means the route resolved to nothing, so the host is
            // told with a null ContentChanged value.
            if (Content == null && ListType == null)
            {
                ShowTree = false;
                NotFound = true;
                await ContentChanged.InvokeAsync(null);
            }
            else
            {
                // The tree stays visible for everything except an ExternalCourse, including list
                // views with no Content.
                ShowTree = !(Content != null && Content is ExternalCourse);
                await ContentChanged.InvokeAsync(Content);

                // The tree is rerooted only when the route's root differs from the one it already
                // shows.
                if (RootContentId.HasValue() && TreeComponent != null && TreeComponent.RootContentId != RootContentId)
                {
                    await TreeComponent.SetRootContentId(Guid.Parse(RootContentId));
                }

                if (TreeComponent != null && !addingCourse)
                {
                    await TreeComponent.ExpandToCurrentPage();
                }
            }

            // Reverses the loader and content-area swap and the ContentLoading flag set in
            // CheckRoute before RenderComponents was called.
            await JS.InvokeVoidAsync("JsHelpers.hideObject", loadingId); 
            await JS.InvokeVoidAsync("JsHelpers.unhideObject", contentAreaId);
            StateService.ContentLoading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Parses the current route and starts RenderComponents; called on first render and on each
        /// location change.
        /// </summary>
        private async Task CheckRoute()
        {
            var currentUrl = ClientRouteService.CurrentRoute;

            // A URL equal to LastUrl is ignored, so repeated events for one address load nothing
            // twice.
            if (currentUrl != LastUrl)
            {
                LastUrl = currentUrl;

                // The reset and matching below run only when IsValidRoute returns false for the
                // URL.
                if (!ClientRouteService.IsValidRoute(currentUrl))
                {
                    // Reset and load the route's attributes
                    NotFound = false;
                    // Every route field is cleared because MatchRoutes fills only the keys present
                    // in the matched template, and older values would otherwise carry over.
                    RootContentId = null;
                    ParentId = null;
                    ParentProperty = null;
                    ParentTypeName = null;
                    ContentType = null;
                    ContentId = null;
                    Content = null;
                    ListType = null;
                    ParentType = null;
                    ListProperty = null;
                    ContentName = null;

                    // Each brace placeholder becomes a key in the returned dictionary, e.g.
                    // "/edit/a/b/c" on the second edit template gives rootContentId a, parentId b,
                    // contentId c.
                    var matches = ClientRouteService.MatchRoutes(new List<string> { "/add/{contentType}", "/add/{contentType}/{rootContentId}/{parentId}", "/add/{parentProperty}/{contentType}/{rootContentId}/{parentId}",
                "/edit/{rootContentId}", "/edit/{rootContentId}/{parentId}/{contentId}",
                "/delete/{rootContentId}", "/delete/{rootContentId}/{parentId}/{contentId}",
                "/move/{rootContentId}/{parentId}/{contentId}",
                "/sort/{rootContentId}", "/sort/{rootContentId}/{parentId}/{contentId}",
                "/versions/{rootContentId}", "/versions/{rootContentId}/{parentId}/{contentId}",
                "/list/{rootContentId}/{parentId}/{parentType}/{parentProperty}",
                "/list/{contentType}"});

                    if (matches != null)
                    {
                        foreach (var item in matches.Keys)
                        {
                            // Keys outside these six cases are ignored.
                            switch (item)
                            {
                                case "rootContentId": RootContentId = matches[item]; break;
                                case "parentId": ParentId = matches[item]; break;
                                case "parentProperty": ParentProperty = matches[item]; break;
                                case "parentType": ParentTypeName = matches[item]; break;
                                case "contentType": ContentType = matches[item]; break;
                                case "contentId": ContentId = matches[item]; break;
                            }
                        }

                        // Shows the loader and hides the content area while RenderComponents
                        // works, which restores both when it finishes.
                        StateService.ContentLoading = true;
                        await JS.InvokeVoidAsync("JsHelpers.hideObject", contentAreaId);
                        await JS.InvokeVoidAsync("JsHelpers.unhideObject", loadingId);

                        await RenderComponents();
                    }
                    else
                    {
                        // No template matched, so the loader is hidden and the not-found view is
                        // shown without calling RenderComponents.
                        await JS.InvokeVoidAsync("JsHelpers.hideObject", loadingId); 
                        NotFound = true;
                        ShowTree = false;
                        StateHasChanged();
                        await ContentChanged.InvokeAsync(null);
                    }
                }
            }
        }

        /// <summary>
        /// Starts CheckRoute without awaiting it, so this handler returns at once and any exception
        /// from CheckRoute is not raised here.
        /// </summary>
        private void LocationChanged(object sender, LocationChangedEventArgs e)
        {
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            CheckRoute();
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
        }

        /// <summary>
        /// Route handling waits for the first render because the JS calls target the loader and
        /// content-area elements by id, and those exist only once rendered.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                await CheckRoute();
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Subscribes for later navigations; Dispose removes this handler.
            NavigationManager.LocationChanged += LocationChanged;
        }

        public void Dispose()
        {
            NavigationManager.LocationChanged -= LocationChanged;
        }

        /// <summary>
        /// The loader is always rendered first, and its wrapper id lets the JS helpers toggle it
        /// across route changes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<LoadingComponent>(0);
            builder.AddAttribute(1, "NoPadding", false);
            builder.AddAttribute(2, "WrapperId", loadingId);
            builder.CloseComponent();

            // Returns before opening the content-area div, so no content id element exists while
            // NotFound is true.
            if (NotFound)
            {
                builder.AddMarkupContent(3, "<main><div>\r\n            Nothing exists at this address\r\n        </div></main>");
                return;
            }

            string currentUrl = ClientRouteService.CurrentRoute;

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "id", contentAreaId);
            builder.OpenElement(6, "main");
            builder.AddAttribute(7, "class", "add-padding elastic");

            // Content decides the view by URL prefix; the list view needs Content to be null and
            // ListType to be set.
            if (Content != null)
            {
                if (currentUrl.StartsWith("/edit/") || currentUrl.StartsWith("/add/"))
                {
                    builder.OpenComponent<ContentEditComponent>(8);
                    builder.AddAttribute(9, "LayoutId", id.ToString());
                    builder.AddAttribute(10, "ParentId", ParentId);
                    builder.AddAttribute(11, "Content", Content);
                    builder.AddAttribute(12, "ParentProperty", ListProperty);
                    builder.AddAttribute(13, "RootContentId", RootContentId);
                    builder.AddAttribute(14, "TreeComponent", TreeComponent);
                    builder.CloseComponent();
                }
                else if (currentUrl.StartsWith("/delete/"))
                {
                    builder.OpenComponent<ContentDeleteComponent>(15);
                    builder.AddAttribute(16, "Content", Content);
                    builder.AddAttribute(17, "RootContentId", RootContentId);
                    builder.AddAttribute(18, "TreeComponent", TreeComponent);
                    builder.CloseComponent();
                }
                else if (currentUrl.StartsWith("/move/"))
                {
                    builder.OpenComponent<ContentMoveComponent>(19);
                    builder.AddAttribute(20, "Content", Content);
                    builder.AddAttribute(21, "RootContentId", RootContentId);
                    builder.AddAttribute(22, "TreeComponent", TreeComponent);
                    builder.CloseComponent();
                }
                else if (currentUrl.StartsWith("/sort/"))
                {
                    builder.OpenComponent<ContentSortComponent>(23);
                    builder.AddAttribute(24, "Content", Content);
                    builder.AddAttribute(25, "RootContentId", RootContentId);
                    builder.AddAttribute(26, "TreeComponent", TreeComponent);
                    builder.CloseComponent();
                }
                else if (currentUrl.StartsWith("/versions/"))
                {
                    builder.OpenComponent<ContentVersionsComponent>(27);
                    builder.AddAttribute(28, "Content", Content);
                    builder.AddAttribute(29, "RootContentId", RootContentId);
                    builder.AddAttribute(30, "TreeComponent", TreeComponent);
                    builder.CloseComponent();
                }
            }
            else if (currentUrl.StartsWith("/list/") && ListType != null)
            {
                builder.OpenComponent<ContentListComponent>(31);
                builder.AddAttribute(32, "ListType", ListType);
                builder.AddAttribute(33, "ParentType", ParentType);
                builder.AddAttribute(34, "ParentProperty", ListProperty);
                // The list view receives the ids as nullable Guids, while the other child
                // components receive the raw strings.
                builder.AddAttribute(35, "ParentId", GetGuid(ParentId));
                builder.AddAttribute(36, "RootContentId", GetGuid(RootContentId));
                builder.AddAttribute(37, "TreeComponent", TreeComponent);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
