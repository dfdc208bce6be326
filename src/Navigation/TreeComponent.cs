/*
 * Renders a navigation tree for one root content item and tracks the current page, selection,
 * expansion, progress icons and unit-completion unlocking. LoadContent builds the root TreeItem
 * from StateService data, and BuildRenderTree hands it to a TreeItemComponent along with select
 * and sync callbacks that route back into SelectEvent and SyncEvent. Most operations find nodes by
 * depth-first search over the tree as loaded so far, so nodes that have not been loaded are
 * invisible to them. ExpandToCurrentPage relies on polling with WaitWhile until other components
 * have loaded and expanded branches. The current page id is kept in StateService rather than in
 * the component.
 */
using Garmerio.API.Models.Content;
using Garmerio.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;

namespace Garmerio.Components.Navigation
{
    public class TreeComponent : ComponentBase
    {
        /// <summary>
        /// Set while LoadContent is building the root; a LoadContent call that arrives meanwhile
        /// returns at once without loading anything.
        /// </summary>
        private bool busy = false;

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
        public string TreeLayoutId { get; set; }

        [Parameter]
        public string RootContentId { get; set; }

        [Parameter]
        public bool Pinned { get; set; }

        [Parameter]
        public Guid? CurrentPageId 
        {
            get 
            {
                return EditingMode == true ? StateService.CurrentAdminPageId : StateService.CurrentPageId;
            }
            set 
            { 
                // Null is ignored, so assigning null never clears the stored page id; a value is
                // only written when it differs from the stored one.
                if (value != null)
                {
                    if (EditingMode)
                    {
                        if (StateService.CurrentAdminPageId != value)
                        {
                            StateService.CurrentAdminPageId = value;
                        }
                    }
                    else if (StateService.CurrentPageId != value)
                    {
                        StateService.CurrentPageId = value;
                    }
                }
            }
        }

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
        
        public TreeItem RootContent { get; set; }

        public TreeItemComponent RootContentComponent { get; set; }

        [Parameter]
        public EventCallback<TreeItem> OnNavigate { get; set; }

        public Guid? SelectedId { get; set; }

        /// <summary>
        /// The new id no longer matches RootContent.Id, so the non-forced LoadContent still
        /// rebuilds the root.
        /// </summary>
        public async Task SetRootContentId(Guid id)
        {
            RootContentId = id.ToString();

            await LoadContent(false);

            StateHasChanged();
        }

        /// <summary>
        /// Polls condition every 25 ms and re-renders on each pass so child components can
        /// progress, stopping once the condition is false or the stopwatch reading reaches ms
        /// (default 10000).
        /// </summary>
        private async Task WaitWhile(Func<Task<bool>> condition = null, int ms = 10000)
        {
            var stopWatch = new StopWatch();

            stopWatch.Start();

            while (await condition() == true && stopWatch.GetTime<int>() < ms)
            {
                this.StateHasChanged();

                await Task.Delay(25);
            }

            stopWatch.Stop();
        }

        /// <summary>
        /// Re-renders on request from outside, for callers that changed tree items directly.
        /// </summary>
        public void Refresh()
        {
            this.StateHasChanged();
        }

        /// <summary>
        /// Builds the chain from root to current page by starting at the current item and following
        /// ParentId upward, prepending each ancestor. If the current page is not in the loaded
        /// tree, the first lookup is null and the list comes back empty.
        /// </summary>
        public List<TreeItem> GetCurrentPath()
        {
            if (CurrentPageId != null && RootContent != null)
            {
                List<TreeItem> path = new List<TreeItem>();

                var task = GetItemById(RootContent, (Guid) CurrentPageId);

                while (task != null)
                {
                    path = path.Prepend(task).ToList();

                    // Every step is a full search from the root, and the walk ends at the first
                    // item whose ParentId is null or whose parent is not loaded.
                    task = (task.ParentId != null) ? GetItemById(RootContent, (Guid)task.ParentId) : null;
                }

                return path;
            }

            return new List<TreeItem>();
        }

