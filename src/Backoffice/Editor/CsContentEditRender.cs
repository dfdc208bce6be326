/*
 * Drives the back-office content editor from the current client route. CheckRoute matches the
 * route against fixed add, edit, list, delete, move, sort, versions and duplicate patterns and
 * copies the captured segments into the Url Params fields. RenderComponents then loads an entity,
 * creates one, or resolves a list type, and fills in parent linkage and defaults. It updates
 * shared StateService state, reports the result through ContentChanged, and syncs the CsTree
 * parameter. LocationChanged, subscribed in OnInitializedAsync, reruns the query and route checks
 * on navigation. The first route check waits until after the first render, because it swaps the
 * loading indicator and content area through JS interop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Halide;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Settings;
using Garmerio.API.Models.User.Role;
using Garmerio.API.Models.User;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Extensions;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Garmerio.Models;
using Garmerio.Components.Navigation;

namespace Garmerio.Components.Backoffice.Editor
{
    public partial class CsContentEditRender : ComponentBase
    {
        protected Guid id = Guid.NewGuid();
        /// <summary>
        /// Element ids for the loading indicator and the content area, made from new Guids for each
        /// instance. CheckRoute hides the content and shows the loader, and RenderComponents
        /// reverses that once loading ends.
        /// </summary>
        protected string loadingId = Strings.GuidToId(Guid.NewGuid());
        protected string contentAreaId = Strings.GuidToId(Guid.NewGuid());

        /// <summary>
        /// Set when neither an entity nor a list type could be resolved, or when no route pattern
        /// matched. It is cleared at the start of each new route match.
        /// </summary>
        protected bool NotFound = false;

        #region Properties
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected ICacheService CacheService { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }
        #endregion

        #region Parameter
        [Parameter]
        public EventCallback<DataEntity> ContentChanged { get; set; }

        /// <summary>
        /// Optional tree supplied by the host. Every use in RenderComponents checks it for null
        /// first.
        /// </summary>
        [Parameter]
        public CsTree CsTree { get; set; }
        #endregion

        #region Url Params
        /// <summary>
        /// Filled from named route segments in CheckRoute. Each is reset to null before a match, so
        /// a segment missing from the matched pattern stays null.
        /// </summary>
        protected string RootContentId { get; set; }
        protected string ParentId { get; set; }
        protected string ParentTypeName { get; set; }
        protected string ParentProperty { get; set; }
        protected RelationshipType ParentRelationship { get; set; }
        protected string ContentType { get; set; }
        protected string ContentId { get; set; }
        /// <summary>
        /// Route last handled by CheckRoute. StartNew clears it so the same route is treated as new
        /// and reloaded.
        /// </summary>
        private string LastUrl { get; set; }
        #endregion

        #region Render Params
        /// <summary>
        /// Entity being added, edited or acted on; it stays null on list routes. ListType is the
        /// element type for list routes. ParentType is set only when a list route supplies
        /// parentType instead of contentType.
        /// </summary>
        protected DataEntity Content { get; set; }
        protected Type ListType { get; set; }
        protected Type ParentType { get; set; }
        protected string ContentName { get; set; }
        /// <summary>
        /// Computed near the end of RenderComponents from ListType and Content.
        /// </summary>
        public bool ShowTree { get; set; }
        #endregion

        #region Inner Components
        /// <summary>
        /// Inner list component. CheckRoute resets it and CheckQuery pushes new query parameters
        /// into it.
        /// </summary>
        protected CsContentList ContentList { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// Loaded once, on the first render, before the first route check.
        /// </summary>
        protected ContentNameSettings NameSettings { get; set; }
        #endregion
        

        #region Methods
        /// <summary>
        /// Null or empty text gives null. Any other text goes to Guid.Parse, which throws
        /// FormatException if it is not in a Guid format.
        /// </summary>
        private Guid? GetGuid(string guid)
        {
            return !string.IsNullOrEmpty(guid) ? Guid.Parse(guid) : null;
        }

        /// <summary>
        /// Case-insensitive match on the short type name, not the namespace, among
        /// Assemblies.GetDataTypes(). The first match wins, and null means no type had that name.
        /// The name must not be null, since ToLower is called on it.
        /// </summary>
        private Type GetTypeByName(string name)
        {
            return Assemblies.GetDataTypes().Where(t => t.Name.ToLower() == name.ToLower()).FirstOrDefault();
        }

        /// <summary>
        /// Works only from the fields CheckRoute set. One branch runs, chosen by route prefix, to
        /// fill Content or ListType. The common tail then decides between not-found and tree
        /// display, notifies the host, syncs CsTree, and finally hides the loader and shows the
        /// content area.
        /// </summary>
        private async Task RenderComponents()
        {
            // Set when an add has no parent distinct from the new entity. It later skips expanding
            // the tree to the current page.
            var addingRoot = false;
            var currentResponse = new APIResponse
            {
                Status = new Status
                {
                    Code = 0,
                    Message = "Request failed after initialization"
                }
            };
            var url = ClientRouteService.CurrentRoute;

            if (url.StartsWith("/add/"))
            {
                StopWatch timer = new StopWatch();
                timer.Start();
                // An unknown content type name goes to the course list instead of creating
                // anything.
                Type type = GetTypeByName(ContentType);
                var displayName = type?.Name;
                // The optional MetaData attribute's Name replaces the class name as the display
                // name.
                MetaData data = type?.GetCustomAttribute<MetaData>();
                if (data != null)
                {
                    displayName = data.Name;
                }
                if (type != null)
                {
                    StateService.UpdateNavState(type);

                    Content = (DataEntity)Activator.CreateInstance(type);
                    // New entities start at 9999. A root-level add resets this to 0 further down.
                    Content.SortOrder = 9999;

                    if (Content is EditableContent)
                    {
                        var content = Content as EditableContent;
                        // With MetaData Name "Lesson" and DisplayNameInEditor true, the name is
                        // "New Lesson". With DisplayNameInEditor false, it is just "Lesson". With
                        // no attribute, it is "New " plus the class name.
                        content.Name = ((data != null && !data.DisplayNameInEditor ? "" : "New ")) + displayName;

                        if (content is Lesson lesson)
                        {
                            // A new lesson starts with one expanded section unit, as a new article
                            // does below.
                            lesson.Units.Add(new SectionUnit { Id = Guid.NewGuid(), Name = "New Section", Expanded = true });
                        }
                        else if (content is Course course)
                        {
                            // New courses and articles take every member role of each of the
                            // current user's roles. Each role is cast to UserRole, so a role of
                            // another type throws InvalidCastException.
                            foreach (MemberRole mr in StateService.CurrentUser.Roles.SelectMany(r => ((UserRole)r).MemberRoles))
                            {
                                course.MemberRoles.Add(mr);
                            }

                            // Attached in memory only. On edit, a missing completion content is
                            // instead posted to the server.
                            var completionContent = new CourseCompletionContent { Name = "Certificate of Completion" };
                            completionContent.Units.Add(new CourseCompleteUnit { Id = Guid.NewGuid(), Name = "Certificate of Completion", ShowFinalScore = true });
                            course.CompletionContent.Entity = completionContent;
                        }
                        else if (content is Article article)
                        {
                            foreach (MemberRole mr in StateService.CurrentUser.Roles.SelectMany(r => ((UserRole)r).MemberRoles))
                            {
                                article.MemberRoles.Add(mr);
                            }
                            article.Units.Add(new SectionUnit { Id = Guid.NewGuid(), Name = "New Section", Expanded = true });
                        }
                        else if (content is MultipleChoiceQuestion question)
                        {
                            // The default comes from the quiz settings, read through StateService.
                            var settings = await StateService.GetSetting<LearningQuizSettings>();
                            question.RandomizeAnswerOrder = settings.RandomizeAnswers;
                        }

                        // Parent linkage applies only when the route gives a ParentId that differs
                        // from the entity's own Id. Otherwise the add is treated as a root add.
                        if (Strings.HasValue(ParentId) && GetGuid(ParentId) != Content.Id)
                        {
                            // The parent is fetched including unpublished items. If it is not
                            // found, the entity gets no parent fields at all.
                            var parentEntity = (await StateService.Get<DataEntity>(ParentId, unpublished: true)).ContentItem;
                            if (parentEntity != null)
                            {
                               
                                // Route values are the defaults; the type checks below may
                                // override them.
                                content.ParentId = GetGuid(ParentId);
                                content.ParentProperty = ParentProperty;
                                content.ParentRelationship = RelationshipType.Self;

                                if (content.ParentId != null)
                                {
                                    // CourseContent and PageContent always go under Children, and
                                    // Question under Questions, both with Self. Any other type
                                    // keeps the route property, defaulting to Children, and takes
                                    // its relationship from that property's generic type on the
                                    // parent. PropertyList or PropertyItem gives Property,
                                    // PointerList or PointerItem gives Pointer, and anything else
                                    // stays Self. GetProperty here is case-sensitive, unlike the
                                    // list lookup.
                                    if (content is CourseContent || content is PageContent)
                                    {
                                        content.ParentProperty = "Children";
                                        content.ParentRelationship = RelationshipType.Self;
                                    }
                                    else if (content is Question)
                                    {
                                        content.ParentProperty = "Questions";
                                        content.ParentRelationship = RelationshipType.Self;
                                    }
                                    else
                                    {
                                        if (!Strings.HasValue(content.ParentProperty))
                                        {
                                            content.ParentProperty = "Children";
                                        }
                                        var parentProp = parentEntity.GetType().GetProperty(content.ParentProperty);
                                        if (parentProp != null && parentProp.PropertyType.IsGenericType)
                                        {
                                            if (new[] { typeof(PropertyList<>), typeof(PropertyItem<>) }.Contains(parentProp.PropertyType.GetGenericTypeDefinition()))
                                            {
                                                content.ParentRelationship = RelationshipType.Property;
                                            }
                                            else if (new[] { typeof(PointerList<>), typeof(PointerItem<>) }.Contains(parentProp.PropertyType.GetGenericTypeDefinition()))
                                            {
                                                content.ParentRelationship = RelationshipType.Pointer;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            // Root add: sort to the top. Only tree-style course and page content
                            // gets a slug.
                            content.SortOrder = 0;
                            addingRoot = true;
                            // see if this is a tree root type
                            if (content is CourseContent || content is PageContent)
                            {
                                // With a TreeRoot template such as "/courses/{name}", the {name}
                                // placeholder is replaced by the slug MakeSlug builds from the
                                // entity name. Without the attribute, the bare slug is used.
                                if (content.GetType().GetCustomAttributes(typeof(TreeRoot), false).Any())
                                {

                                    TreeRoot attr = content.GetType().GetCustomAttribute<TreeRoot>();

                                    content.Slug = attr.SlugTemplate.Replace("{name}", Strings.MakeSlug(content.Name, "/"));

                                }
                                else
                                {
                                    content.Slug = Strings.MakeSlug(content.Name, "/");
                                }
                            }
                        }
                    }

                    timer.Stop();
                    // Timing is logged only for a successful add.
                    Console.WriteLine("Content added in " + timer.GetTime<int>() + " ms");
                }
                else
                {
                    NavigationManager.NavigateTo(ClientRoutes.CourseListUrl());
                }
            }
            else if (url.StartsWith("/edit/"))
            {
                StopWatch timer = new StopWatch();
                timer.Start();
                // Uses contentId when the route has one, otherwise the root id, as in the
                // one-segment edit pattern. Unpublished items are included.
                var contentResult = await StateService.Get<DataEntity>(ContentId ?? RootContentId, unpublished: true);
                Content = contentResult.ContentItem;
                // Read up front but used only when the entity is not found.
                var ret = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "ret");
                if (Content != null)
                {
                    StateService.UpdateNavState(Content.GetType());

                    // Same parent-linkage rules as the add branch, applied to the loaded entity
                    // only when ParentId differs from its own Id.
                    if (Strings.HasValue(ParentId) && Content is EditableContent content && GetGuid(ParentId) != Content.Id)
                    {

                        var parentEntity = (await StateService.Get<DataEntity>(ParentId, unpublished: true)).ContentItem;
                        if (parentEntity != null)
                        {

                            content.ParentId = GetGuid(ParentId);
                            content.ParentProperty = ParentProperty;
                            content.ParentRelationship = RelationshipType.Self;

                            if (content.ParentId != null)
                            {
                                if (content is CourseContent || content is PageContent)
                                {
                                    content.ParentProperty = "Children";
                                    content.ParentRelationship = RelationshipType.Self;
                                }
                                else
                                {
                                    if (content is Question)
                                    {
                                        content.ParentProperty = "Questions";
                                        content.ParentRelationship = RelationshipType.Self;
                                    }
                                    else
                                    {
                                        if (!Strings.HasValue(content.ParentProperty))
                                        {
                                            content.ParentProperty = "Children";
                                        }
                                        var parentProp = parentEntity.GetType().GetProperty(content.ParentProperty);
                                        if (parentProp != null && parentProp.PropertyType.IsGenericType)
                                        {
                                            if (new[] { typeof(PropertyList<>), typeof(PropertyItem<>) }.Contains(parentProp.PropertyType.GetGenericTypeDefinition()))
                                            {
                                                content.ParentRelationship = RelationshipType.Property;
                                            }
                                            else if (new[] { typeof(PointerList<>), typeof(PointerItem<>) }.Contains(parentProp.PropertyType.GetGenericTypeDefinition()))
                                            {
                                                content.ParentRelationship = RelationshipType.Pointer;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The parent becomes the current admin page only when the route carries both
                    // parentId and parentProperty, which only the six-segment edit pattern does.
                    // For example, /edit/{root}/{parent}/{content} has no parentProperty, so the
                    // entity itself is used.
                    if (Strings.HasValue(ParentId) && Strings.HasValue(ParentProperty))
                    {
                        StateService.CurrentAdminPageId = GetGuid(ParentId);
                    }
                    else
                    {
                        StateService.CurrentAdminPageId = Content.Id;
                    }

                    // An existing course without completion content gets one created on the server
                    // under CompletionContent. It is attached locally only on status 200.
                    // Otherwise it stays null, and this runs again the next time the course is
                    // opened.
                    if (Content is Course && ((Course)Content).CompletionContent.Entity == null)
                    {
                        var completionContent = new CourseCompletionContent { Name = "Certificate of Completion" };
                        completionContent.Units.Add(new CourseCompleteUnit { Id = Guid.NewGuid(), Name = "Certificate of Completion", ShowFinalScore = true });
                        var postResult = await DataService.PostAsync(APIRouteService.ContentUrl("DataEntity"), completionContent, parentId: Content.Id, parentProperty: "CompletionContent", parentRelationship: RelationshipType.Self);
                        if (postResult.Status.Code == 200)
                        {
                            var course = (Course)Content;
                            course.CompletionContent.Entity = (CourseCompletionContent)postResult.Result;
                        }
                    }
                }
                else
                {
                    // A ret outside the app's base address is not followed.
                    ret = ClientRouteService.LocalUrl(ret);
                    // Falls back to the dashboard when there is no usable ret.
                    NavigationManager.NavigateTo(ret ?? ClientRoutes.DashboardUrl(), false);
                }
                timer.Stop();
            }
            else if (url.StartsWith("/list/"))
            {
                // For /list/{contentType} there is no parentId, so the current admin page becomes
                // null.
                StateService.CurrentAdminPageId = GetGuid(ParentId);
                if (Strings.HasValue(ContentType))
                {
                    // The direct pattern names the element type itself.
                    ListType = GetTypeByName(ContentType);
                }
                else
                {
                    ParentType = GetTypeByName(ParentTypeName);
                    if (ParentType != null && Strings.HasValue(ParentProperty))
                    {
                        // Case-insensitive property lookup on the parent type. A property declared
                        // as a generic such as PropertyList<T> yields T as the list type. A
                        // non-generic property yields null, which ends in not-found.
                        var prop = ParentType.GetProperties().Where(p => p.Name.ToLower() == ParentProperty.ToLower()).FirstOrDefault();
                        if (prop != null)
                        {
                            ListType = prop.PropertyType.GetGenericArguments().FirstOrDefault();
                        }
                    }
                }
                if (ListType != null)
                {
                    StateService.UpdateNavState(ListType);
                }
            }
            else if (url.StartsWith("/delete/") || url.StartsWith("/move/") || url.StartsWith("/sort/") || url.StartsWith("/versions/") || url.StartsWith("/duplicate/"))
            {
                StopWatch timer = new StopWatch();
                timer.Start();
                // The five actions load the entity the same way. The only difference is the second
                // argument: 1 for sort and 0 for the others.
                var contentResult = await StateService.Get<DataEntity>(ContentId ?? RootContentId, url.StartsWith("/sort/") ? 1 : 0, true);
                Content = contentResult.ContentItem;
                if (Content != null)
                {
                    StateService.UpdateNavState(Content.GetType());

                    if (Content is EditableContent content)
                    {

                        // The route's parentId replaces the loaded value and becomes null when the
                        // route has none. Only CourseContent, PageContent and Question get their
                        // property and relationship reset here.
                        content.ParentId = GetGuid(ParentId);

                        if (content.ParentId != null)
                        {
                            if (content is CourseContent || content is PageContent)
                            {
                                content.ParentProperty = "Children";
                                content.ParentRelationship = RelationshipType.Self;
                            }
                            else if (content is Question)
                            {
                                content.ParentProperty = "Questions";
                                content.ParentRelationship = RelationshipType.Self;
                            }
                        }

                        // Subclasses of TreeContent, and entities without a parent, are their own
                        // admin page; any other entity uses its parent. IsSubclassOf is false for
                        // TreeContent itself.
                        if (content.GetType().IsSubclassOf(typeof(TreeContent)) || content.ParentId == null)
                        {
                            StateService.CurrentAdminPageId = content.Id;
                        }
                        else
                        {
                            StateService.CurrentAdminPageId = content.ParentId;
                        }
                    }

                    timer.Stop();
                }
                else if (Strings.HasValue(RootContentId))
                {
                    // An entity that is not found but has a root id falls back to editing that
                    // root. Parsing is safe here because RootContentId has a value.
                    NavigationManager.NavigateTo(ClientRoutes.EditUrl(GetGuid(RootContentId).Value));
                }
                else
                {
                    NavigationManager.NavigateTo(ClientRoutes.DashboardUrl(), false);
                }
            }

            // This also catches add routes with an unknown type, so the host is told null.
            if (Content == null && ListType == null)
            {
                ShowTree = false;
                NotFound = true;
                await ContentChanged.InvokeAsync(null);
            }
            else
            {
                // && binds tighter than ||. The tree shows for a list whose element type derives
                // from TreeContent, or for TreeContent entities other than ExternalCourse and
                // LinkedCourse.
                ShowTree = ListType != null && ListType.IsSubclassOf(typeof(TreeContent)) || (Content != null && Content is TreeContent && !(Content is ExternalCourse) && !(Content is LinkedCourse));
                await ContentChanged.InvokeAsync(Content);
                if (ShowTree)
                {
                    // Re-roots the tree only when the route's root differs from the tree's. With
                    // no root in the route, as on a root add, the unsaved entity itself becomes
                    // the tree root.
                    if (Strings.HasValue(RootContentId) && CsTree != null && CsTree.RootContentId != RootContentId)
                    {
                        await CsTree.SetRootContentId(Guid.Parse(RootContentId));
                    }
                    else if (!Strings.HasValue(RootContentId) && CsTree != null && Content != null)
                    {
                        CsTree.SetNewRootContent(Content);
                    }
                    if (CsTree != null && !addingRoot)
                    {
                        await CsTree.ExpandToCurrentPage();

                        // On list routes, if the parent property has a ListView attribute, the
                        // tree selection moves to the list branch under the current page whose
                        // label equals ListName.
                        if (ParentType != null && Strings.HasValue(ParentProperty))
                        {
                            PropertyInfo prop = ParentType.GetProperty(ParentProperty);
                            if (prop != null)
                            {
                                var attr = prop.GetCustomAttribute<ListView>();
                                if (attr != null)
                                {
                                    var listBranch = CsTree.GetItemById(CsTree.RootContent, CsTree.CurrentPageId.Value).Children.Where(c => c.IsListItem && c.Label == attr.ListName).FirstOrDefault();
                                    if (listBranch != null)
                                    {
                                        CsTree.SetCurrentPageId(listBranch.Id);
                                        StateService.UpdateTreeState();
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // set render flag to false
            await JS.InvokeVoidAsync("JsHelpers.hideObject", loadingId);
            // Reverses the swap done in CheckRoute, then clears the loading flag and re-renders.
            await JS.InvokeVoidAsync("JsHelpers.unhideObject", contentAreaId);
            StateService.ContentLoading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Forces CheckRoute to treat the current route as new and run a full reload.
        /// </summary>
        private async Task StartNew()
        {
            LastUrl = null;
            await CheckRoute();
        }

        /// <summary>
        /// A changed route triggers a fresh match and load. The same route only refreshes the
        /// content list.
        /// </summary>
        private async Task CheckRoute()
        {
            var url = ClientRouteService.CurrentRoute;
            if (url != LastUrl)
            {
                LastUrl = url;
                // Matching and loading happen only when IsValidRoute returns false for the new
                // url.
                if (!ClientRouteService.IsValidRoute(url))
                {
                    // Every route field and resolved value is cleared so nothing from the previous
                    // route carries over.
                    NotFound = false;
                    RootContentId = null;
                    ParentId = null;
                    ParentProperty = null;
                    ParentTypeName = null;
                    ContentType = null;
                    ContentId = null;
                    Content = null;
                    ListType = null;
                    ParentType = null;
                    ContentName = null;
                    // Braced segments name the captured values. For example, /edit/a/b/c against
                    // "/edit/{rootContentId}/{parentId}/{contentId}" sets RootContentId a,
                    // ParentId b and ContentId c. A null result means no pattern matched.
                    var valueDict = ClientRouteService.MatchRoutes(new List<string> { "/add/{contentType}", "/add/{contentType}/{rootContentId}/{parentId}", "/add/{parentProperty}/{contentType}/{rootContentId}/{parentId}",
                    "/edit/{rootContentId}", "/edit/{rootContentId}/{parentId}/{contentId}", "/edit/{rootContentId}/{parentId}/{contentId}/{parentProperty}",
                    "/delete/{rootContentId}", "/delete/{rootContentId}/{parentId}/{contentId}", "/move/{rootContentId}/{parentId}/{contentId}",
                    "/sort/{rootContentId}", "/sort/{rootContentId}/{parentId}/{contentId}",
                    "/versions/{rootContentId}", "/versions/{rootContentId}/{parentId}/{contentId}",
                    "/list/{rootContentId}/{parentId}/{parentType}/{parentProperty}", "/list/{contentType}",
                    "/duplicate/{rootContentId}", "/duplicate/{rootContentId}/{parentId}/{contentId}" });
                    if (valueDict != null)
                    {
                        foreach (string key in valueDict.Keys)
                        {
                            // Keys not listed here are ignored.
                            switch (key)
                            {
                                case "rootContentId":
                                    RootContentId = valueDict[key];
                                    break;
                                case "parentId":
                                    ParentId = valueDict[key];
                                    break;
                                case "parentProperty":
                                    ParentProperty = valueDict[key];
                                    break;
                                case "parentType":
                                    ParentTypeName = valueDict[key];
                                    break;
                                case "contentType":
                                    ContentType = valueDict[key];
                                    break;
                                case "contentId":
                                    ContentId = valueDict[key];
                                    break;
                            }
                        }
                        // The flag and a re-render come first, then the content area is hidden and
                        // the loader shown. Only after that does loading start.
                        StateService.ContentLoading = true;
                        StateHasChanged();
                        await JS.InvokeVoidAsync("JsHelpers.hideObject", contentAreaId);
                        await JS.InvokeVoidAsync("JsHelpers.unhideObject", loadingId);
                        await RenderComponents();
                    }
                    else
                    {
                        // No pattern matched: hide the loader, show not-found without the tree,
                        // and tell the host there is no content.
                        await JS.InvokeVoidAsync("JsHelpers.hideObject", loadingId);
                        NotFound = true;
                        ShowTree = false;
                        StateHasChanged();
                        await ContentChanged.InvokeAsync(null);
                    }
                }
            }
            else
            {
                // On the same route, the list resets and the header state updates only when the
                // URI has no query string. A query change is left to CheckQuery.
                if (ContentList != null && !Strings.HasValue(Strings.QueryString(NavigationManager.Uri)))
                {
                    StateService.UpdateHeaderState();
                    await ContentList.Reset(true);
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary each call holding only non-empty category and filter values.
        /// Because it is a new instance, LastQueryParams keeps the previous one for comparison.
        /// </summary>
        private void GetQueryParams()
        {
            var category = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "category");
            var filter = ClientRouteService.GetQueryParam(ClientRouteService.FullCurrentRoute, "filter");

            QueryParams = new Dictionary<string, string>();
            if (Strings.HasValue(category))
            {
                QueryParams.Add("category", category);
            }
            if (Strings.HasValue(filter))
            {
                QueryParams.Add("filter", filter);
            }
        }

        private async Task CheckQuery()
        {
            GetQueryParams();
            // SequenceEqual compares key/value pairs in insertion order. Category is always added
            // before filter, so equal values compare equal. For example, going from ?category=a to
            // ?category=a&filter=b differs, so the header updates and the list gets the new
            // values.
            if (!QueryParams.SequenceEqual(LastQueryParams) || QueryParams.Count != LastQueryParams.Count)
            {
                StateService.UpdateHeaderState();
                LastQueryParams = QueryParams;
                await ContentList.SetQueryParams(QueryParams);
            }
        }

        private void LocationChanged(object sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            // The query check runs before the route check on each location change.
            CheckQuery();
            CheckRoute();
        }
        #endregion

        #region Lifecycle Events
        /// <summary>
        /// Runs only after the first render, once the elements used by the JS interop calls exist.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                if (NameSettings == null)
                {
                    NameSettings = await StateService.GetSetting<ContentNameSettings>();
                }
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
            // Takes the initial query snapshot. LastQueryParams stays empty, so the first
            // CheckQuery with a category or filter sees a change.
            GetQueryParams();

            // Unsubscribed in Dispose, which the other part of the class exposes through
            // IDisposable.
            NavigationManager.LocationChanged += LocationChanged;

        }
        public void Dispose()
        {
            NavigationManager.LocationChanged -= LocationChanged;
        }
        #endregion
    }
}
