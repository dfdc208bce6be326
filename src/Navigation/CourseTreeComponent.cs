/*
 * Blazor component that holds a course's navigation tree in memory and keeps its current page,
 * selection, completion progress and cached branches in step with the state service. LoadCourse
 * builds only the root node from the course record; child nodes are created and loaded by
 * CourseTreeItem, so lookups here search whatever part of the tree is loaded at the time. Several
 * methods poll with WaitWhile, which re-renders on each pass so child components can keep loading.
 * Lookups by Guid are recursive depth-first searches from CourseBranch, and the sync methods
 * rebuild a node by removing its children and loading them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.Services;
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Models;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;

namespace Garmerio.Components.Navigation
{
    public partial class CourseTreeComponent : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Parameter]
        public string CourseId { get; set; }
        [Parameter]
        public string TreeLayoutId { get; set; }
        [Parameter]
        public string LoadingId { get; set; }
        [Parameter]
        public string ContentId { get; set; }
        [Parameter]
        public bool Pinned { get; set; }

        [Parameter]
        public Guid? CurrentPageId
        {
            get
            {
                // The current page lives in the state service rather than in the component, with a
                // separate slot for admin editing, so the value EditingMode selects is shared with
                // any other code that reads the same slot.
                return EditingMode ? StateService.CurrentAdminPageId : StateService.CurrentPageId;
            }
            set
            {
                // A null assignment is ignored, so a parent passing no value cannot clear a page
                // that is already current.
                if (value != null)
                {
                    if (EditingMode)
                    {
                        // The value is written only when it differs from the stored one, which
                        // leaves the state service untouched on repeated renders with the same
                        // parameter.
                        if (StateService.CurrentAdminPageId != value)
                        {
                            StateService.CurrentAdminPageId = value;
                        }
                    }
                    else
                    {
                        if (StateService.CurrentPageId != value)
                        {
                            StateService.CurrentPageId = value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Not a parameter, so each component instance gets its own fresh Guid.
        /// </summary>
        public Guid? PinId { get; set; } = Guid.NewGuid();
        [Parameter]
        public bool PreviewMode { get; set; }
        [Parameter]
        public bool ShowMenuItems { get; set; }
        [Parameter]
        public bool Unpublished { get; set; }
        [Parameter]
        public bool EditingMode { get; set; }
        [Parameter]
        public bool MoveMode { get; set; }
        [Parameter]
        public string MovingId { get; set; }
        [Parameter]
        public string MovingFromId { get; set; }
        [Parameter]
        public bool Error { get; set; }
        [Parameter]
        public EventCallback<CourseTreeItem> OnNavigate { get; set; } = new EventCallback<CourseTreeItem>();
        public CourseTreeItem CourseBranch { get; set; }
        public CourseTreeItemComponent CourseBranchComponent { get; set; }
        public Guid? SelectedId { get; set; } = null;

        /// <summary>
        /// Guards LoadCourse against a second load starting while one is still awaiting the state
        /// service.
        /// </summary>
        private bool busy = false;

        /// <summary>
        /// Polls every 25 ms, calling StateHasChanged on each pass, until the condition returns
        /// false or the stopwatch reading reaches ms (10000 by default). The method returns quietly
        /// on timeout, so callers must check afterwards whether what they waited for actually
        /// happened.
        /// </summary>
        async private Task WaitWhile(Func<Task<bool>> condition = null, int ms = 10000)
        {
            var stopWatch = new StopWatch();
            stopWatch.Start();
            while (await condition() && stopWatch.GetTime<int>() < ms)
            {
                StateHasChanged();
                await Task.Delay(25);
            }
            stopWatch.Stop();
        }

        public void Refresh()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Builds the chain from the root to the current page by following ParentId upward and
        /// prepending each node. For a course C containing lesson L containing page P, with P
        /// current, the result is [C, L, P]. Each step runs a full tree search, and the list is
        /// empty when the current page is not loaded in the tree.
        /// </summary>
        public List<CourseTreeItem> GetCurrentPath()
        {
            if (CurrentPageId != null && CourseBranch != null)
            {
                var path = new List<CourseTreeItem>();
                var item = GetItemById(CourseBranch, (Guid)CurrentPageId);
                while (item != null)
                {
                    path = path.Prepend(item).ToList();
                    if (item.ParentId != null)
                    {
                        item = GetItemById(CourseBranch, (Guid)item.ParentId);
                    }
                    else
                    {
                        item = null;
                    }
                }
                return path;
            }
            return new List<CourseTreeItem>();
        }

        /// <summary>
        /// Opens the tree down to the current page. It first waits for the root to exist, then
        /// handles two cases: if the current page is the root itself it only waits for the root to
        /// expand; otherwise it fetches the page's lineage from the API and walks it.
        /// </summary>
        public async Task ExpandToCurrentPage()
        {
            if (CurrentPageId != null)
            {
                if (CourseBranch == null)
                {
                    await WaitWhile(async delegate () { return (CourseBranch == null); });
                }
                if (CourseBranch != null)
                {
                    if (CourseBranch.Id != CurrentPageId)
                    {
                        var current = GetItemById(CourseBranch, (Guid)CurrentPageId);
                        // The lineage is fetched only when the page is not loaded yet or is loaded
                        // but collapsed. Any response other than 200 leaves the tree as it is.
                        if (current == null || !current.Expanded)
                        {
                            var response = await DataService.GetAsync(APIRouteService.LineageUrl(CurrentPageId, CourseId));
                            if (response.Status.Code == 200)
                            {
                                var currentPath = (List<DataEntity>)response.Result;
                                // Lineage entries are handled in the order the API returns them.
                                // For each one the method waits for the node to appear, marks it
                                // current, then waits for its Expanded flag. The re-renders inside
                                // WaitWhile let each level load before the next entry is searched
                                // for.
                                foreach (var item in currentPath)
                                {
                                    var branch = GetItemById(CourseBranch, (Guid)item.Id);
                                    await WaitWhile(async delegate ()
                                    {
                                        branch = GetItemById(CourseBranch, (Guid)item.Id);
                                        return (branch == null);
                                    });
                                    if (branch != null)
                                    {
                                        // Goes through the property setter, so this updates the
                                        // page id held in the state service, not a local field.
                                        CurrentPageId = item.Id;
                                        await WaitWhile(async delegate () { return (!branch.Expanded); });
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        await WaitWhile(async delegate () { return (!CourseBranch.Expanded); });
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one node. Each child is removed through DeleteItemByContentId, which also
        /// clears the cache entries for the child's whole subtree. Menu items are then added back,
        /// and the loaded flags are reset so LoadChildren fetches the node again instead of keeping
        /// stale data.
        /// </summary>
        async private Task SyncEvent(CourseTreeItem item)
        {
            // The loop ends because every successful delete takes Children[0] out of this node's
            // own list. The Clear that follows covers any leftovers.
            while (item.Children.Count > 0)
            {
                DeleteItemByContentId(CourseBranch, (Guid)item.Children[0].Id, null);
            }
            item.Children.Clear();
            // The root's menu items come from this component, while every other node builds its
            // own.
            if (CourseBranch == item)
            {
                LoadCourseMenuItems();
            }
            else
            {
                item.LoadCourseMenuItems(item);
            }
            item.DataLoaded = false;
            item.ChildrenLoaded = false;
            await item.LoadChildren();
        }

        /// <summary>
        /// Adds one completed unit to the item and to every ancestor up to the root. At each
        /// non-root level where the item has reached its LessonUnits, the item's first-child chain
        /// is unlocked, descending only while each node on the chain is itself complete. The next
        /// sibling and its first-child chain are also unlocked, but only once the item reaches
        /// TotalUnits. For example, a lesson with LessonUnits 3, TotalUnits 3 and CompletedUnits 2
        /// reaches 3/3 here, so the lesson that follows it becomes Accessible.
        /// </summary>
        public void IncrementCompletion(Guid? itemId)
        {
            if (itemId != null)
            {
                var item = GetItemById(CourseBranch, (Guid)itemId);
                while (item != null)
                {
                    item.CompletedUnits++;
                    // The root has no parent or siblings to unlock, so the walk stops after
                    // incrementing it.
                    if (item.ParentId == null)
                    {
                        break;
                    }
                    var parentItem = GetItemById(CourseBranch, (Guid)item.ParentId);
                    if (item.CompletedUnits >= item.LessonUnits) // unlock next item!
                    {
                        for (var index = 0; index < parentItem.Children.Count; index++)
                        {
                            if (parentItem.Children[index].Id == item.Id)
                            {
                                var child = parentItem.Children[index];
                                while (child.Children.Count > 0)
                                {
                                    if (child.CompletedUnits < child.LessonUnits)
                                    {
                                        break;
                                    }
                                    child = child.Children[0];
                                    child.Accessible = true;
                                }
                                // The sibling is unlocked only if the item is not the last child
                                // of its parent.
                                if (index < (parentItem.Children.Count - 1) && item.CompletedUnits >= item.TotalUnits)
                                {
                                    parentItem.Children[index + 1].Accessible = true;
                                    child = parentItem.Children[index + 1];
                                    while (child.Children.Count > 0)
                                    {
                                        if (child.CompletedUnits < child.LessonUnits)
                                        {
                                            break;
                                        }
                                        child = child.Children[0];
                                        child.Accessible = true;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    item = parentItem;
                }
            }
            // Re-renders even when itemId is null or is not found in the tree.
            StateHasChanged();
        }

        /// <summary>
        /// Does the same rebuild as SyncEvent for a node looked up by id, and tells the state
        /// service the tree changed both before and after the children reload. An unknown or null
        /// id does nothing.
        /// </summary>
        public async Task RunSync(Guid? itemId)
        {
            if (itemId != null)
            {
                var item = GetItemById(CourseBranch, (Guid)itemId);
                if (item != null)
                {
                    while (item.Children.Count > 0)
                    {
                        DeleteItemByContentId(CourseBranch, (Guid)item.Children[0].Id, null);
                    }
                    item.Children.Clear();
                    if (CourseBranch == item)
                    {
                        LoadCourseMenuItems();
                    }
                    else
                    {
                       item.LoadCourseMenuItems(item);
                    }
                    StateService.UpdateTreeState();
                    item.DataLoaded = false;
                    item.ChildrenLoaded = false;
                    await item.LoadChildren();
                    StateService.UpdateTreeState();
                }
            }
        }

        /// <summary>
        /// Keeps at most one node selected. SelectedId is set from the clicked item's own Selected
        /// flag, then the previously selected node, if still in the tree, has its flag cleared.
        /// </summary>
        async private Task SelectEvent(CourseTreeItem item)
        {
            var lastId = SelectedId;
            if (item.Selected)
            {
                SelectedId = item.Id;
            }
            else
            {
                SelectedId = null;
            }
            if (lastId.HasValue)
            {
                var lastItem = GetItemById(CourseBranch, (Guid)lastId);
                if (lastItem != null)
                {
                    lastItem.Selected = false;
                }
            }
            // Nothing here awaits real work, so the task completes synchronously.
            await Task.FromResult((object)null);
        }

        /// <summary>
        /// These setters assign parameter values directly and do not re-render. A later parameter
        /// set from the parent replaces the values.
        /// </summary>
        public void SetErrorState()
        {
            Error = true;
        }

        public void SetCurrentPageId(Guid? pageId)
        {
            this.CurrentPageId = pageId;
        }

        public void ClearErrorState()
        {
            Error = false;
        }

        public void SetPreviewMode(bool previewMode)
        {
            this.PreviewMode = previewMode;
        }

        public void SetUnpublished(bool unpublished)
        {
            this.Unpublished = unpublished;
        }

        public void SetBranchLabel(Guid id, string label)
        {
            var item = GetItemById(CourseBranch, id);
            if (item != null)
            {
                item.Label = label;
            }
        }

        /// <summary>
        /// Collects the id of the branch and of every descendant in pre-order. Every node's Id is
        /// cast to Guid, so each must be non-null.
        /// </summary>
        public void GetAllBranchIds(CourseTreeItem branch, List<Guid> treeItemsToRemove)
        {
            treeItemsToRemove.Add((Guid)branch.Id);
            foreach (var item in branch.Children)
            {
                GetAllBranchIds(item, treeItemsToRemove);
            }
        }

        /// <summary>
        /// Removes the first node in a depth-first search whose Id matches, and clears the cache
        /// entries for the node and all its descendants. Removal needs the parent's child list, so
        /// a match on the node passed in at the top level, where parentBranch is null, is neither
        /// removed nor reported. In practice the root cannot be deleted this way. The method
        /// returns true only when a node was removed.
        /// </summary>
        public bool DeleteItemByContentId(CourseTreeItem branch, Guid contentId, List<CourseTreeItem> parentBranch)
        {
            var treeItemsToRemove = new List<Guid>();
            var result = false;
            if (branch.Id == contentId)
            {
                if (parentBranch != null)
                {
                    GetAllBranchIds(branch, treeItemsToRemove);
                    foreach (var treeItem in treeItemsToRemove)
                    {
                        StateService.CacheRemove(treeItem.ToString());
                    }
                    parentBranch.Remove(branch);
                    result = true;
                }
            }
            else
            {
                foreach (var item in branch.Children)
                {
                    result = DeleteItemByContentId(item, contentId, branch.Children);
                    if (result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Renders an SVG progress ring, treating PercentComplete as a fraction. With the default
        /// 1.4 rem size, stroke width is about 0.156 rem, radius about 0.544 rem and circumference
        /// about 3.42 rem. At 0.25 the dash offset is about 2.57 rem, which leaves a quarter of the
        /// ring drawn. Invariant formatting keeps decimal points in the CSS whatever the culture.
        /// </summary>
        public MarkupString GetPie(double PercentComplete, double pieRemSize = 0)
        {
            var remSize = pieRemSize <= 0 ? 1.4 : pieRemSize;
            var strokeWidth = remSize / 9;
            var strokeRadius = (remSize / 2) - strokeWidth;
            var strokeCircumference = strokeRadius * 2 * Math.PI;
            var strokeDasharray = FormattableString.Invariant($"{strokeCircumference}rem {strokeCircumference}rem");
            var strokeDashoffset = strokeCircumference - PercentComplete * 100 / 100 * strokeCircumference;

            return new MarkupString(FormattableString.Invariant($@"<svg class=""progress-ring"" style=""width: {remSize}rem; height: {remSize}rem;"">
                      <circle class=""progress-ring__inner-circle"" style=""transform: rotate(-90deg); transform-origin: 50% 50%; fill: transparent; stroke: rgba(0, 0, 0, 0.08); stroke-width: {strokeWidth}rem;"" r=""{strokeRadius}rem"" cx=""{remSize / 2}rem"" cy=""{remSize / 2}rem""/>
                      <circle class=""progress-ring__circle"" style=""transition: 0.35s stroke-dashoffset; transform: rotate(-90deg); transform-origin: 50% 50%; fill: transparent; stroke: var(--sf-color-progressring); stroke-dasharray: {strokeDasharray}; stroke-dashoffset: {strokeDashoffset}rem; stroke-width: {strokeWidth}rem;"" r=""{strokeRadius}rem"" cx=""{remSize / 2}rem"" cy=""{remSize / 2}rem""/>
                </svg>"));
        }

        /// <summary>
        /// Returns no icon in editing mode. Otherwise a selected or fully complete node gets a
        /// check-circle when it is the course or has no units, and a plain check in other cases.
        /// Partly complete nodes get the pie, and untouched nodes get nothing.
        /// </summary>
        public MarkupString GetCompletionIcon(CourseTreeItem Branch, double pieRemSize = 0)
        {
            var icon = new MarkupString("");
            if (!EditingMode)
            {
                if (Branch.Selected)
                {
                    if (Branch.ContentType != "Course" && Branch.HasUnits)
                    {
                        icon = new MarkupString("<span><i class=\"fas fa-check fa-fw icon\"></i></span>");
                    }
                    else
                    {
                        icon = new MarkupString("<span><i class=\"fas fa-check-circle fa-fw icon\"></i></span>");
                    }
                }
                else
                {
                    if (Branch.PercentComplete == 1)
                    {
                        if (Branch.ContentType == "Course" || !Branch.HasUnits)
                        {
                            icon = new MarkupString("<span><i class=\"fas fa-check-circle fa-fw icon\"></i></span>");
                        }
                        else
                        {
                            icon = new MarkupString("<span><i class=\"fas fa-check fa-fw icon\"></i></span>");
                        }
                    }
                    else if (Branch.PercentComplete > 0)
                    {
                        icon = GetPie(Branch.PercentComplete, pieRemSize);
                    }
                }
            }
            return icon;
        }

        /// <summary>
        /// Course and Lesson nodes get fixed icons, with lessons showing a different one depending
        /// on whether they have units. Every other content type uses the node's own IconClass.
        /// </summary>
        public MarkupString GetIcon(CourseTreeItem Branch)
        {
            switch (Branch.ContentType)
            {
                case "Course":
                    return new MarkupString("<span><i class=\"fal fa-user-graduate fa-fw icon\"></i></span>");
                case "Lesson":
                    return Branch.HasUnits ? new MarkupString("<span><i class=\"fal fa-poll-h fa-fw icon\"></i></span>") : new MarkupString("<span><i class=\"fal fa-square fa-fw icon\"></i></span>");
            }
            return new MarkupString("<span><i class=\"" + Branch.IconClass + " fa-fw icon\"></i></span>");
        }

        /// <summary>
        /// Search variant that first waits for the branch to exist or for its children to load.
        /// timeToWait starts at 15 and drops by 100 on each pass, so it falls below zero after the
        /// first 100 ms delay and the loop exits after that single wait. The same check then
        /// repeats at each level of the recursion.
        /// </summary>
        async public Task<CourseTreeItem> GetItemByIdAsync(CourseTreeItem branch, Guid id)
        {
            var timeToWait = 15;
            while (branch == null || (branch.Id != id && !branch.ChildrenLoaded))
            {
                await Task.Delay(100);
                timeToWait -= 100;
                if (timeToWait <= 0)
                {
                    break;
                }
            }

            if (branch != null)
            {
                if (branch.Id == id)
                {
                    return branch;
                }
                CourseTreeItem result = null;
                foreach (var item in branch.Children)
                {
                    result = await GetItemByIdAsync(item, id);
                    if (result != null)
                    {
                        break;
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Depth-first pre-order search that returns the first node with a matching Id, or null. A
        /// null branch also gives null, so callers may pass CourseBranch before it is loaded.
        /// </summary>
        public CourseTreeItem GetItemById(CourseTreeItem branch, Guid id)
        {
            if (branch != null)
            {
                if (branch.Id == id)
                {
                    return branch;
                }
                CourseTreeItem result = null;
                foreach (var item in branch.Children)
                {
                    result = GetItemById(item, id);
                    if (result != null)
                    {
                        break;
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Clearing the root first makes LoadCourse rebuild it. force also asks the state service
        /// for the course again.
        /// </summary>
        async public Task ReloadCourse()
        {
            CourseBranch = null;
            await LoadCourse(true);
            StateHasChanged();
        }

        /// <summary>
        /// Only editing mode gets menu entries on the root: refresh, sort and add-lesson links,
        /// passed with the numbers 0, 2 and 5 and the root's id as parent.
        /// </summary>
        private void LoadCourseMenuItems()
        {
            if (EditingMode)
            {
                CourseBranch.Children.Add(CourseBranch.MakeMenuItem("{refresh}", "Refresh", CourseBranch.Id, 0, "fal fa-sync"));
                CourseBranch.Children.Add(CourseBranch.MakeMenuItem(ClientRouteService.SortUrl((Guid)CourseBranch.Id), "Sort Items", CourseBranch.Id, 2, "far fa-sort-circle"));
                CourseBranch.Children.Add(CourseBranch.MakeMenuItem(ClientRouteService.AddUrl(typeof(Lesson), (Guid)CourseBranch.Id, (Guid)CourseBranch.Id), "Add Lesson", CourseBranch.Id, 5, "far fa-plus-circle"));
            }
        }

        async public Task LoadCourse(bool force = false)
        {
            // Nothing happens without a course id or while another load is running. The root is
            // rebuilt when forced, when it is missing, or when it belongs to a different course.
            if (CourseId != null && !busy)
            {
                busy = true;
                if (force || CourseBranch == null || CourseBranch.Id.ToString() != CourseId)
                {
                    var result = await StateService.Get<Course>(CourseId, 0, Unpublished, force);
                    Course course = null;
                    if (result != null)
                    {
                        course = result.ContentItem;
                    }
                    if (course != null)
                    {
                        // The link is chosen in this order of precedence: MoveMode blanks it,
                        // EditingMode replaces it with the edit route, and otherwise PreviewMode
                        // appends /preview to the view route.
                        var url = ClientRouteService.CourseViewUrl(course.Id);
                        if (PreviewMode)
                        {
                            url = url + "/preview";
                        }
                        if (EditingMode)
                        {
                            url = ClientRouteService.EditUrl((Guid)course.Id);
                        }
                        if (MoveMode)
                        {
                            url = "";
                        }
                        // Only the root is built here, copying the mode flags so child nodes can
                        // inherit them. Its children load later through CourseTreeItem.
                        CourseBranch = new CourseTreeItem(DataService, StateService, ClientRouteService, APIRouteService)
                        {
                            Id = course.Id,
                            CourseId = course.Id,
                            Label = course.Name,
                            Depth = 1,
                            SortOrder = course.SortOrder,
                            EditingMode = EditingMode,
                            MoveMode = MoveMode,
                            MovingId = MovingId,
                            MovingFromId = MovingFromId,
                            PreviewMode = PreviewMode,
                            Unpublished = Unpublished,
                            HasChildren = course.Children.Any(),
                            ContentType = "Course",
                            TotalUnits = course.TotalUnits,
                            CompletedUnits = course.CompletedUnits,
                            Accessible = true,
                            Url = url
                        };
                        LoadCourseMenuItems();
                    }
                }
                // If the course could not be fetched, CourseBranch is left as it was.
                busy = false;
            }
        }

        /// <summary>
        /// Runs on every parameter update, but LoadCourse returns quickly unless the course changed
        /// or no tree has been built yet.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            await LoadCourse();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // The course id is used as the starting page only when it parses as a Guid and the
            // state service has no current page in the active slot.
            if (CourseId.IsGuid())
            {
                // set current page equal to course id, may be overridden later
                if (CurrentPageId == null)
                {
                    CurrentPageId = new Guid(CourseId);
                }
            }
        }
    }
}