        /// <summary>
        /// Opens the tree down to the current page. It first waits for RootContent, then asks the
        /// API for the page's lineage and, for each lineage node, waits for that node to appear in
        /// the tree. It then makes the node the current page and waits until the node reports
        /// Expanded.
        /// </summary>
        public async Task ExpandToCurrentPage()
        {
            if (CurrentPageId != null)
            {
                if (RootContent == null)
                {
                    // Loading happens elsewhere (OnParametersSetAsync), so this only waits up to
                    // the default 10 seconds for it.
                    await WaitWhile(condition: async () => await Task.FromResult(RootContent == null));
                }

                if (RootContent != null)
                {
                    if (RootContent.Id != CurrentPageId)
                    {
                        // get the selected branch on the list
                        TreeItem branch = GetItemById(RootContent, (Guid)CurrentPageId);

                        // No lineage call is made when the page is already loaded and expanded.
                        if (branch == null || branch.Expanded == false)
                        {
                            // Get the current page's lineage.
                            APIResponse lineage = await DataService.GetAsync(
                                APIRouteService.LineageUrl(CurrentPageId, RootContentId)
                            );

                            if (lineage.Status.Code == 200)
                            {
                                // Get the list of nodes from the lineage
                                List<DataEntity> nodes = (List<DataEntity>) lineage.Result;

                                // Expand each node from the root content down to the current page.
                                foreach (DataEntity node in nodes)
                                {
                                    branch = GetItemById(RootContent, (Guid) node.Id);

                                    // The lambda reassigns the captured branch, so after the wait
                                    // branch holds the latest lookup, or null if the node never
                                    // appeared in time.
                                    await WaitWhile(async () =>
                                    {
                                        branch = GetItemById(RootContent, (Guid) node.Id);

                                        return await Task.FromResult(branch == null);
                                    });

                                    if (branch != null)
                                    {
                                        // Moves the current page one level at a time down the
                                        // lineage; the setter writes through to StateService.
                                        CurrentPageId = node.Id;

                                        await WaitWhile(async () => await Task.FromResult(branch.Expanded == false));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the current page is the root itself, only the root's expansion is
                        // waited for.
                        await WaitWhile(async () => await Task.FromResult(RootContent.Expanded == false));
                    }
                }
            }
        }

        /// <summary>
        /// Handles a sync request from a tree item by discarding its loaded subtree and loading its
        /// children again. The root is told it is the root when its menu items are rebuilt.
        /// </summary>
        private async Task SyncEvent(TreeItem item)
        {
            // Each call removes the first child from item.Children, which is the list found
            // through the search from the root, so the count shrinks on every pass. It also drops
            // the removed subtree's cache entries.
            while (item.Children.Count() > 0)
            {
                DeleteItemByContentId(RootContent, (Guid) item.Children[0].Id, null);
            }

            // Leaves the list empty even if something was left behind by the loop.
            item.Children.Clear();

            item.LoadMenuItems(item, item.Id == RootContent.Id);
            // Both flags are reset so LoadChildren fetches from the source instead of treating the
            // item as already loaded.
            item.DataLoaded = false;
            item.ChildrenLoaded = false;

            await item.LoadChildren();
        }

        /// <summary>
        /// Records one completed unit on the item and on each ancestor up to the root, and opens
        /// access to following content. Whenever a level reaches its NumUnits, the first-child
        /// chain below it is made accessible. If that level has also reached TotalUnits, its next
        /// sibling and that sibling's first-child chain are made accessible too.
        /// </summary>
        public void IncrementCompletion(Guid? itemId)
        {
            if (itemId != null)
            {
                TreeItem item = GetItemById(RootContent, (Guid) itemId);

                while (item != null)
                {
                    item.CompletedUnits++;

                    if (item.ParentId == null)
                    {
                        // The root has no parent, so it is counted but no sibling unlocking is
                        // tried.
                        break;
                    }

                    var parentNode = GetItemById(RootContent, (Guid)item.ParentId);

                    // Example: an item with NumUnits 3 moving from CompletedUnits 2 to 3 passes
                    // this check and starts the unlocking below.
                    if (item.CompletedUnits >= item.NumUnits)
                    {
                        for (int i = 0; i < parentNode.Children.Count(); i++)
                        {
                            if (parentNode.Children[i].Id == item.Id)
                            {
                                TreeItem child = parentNode.Children[i];

                                // Descends through first children only, stopping at the first
                                // level whose CompletedUnits is still below its NumUnits; each
                                // child stepped into is marked Accessible.
                                while (child.Children.Count() > 0)
                                {
                                    if (child.CompletedUnits < child.NumUnits)
                                    {
                                        break;
                                    }

                                    child = child.Children[0];
                                    child.Accessible = true;
                                }

                                // The last sibling has no next sibling to unlock, so it is
                                // excluded.
                                if (i != parentNode.Children.Count() - 1 &&
                                    item.CompletedUnits >= item.TotalUnits)
                                {
                                    parentNode.Children[i + 1].Accessible = true;

                                    child = parentNode.Children[i + 1];

                                    while (child.Children.Count() > 0)
                                    {
                                        if (child.CompletedUnits < child.NumUnits)
                                        {
                                            break;
                                        }

                                        child = child.Children[0];
                                        child.Accessible = true;
                                    }
                                }

                                // The item was found among its siblings; no further siblings need
                                // checking.
                                break;
                            }
                        }
                    }

                    item = parentNode;
                }
            }

            // Runs even when itemId is null, so a call always re-renders.
            StateHasChanged();
        }

        /// <summary>
        /// Reloads an item's children from scratch, like SyncEvent, and notifies StateService of
        /// the tree change both after clearing and after reloading. Menu items are always rebuilt
        /// with the non-root flag.
        /// </summary>
        public async Task RunSync(Guid? itemId)
        {
            if (itemId != null)
            {
                TreeItem item = GetItemById(RootContent, (Guid) itemId);

                if (item != null)
                {
                    while (item.Children.Count() > 0)
                    {
                        DeleteItemByContentId(RootContent, (Guid)item.Children[0].Id, null);
                    }

                    item.Children.Clear();

                    item.LoadMenuItems(item, false);

                    StateService.UpdateTreeState();

                    item.DataLoaded = false;
                    item.ChildrenLoaded = false;

                    await item.LoadChildren();

                    StateService.UpdateTreeState();
                }
            }
        }

        /// <summary>
        /// Keeps one selection across the tree. The new SelectedId comes from the item's Selected
        /// flag, and the previously selected item, if still loaded, has its flag turned off.
        /// </summary>
        private async Task SelectEvent(TreeItem item)
        {
            Guid? currentSelected = SelectedId;

            if (item.Selected == true)
            {
                SelectedId = item.Id;
            }
            else
            {
                SelectedId = null;
            }

            // de-select current item if it's loaded
            if (currentSelected != null)
            {
                TreeItem currentSelectedItem = GetItemById(RootContent, (Guid) currentSelected);

                if (currentSelectedItem != null)
                {
                    currentSelectedItem.Selected = false;
                }
            }

            // Completes synchronously; the method has no real asynchronous work.
            await Task.FromResult<object>(null);
        }

        /// <summary>
        /// No render is requested here; the Error flag takes effect in BuildRenderTree on the next
        /// render.
        /// </summary>
        public void SetErrorState()
        {
            Error = true;
        }

        /// <summary>
        /// Goes through the CurrentPageId setter, so a null argument leaves the stored page
        /// unchanged.
        /// </summary>
        public void SetCurrentPageId(Guid? pageId)
        {
            CurrentPageId = pageId;
        }

        public void ClearErrorState()
        {
            Error = false;
        }

        /// <summary>
        /// Affects only roots built after this call; an existing RootContent keeps the values it
        /// was created with.
        /// </summary>
        public void SetPreviewMode(bool previewMode)
        {
            PreviewMode = previewMode;
        }

        public void SetUnpublished(bool unpublished)
        {
            Unpublished = unpublished;
        }

        /// <summary>
        /// Only items already loaded in the tree can be relabelled, and no re-render is requested.
        /// </summary>
        public void SetBranchLabel(Guid id, string label)
        {
            TreeItem branch = GetItemById(RootContent, id);

            if (branch != null)
            {
                branch.Label = label;
            }
        }

        /// <summary>
        /// Adds the branch and all of its loaded descendants in depth-first pre-order.
        /// </summary>
        public void GetAllBranchIds(TreeItem branch, List<Guid> treeItemsToRemove)
        {
            treeItemsToRemove.Add((Guid)branch.Id);

            foreach (TreeItem leaf in branch.Children)
            {
                GetAllBranchIds(leaf, treeItemsToRemove);
            }
        }

        /// <summary>
        /// Removes the subtree whose id is contentId from the list that holds it and evicts every
        /// id in that subtree from the StateService cache. The top-level call passes null for
        /// parentBranch, so the root itself is never removed.
        /// </summary>
        public bool DeleteItemByContentId(TreeItem branch, Guid contentId, List<TreeItem> parentBranch)
        {
            List<Guid> treeItemsToRemove = new List<Guid>();

            bool deleted = false;

            if (branch.Id == contentId)
            {
                if (parentBranch != null)
                {
                    GetAllBranchIds(branch, treeItemsToRemove);

                    foreach (Guid id in treeItemsToRemove)
                    {
                        StateService.CacheRemove(id.ToString());
                    }

                    parentBranch.Remove(branch);

                    deleted = true;
                }
            }
            else
            {
                foreach (TreeItem item in branch.Children)
                {
                    // Passes this branch's Children as the list to remove from when the match is a
                    // direct child.
                    deleted = DeleteItemByContentId(item, contentId, branch.Children);

                    if (deleted == true)
                    {
                        // The list being enumerated may have just lost an element, so the loop
                        // must stop here; moving the enumerator on after a removal would throw.
                        break;
                    }
                }
            }

            return deleted;
        }

        /// <summary>
        /// Draws a circular progress ring as SVG. PercentComplete is a fraction from 0 to 1, since
        /// (x * 100) / 100 is just x. With the default size of 1.4rem, the stroke is about
        /// 0.156rem, the radius about 0.544rem and the circumference about 3.42rem. At 0.25
        /// complete, the dash offset is 3.42 - 0.855, about 2.57rem, leaving a quarter of the ring
        /// drawn.
        /// </summary>
        public MarkupString GetPie(double PercentComplete, double pieRemSize = 0)
        {
            double radiusRem = (pieRemSize <= 0) ? 1.4 : pieRemSize;
            double strokeRem = radiusRem / 9;
            double normalRadiusRem = (radiusRem / 2) - strokeRem;
            double pieCircumferenceRem = (normalRadiusRem * 2 * Math.PI);

            // Invariant formatting keeps a dot as the decimal separator in the CSS values whatever
            // the current culture.
            var mySvgDashArray = FormattableString.Invariant($"{pieCircumferenceRem}rem {pieCircumferenceRem}rem");
            var mySvgDashoffset = pieCircumferenceRem - (((PercentComplete * 100) / 100) * pieCircumferenceRem);

            // Both circles are rotated -90 degrees so progress starts at the top; the first circle
            // is the faint full track and the second is the dashed progress arc.
            return new MarkupString(
                FormattableString.Invariant($@"<svg class=""progress-ring"" style=""width: {radiusRem}rem; height: {radiusRem}rem;"">
                      <circle class=""progress-ring__inner-circle"" style=""transform: rotate(-90deg); transform-origin: 50% 50%; fill: transparent; stroke: rgba(0, 0, 0, 0.08); stroke-width: {strokeRem}rem;"" r=""{normalRadiusRem}rem"" cx=""{radiusRem/2}rem"" cy=""{radiusRem/2}rem""/>
                      <circle class=""progress-ring__circle"" style=""transition: 0.35s stroke-dashoffset; transform: rotate(-90deg); transform-origin: 50% 50%; fill: transparent; stroke: var(--sf-color-progressring); stroke-dasharray: {mySvgDashArray}; stroke-dashoffset: {mySvgDashoffset}rem; stroke-width: {strokeRem}rem;"" r=""{normalRadiusRem}rem"" cx=""{radiusRem/2}rem"" cy=""{radiusRem/2}rem""/>
                </svg>")
            );
        }

        /// <summary>
        /// Chooses the status icon, which is empty in editing mode and for items with no progress.
        /// A selected item gets a plain check when it is not a course and has units, otherwise a
        /// circled check. A finished item (PercentComplete exactly 1) gets the reverse pairing. Any
        /// other positive progress gets the pie.
        /// </summary>
        public MarkupString GetCompletionIcon(TreeItem Branch, double pieRemSize = 0)
        {
            MarkupString icon = new MarkupString("");

            if (EditingMode == false)
            {
                if (Branch.Selected == true)
                {
                    if (Branch.ContentType != typeof(Course) && Branch.HasUnits == true)
                    {
                        icon = new MarkupString("<span><i class=\"fas fa-check fa-fw icon\"></i></span>");
                    }
                    else
                    {
                        icon = new MarkupString("<span><i class=\"fas fa-check-circle fa-fw icon\"></i></span>");
                    }
                }
                else if (Branch.PercentComplete == 1)
                {
                    if (Branch.ContentType == typeof(Course) || Branch.HasUnits == false)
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
            
            return icon;
        }

        /// <summary>
        /// Courses and lessons get fixed icons, with lessons split on whether they have units;
        /// every other type uses its own IconClass.
        /// </summary>
        public MarkupString GetIcon(TreeItem Branch)
        {
            if (Branch.ContentType == typeof(Course))
            {
                return new MarkupString("<span><i class=\"fal fa-user-graduate fa-fw icon\"></i></span>");
            }
            else if (Branch.ContentType == typeof(Lesson))
            {
                if (Branch.HasUnits == true)
                {
                    return new MarkupString("<span><i class=\"fal fa-poll-h fa-fw icon\"></i></span>");
                }
                else
                {
                    return new MarkupString("<span><i class=\"fal fa-square fa-fw icon\"></i></span>");
                }
            }
            else
            {
                return new MarkupString("<span><i class=\"" + Branch.IconClass + " fa-fw icon\"></i></span>");
            }
        }

        /// <summary>
        /// Like GetItemById, but it first waits for a node that is null, or not the target and
        /// without loaded children. Starting at 15 and subtracting 100 after each 100 ms delay, the
        /// counter reaches -85 after the first delay, so at most one delay happens per node before
        /// the search goes on.
        /// </summary>
        public async Task<TreeItem> GetItemByIdAsync(TreeItem branch, Guid id)
        {
            int timeToWait = 15;

            while (branch == null ||
                  (branch.Id != id && branch.ChildrenLoaded == false))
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
                else
                {
                    TreeItem item = null;

                    foreach (TreeItem node in branch.Children)
                    {
                        item = await GetItemByIdAsync(node, id);

                        if (item != null)
                        {
                            break;
                        }
                    }

                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search over loaded children that returns the first node with the given id.
        /// It returns null for a null branch or when no loaded node matches.
        /// </summary>
        public TreeItem GetItemById(TreeItem branch, Guid id)
        {
            if (branch != null)
            {
                if (branch.Id == id)
                {
                    return branch;
                }
                else
                {
                    TreeItem item = null;

                    foreach (TreeItem node in branch.Children)
                    {
                        item = GetItemById(node, id);

                        if (item != null)
                        {
                            break;
                        }
                    }

                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Clearing RootContent makes LoadContent's rebuild condition hold, and force also bypasses
        /// any cached copy in StateService.
        /// </summary>
        public async Task Reload()
        {
            RootContent = null;

            await LoadContent(force: true);

            StateHasChanged();
        }

        /// <summary>
        /// Builds a new root TreeItem when forced, when there is no root yet, or when RootContentId
        /// differs from the current root's id; otherwise the existing tree is kept.
        /// </summary>
        public async Task LoadContent(bool force = false)
        {
            if (RootContentId != null && busy == false)
            {
                busy = true;

                if (force == true || RootContent == null || RootContent.Id.ToString() != RootContentId)
                {
                    // Returns without building anything when StateService yields no content item.
                    EditableContent viewModel = (await StateService.Get<EditableContent>(RootContentId, 0, Unpublished, force))?.ContentItem;

                    if (viewModel != null)
                    {
                        // The URL rules apply in order, and later ones win. The content's own Url,
                        // or a generated view URL when it has none, gets "/preview" added in
                        // preview mode. Editing mode replaces it with the edit URL, and move mode
                        // blanks it. Editing and preview together give the edit URL.
                        string altUrl = viewModel.Url.HasValue() == false ? ClientRouteService.ViewUrl(viewModel.Id.Value) : viewModel.Url;

                        if (PreviewMode == true)
                        {
                            altUrl += "/preview";
                        }

                        if (EditingMode == true)
                        {
                            altUrl = ClientRouteService.EditUrl(viewModel.Id.Value);
                        }

                        if (MoveMode == true)
                        {
                            altUrl = "";
                        }

                        // Unit totals come only from course content; any other type starts at
                        // zero.
                        CourseContent courseViewModel = viewModel as CourseContent;

                        RootContent = new TreeItem(DataService, StateService, ClientRouteService, APIRouteService)
                        {
                            Id = viewModel.Id,
                            CourseId = viewModel.Id,
                            Label = viewModel.Name,
                            Depth = 1,
                            SortOrder = viewModel.SortOrder,
                            EditingMode = EditingMode,
                            MoveMode = MoveMode,
                            MovingId = MovingId,
                            MovingFromId = MovingFromId,
                            PreviewMode = PreviewMode,
                            Unpublished = Unpublished,
                            HasChildren = DataService.EntityHasChildren(viewModel),
                            ContentType = viewModel.GetType(),
                            TotalUnits = (courseViewModel != null) ? courseViewModel.TotalUnits : 0,
                            CompletedUnits = (courseViewModel != null) ? courseViewModel.CompletedUnits : 0,
                            Accessible = true,
                            Url = altUrl
                        };

                        // The root is built as depth 1 and always Accessible, then its menu items
                        // are loaded with the root flag set.
                        RootContent.LoadMenuItems(RootContent, true);
                    }
                }

                busy = false;
            }
        }

        /// <summary>
        /// A fresh id for each component instance, used as the pin icon's DOM id and passed to the
        /// JavaScript pin helper so it can find that element.
        /// </summary>
        public Guid? PinId { get; set; } = Guid.NewGuid();

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Runs on every parameter update, but without force, so the root is rebuilt only when
            // it is missing or the root id has changed.
            await LoadContent(force: false);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Defaults the current page to the root when no page is stored yet.
            if (RootContentId.IsGuid() == true)
            {
                if (CurrentPageId == null)
                {
                    CurrentPageId = Guid.Parse(RootContentId);
                }
            }
        }

        /// <summary>
        /// Renders an outer tree container. Outside move mode, it holds a pin toggle and a "Course
        /// Library" row at depth 0. When RootContentId is a Guid, it adds an expanded children area
        /// holding the root TreeItemComponent, a spinner while the root is loading, or an error
        /// message.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "sf-treelist", true);

            if (MoveMode == false)
            {
                builder.OpenElement(2, "i");
                builder.AddAttribute(3, "id", PinId.ToString());
                // Solid versus light icon styles show whether the tree is pinned.
                builder.AddAttribute(4, "class", "tree-pin-widget " + (Pinned ? "fas" : "fal") + " fa-thumbtack");
                builder.AddAttribute(5, "onclick", "JsHelpers.pinTree('" + TreeLayoutId + "', '" + PinId.ToString() + "');");
                builder.AddAttribute(6, "title", "Keep navigation tree open");
                builder.CloseElement();
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "sf-treelist-item", true);
            builder.AddAttribute(9, "depth", "0");

            if (MoveMode == false)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "sf-row", true);
                builder.AddMarkupContent(12, "<div sf-icon-container class=\"hidden\"><span></span></div>\r\n                ");
                builder.AddMarkupContent(13, "<div sf-icon-container sf-icon><a><span><i class=\"fal fa-school fa-fw icon\"></i></span></a></div>\r\n            ");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "sf-label", true);
                builder.OpenElement(16, "a");
                builder.AddAttribute(17, "href", ClientRouteService.CourseListUrl());
                builder.AddContent(18, "Course Library");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (RootContentId.IsGuid() == true)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "sf-children", true);
                builder.AddAttribute(21, "class", "expanded");

                if (Error == false && RootContent != null)
                {
                    builder.OpenComponent<TreeItemComponent>(22);
                    builder.AddAttribute(23, "Branch", RootContent);
                    builder.AddAttribute(24, "CurrentPageId", CurrentPageId);
                    builder.AddAttribute(25, "TreeComponent", this);
                    builder.AddAttribute(26, "TreeLayoutId", TreeLayoutId);
                    // The parent's OnNavigate is wrapped so it is raised in this component's
                    // context.
                    builder.AddAttribute(27, "OnNavigate", EventCallback.Factory.Create<TreeItem>(this, OnNavigate));
                    builder.AddAttribute(28, "OnSelect", EventCallback.Factory.Create<TreeItem>(this, SelectEvent));
                    builder.AddAttribute(29, "OnSync", EventCallback.Factory.Create<TreeItem>(this, SyncEvent));
                    // Keeps a reference to the rendered root item component, replaced on each
                    // capture.
                    builder.AddComponentReferenceCapture(30, value => RootContentComponent = (TreeItemComponent) value);
                    builder.CloseComponent();
                }
                else if (Error == false)
                {
                    // Shown while RootContent is still null and no error has been set.
                    builder.AddMarkupContent(31, "<p><i class=\"fal fa-sync fa-spin fa-fw\"></i></p>");
                }

                if (Error == true)
                {
                    builder.AddMarkupContent(32, "<p><i class=\"fas fa-exclamation-triangle fa-fw\"></i> Could not load navigation</p>");
                }

                builder.CloseElement();
            }

            // The first close ends the depth-0 item div and the second ends the outer tree
            // container.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
