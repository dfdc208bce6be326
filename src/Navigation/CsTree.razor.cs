/*
 * Builds and drives a navigation tree for course content, rooted at RootContentId and turned into
 * a nested TreeItem model that is rendered through a single root CsTreeItem. LoadContent fetches
 * the root entity through StateService and wraps it in a TreeItem that copies this component's
 * mode flags (editing, move, select, preview, unpublished). From then on, the tree is changed in
 * place by recursive lookups, deletions, reloads and completion counting. The current page is kept
 * in StateService rather than in this component, so other views share it. Long-running helpers
 * such as ExpandToCurrentPage poll the tree while re-rendering, so that child components get the
 * chance to load and expand branches.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Extensions;
using Garmerio.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.Navigation
{
    /// <summary>
    /// Keeps one TreeItem hierarchy in RootContent. Events raised by CsTreeItem children (navigate,
    /// select, sync) come back here, and here they are resolved against that hierarchy.
    /// </summary>
    public class CsTree : ComponentBase
    {
        /// <summary>
        /// Each instance starts with a freshly generated Guid.
        /// </summary>
        public Guid? PinId { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Injected component
        /// </summary>
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Injected component
        /// </summary>
        [Inject]
        protected IStateService StateService { get; set; }
        /// <summary>
        /// Injected component
        /// </summary>
        [Inject]
        protected IDataService DataService { get; set; }
        /// <summary>
        /// Injected Service
        /// </summary>
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        /// <summary>
        /// Injected Service
        /// </summary>
        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }
        /// <summary>
        /// Injected Service
        /// </summary>
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        /// <summary>
        /// Public property id for this tree instance used for events
        /// </summary>
        [Parameter]
        public string TreeLayoutId { get; set; }
        /// <summary>
        /// Parameter id of root content to be loaded
        /// </summary>
        [Parameter]
        public string RootContentId { get; set; }
        /// <summary>
        /// Parameter: Tree will use StateService to load content if allowed by application
        /// </summary>
        [Parameter]
        public bool Pinned { get; set; }
        /// <summary>
        /// Parameter: Page selected for display in main view.  
        /// </summary>
        [Parameter]
        public Guid? CurrentPageId
        {
            // The value comes from StateService, using the admin slot in editing mode and the
            // public slot otherwise, so switching EditingMode also switches which stored page is
            // current.
            get
            {
                if (EditingMode)
                {
                    return StateService.CurrentAdminPageId;
                }
                else
                {
                    return StateService.CurrentPageId;
                }
            }
            // A null assignment is ignored, so the current page cannot be cleared through this
            // property. A write happens only when the value differs from the one already stored.
            set
            {
                if (value != null)
                {
                    if (EditingMode)
                    {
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
        /// Parameter: Tree is in preview mode. Will only show pages marked as AvailableToPreview
        /// </summary>
        [Parameter]
        public bool PreviewMode { get; set; }
        [Parameter]
        public bool ShowMenuItems { get; set; }
        /// <summary>
        /// Parameter: Tree can show Unpublished content
        /// </summary>
        [Parameter]
        public bool Unpublished { get; set; }
        /// <summary>
        /// Parameter: Tree is in editing mode. Content can be modified and moved. 
        /// </summary>
        [Parameter]
        public bool EditingMode { get; set; }
        /// <summary>
        /// Parameter: Tree is in moving mode and will render navigation items as a box to drop other items
        /// </summary>
        [Parameter]
        public bool MoveMode { get; set; }
        /// <summary>
        /// Parameter: Id of content being moved. In moving mode, children cannot be dropped in this item. 
        /// </summary>
        [Parameter]
        public string MovingId { get; set; }
        /// <summary>
        /// Parameter: Id of the parent of content being moved. In moving mode, items cannot be moved to this parent.
        /// </summary>
        [Parameter]
        public string MovingFromId { get; set; }
        /// <summary>
        /// Parameter: Tree is in selecting mode and will render items with a select button for contenttypes. 
        /// </summary>
        [Parameter]
        public bool SelectMode { get; set; }
        /// <summary>
        /// Pre-selected items used in other applications to pass current state selected items
        /// </summary>
        [Parameter]
        public List<DataEntity> PreSelectedItems { get; set; }
        [Parameter]
        /// <summary>
        /// How does tree decide which items are selectable
        /// </summary>
        public Type SelectType { get; set; }
        /// <summary>
        /// Parameter: Tree is in error state and no menu will be rendered
        /// </summary>
        [Parameter]
        public bool Error { get; set; } = false;
        /// <summary>
        /// Parameter: Event is fired when navigated
        /// </summary>
        [Parameter]
        public EventCallback<TreeItem> OnNavigate { get; set; }
        /// <summary>
        /// Parameter: Event is fired when tree item is selected via Select or Move Mode
        /// </summary>
        [Parameter]
        public EventCallback<DataEntity> OnSelect { get; set; }
        /// <summary>
        /// Parameter: Event is fired when tree is loaded
        /// </summary>
        [Parameter]
        public EventCallback Loaded { get; set; }
        /// <summary>
        /// Parameter: Reference to an itemn created in code. For example when a container is selected in admin, it is placed here so it can be rendered
        /// </summary>
        public TreeItem RootContent { get; set; }

        /// <summary>
        /// Assigned by the component reference capture in BuildRenderTree. It is therefore null
        /// until the root CsTreeItem has rendered at least once.
        /// </summary>
        public CsTreeItem RootContentComponent { get; set; }
        public CsTreeItem CompletedContentComponent { get; set; }


        /// <summary>
        /// Id of selected Item in SelectMode
        /// </summary>
        public Guid? SelectedId { get; set; }
        /// <summary>
        /// The root course if this is a course tree
        /// </summary>
        /// 
        public Course Course
        {
            // Returns the root content only when it is a Course. Otherwise, including when nothing
            // is loaded, it returns null.
            get
            {
                if (RootContent != null && RootContent.Content is Course)
                {
                    return (Course)RootContent.Content;
                }
                return null;
            }
        }
        /// <summary>
        /// Have students completed the course
        /// </summary>
        /// 
        public bool Completed
        {
            get
            {
                // True only for a Member whose root item has CompletedUnits at or above
                // TotalUnits. A loaded root with zero total units therefore counts as completed
                // for a member.
                return (bool)(StateService.CurrentUser is Member && RootContent != null && RootContent.CompletedUnits >= RootContent.TotalUnits);
            }
        }
        /// <summary>
        /// Replaces the root content with the given entity without loading its children
        /// </summary>
        /// 

        public void SetNewRootContent(DataEntity content)
        {
            // The unit counts are read only when the entity is CourseContent, and they fall back
            // to 0 otherwise.
            CourseContent contentUnit = content as CourseContent;

            // Unlike LoadContent, this neither assigns Id or CourseId nor fetches anything.
            // HasChildren is false, so the new root renders as a leaf with an empty Url.
            // RootContentId is not changed, so a later LoadContent compares it with this item's Id
            // and may replace it.
            RootContent = new TreeItem(DataService, StateService, ClientRouteService, ClientRoutes, APIRouteService)
            {
                Label = content.GetName(),
                Content = content,
                Depth = 1,
                SortOrder = content.SortOrder,
                EditingMode = EditingMode,
                MoveMode = MoveMode,
                MovingId = MovingId,
                MovingFromId = MovingFromId,
                SelectMode = SelectMode,
                SelectType = SelectType,
                PreSelectedItems = PreSelectedItems,
                PreviewMode = PreviewMode,
                Unpublished = Unpublished,
                HasChildren = false,
                ContentType = content.GetType(),
                TotalUnits = (int)(contentUnit == null ? 0 : contentUnit.TotalUnits),
                CompletedUnits = (int)(contentUnit == null ? 0 : contentUnit.CompletedUnits),
                Accessible = true,
                Url = ""
            };
            StateHasChanged();
        }
        /// <summary>
        /// Loads without force. A reload therefore happens only if the new id differs from the
        /// loaded root's Id, and nothing happens if another load is already running.
        /// </summary>
        public async Task SetRootContentId(Guid id)
        {
            RootContentId = id.ToString();
            await LoadContent();
            StateHasChanged();
        }
        /// <summary>
        /// Polls the condition every 25 ms and calls StateHasChanged on each pass, so the UI and
        /// child components keep rendering while waiting. It stops when the condition turns false
        /// or the stopwatch passes the ms limit, whichever comes first.
        /// </summary>
        private async Task WaitWhile(Func<Task<bool>> condition = null, int ms = 10000)
        {
            StopWatch sw = new StopWatch();
            sw.Start();
            // The condition is evaluated before the time check, so it runs at least once even when
            // the limit is already reached.
            while (await condition.Invoke() && sw.GetTime<int>() < ms)
            {
                StateHasChanged();
                await Task.Delay(25);
            }
            sw.Stop();
        }

        /// <summary>
        /// Only re-renders. Tree data and mode flags stay as they are.
        /// </summary>
        public void Refresh()
        {
            StateHasChanged();
        }
        /// <summary>
        /// Guards LoadContent against overlapping runs. A call made while it is set returns at once
        /// and is not queued.
        /// </summary>
        private bool busy = false;
        /// <summary>
        /// Returns a list of tree items from root to current page
        /// </summary>
        /// 
        public List<TreeItem> GetCurrentPath()
        {

            // Walks from the current page up through ParentId links, with each step searching the
            // whole tree from the root. For example, with root R, child A and page B, the items
            // are prepended as B, then A, then R, giving [R, A, B]. The walk stops at an item with
            // no ParentId, or at a parent id that is not in the loaded tree.
            if (CurrentPageId != null && RootContent != null)
            {
                List<TreeItem> path = new List<TreeItem>();
                TreeItem currentItem = GetItemById(RootContent, (Guid)CurrentPageId);
                while (currentItem != null)
                {
                    // Prepend keeps the list ordered from root to page even though the walk goes
                    // upward.
                    path = path.Prepend(currentItem).ToList();
                    if (currentItem.ParentId != null)
                    {
                        currentItem = GetItemById(RootContent, (Guid)currentItem.ParentId);
                    }
                    else
                    {
                        currentItem = null;
                    }
                }
                return path;
            }
            return new List<TreeItem>();
        }
        /// <summary>
        /// Will await and then trigger expansion of current page to be seen in tree
        /// </summary>
        /// 
        public async Task ExpandToCurrentPage()
        {
            // Expand current branch
            if (CurrentPageId != null)
            {

                // Wait for tree to load before continuing in case of page load
                if (RootContent == null)
                {
                    // Gives a page that is still loading up to the 10000 limit to produce a root
                    // item. If none appears, the method ends without expanding anything.
                    await WaitWhile(async () =>
                    {
                        return await Task.FromResult(RootContent == null);
                    }, 10000);
                }

                if (RootContent != null)
                {
                    // When the current page is the root itself, there is no lineage to fetch, and
                    // the else branch only waits for the root to be expanded.
                    if (RootContent.Id != CurrentPageId)
                    {
                        TreeItem currentBranch = GetItemById(RootContent, (Guid)CurrentPageId);
                        // The lineage is fetched only when the page is not yet in the loaded tree
                        // or its branch is collapsed.
                        if (currentBranch == null || !currentBranch.Expanded)
                        {
                            // Asks the API for the chain of entities between the root and the
                            // current page. The items are handled in the order the response lists
                            // them.
                            APIResponse response = await DataService.GetAsync(APIRouteService.LineageUrl(CurrentPageId, RootContentId));
                            if (response.Status.Code == 200)
                            {
                                List<DataEntity> lineage = (List<DataEntity>)response.Result;
                                foreach (DataEntity item in lineage)
                                {
                                    TreeItem branch = GetItemById(RootContent, (Guid)item.Id);
                                    // Each lineage item may not exist in the tree until its
                                    // parent's children load, so this polls, re-rendering as it
                                    // goes, until the item appears or the wait limit passes.
                                    await WaitWhile(async () =>
                                    {
                                        branch = GetItemById(RootContent, (Guid)item.Id);
                                        return await Task.FromResult(branch == null);
                                    }, 10000);
                                    if (branch != null)
                                    {
                                        // Making each ancestor the current page in turn means it
                                        // is passed down as CurrentPageId on the next render.
                                        CurrentPageId = item.Id;
                                        // Waits until the branch reports Expanded. This component
                                        // never sets that flag, so the wait ends either through
                                        // the child components or through the time limit.
                                        await WaitWhile(async () =>
                                        {
                                            return await Task.FromResult(!branch.Expanded);
                                        }, 10000);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the root is the current page, only its expansion is awaited.
                        await WaitWhile(async () =>
                        {
                            return await Task.FromResult(!RootContent.Expanded);
                        }, 10000);
                    }


                }
            }
        }
        /// <summary>
        /// Handles OnSync from a tree item: it drops the item's whole subtree, reloads its children
        /// from scratch, and rebuilds its menu items. The root flag passed to LoadMenuItems is
        /// decided by comparing ids with RootContent.
        /// </summary>
        private async Task SyncEvent(TreeItem item) {

            //Delete Old Children
            while (item.Children.Count > 0)
            {
                // Each call removes Children[0] from this item's list and clears the cache entries
                // of its subtree, so the loop runs until the list is empty.
                DeleteItemByContentId(RootContent, (Guid)item.Children[0].Id, null);
            }
            // Clearing the flags below makes LoadChildren fetch again instead of reusing the
            // earlier result.
            item.Children.Clear();
            //Reset Data
            item.DataLoaded = false;
            item.ChildrenLoaded = false;
            // The children have to be loaded before menu items are rebuilt, since the menu is
            // built from the refreshed item.
            await item.LoadChildren();

            item.LoadMenuItems(item, item.Id == RootContent.Id);
            StateHasChanged();
        }
        /// <summary>
        /// Will complete any work in a parents children and any parents with no work
        /// </summary>
        /// <param name="itemId"></param>
        ///
        
        public async Task IncrementCompletion(Guid? itemId) {
            // A null id skips all counting, although the tree is still re-rendered at the end.
            if (itemId != null)
            {
                TreeItem item = GetItemById(RootContent, (Guid)itemId);
                while (item != null)
                {

                    //Clear Course Cache if First item
                    if (item.Content is Course && item.CompletedUnits == 0)
                    {
                        await DataService.CachePurge("courseContent");
                    }
                    // Each level on the way up, from the item to the root, gets one more completed
                    // unit. The same increment is therefore reflected in every ancestor's count.
                    item.CompletedUnits += 1;

                    // Once a course reaches its NumUnits, the cached course content is purged and
                    // fresh progress is fetched. On a 200 response, the child holding
                    // CourseCompletionContent becomes accessible.
                    if (item.Content is Course course && item.CompletedUnits >= item.NumUnits)
                    {
                        await DataService.CachePurge("courseContent");
                        APIResponse response = await DataService.GetAsync(APIRouteService.CourseProgress((Guid)item.Content.Id), null, 99, false);
                        if (response.Status.Code == 200)
                        {
                            course.CourseProgress = (CourseProgress)response.Result;
                            // Unlock completion page
                            TreeItem completionItem = item.Children.FirstOrDefault(c => c.Content is CourseCompletionContent);
                            if (completionItem != null)
                            {
                                completionItem.Accessible = true;
                            }
                        }
                    }
                    // An item without a parent is the top of the tree, so the upward walk ends
                    // here.
                    if (item.ParentId == null)
                    {
                        break;
                    }
                    // The parent is looked up by id through a full search from the root.
                    TreeItem parent = GetItemById(RootContent, (Guid)item.ParentId);


                    // Unlocking happens only when this item has reached its NumUnits. Otherwise
                    // the loop just moves up to the parent.
                    if (item.CompletedUnits >= item.NumUnits)
                    {
                        for (int i = 0; i < parent.Children.Count; i++)
                        {
                            if (parent.Children[i].Id == item.Id)
                            {
                                // Check previous levels for locked items
                                TreeItem checkItem = parent.Children[i];
                                // Descends through first children, making each accessible, as long
                                // as the level being left has reached its NumUnits. The descent
                                // stops at the first incomplete level or at a leaf.
                                while (checkItem.Children.Count > 0)
                                {
                                    if (checkItem.CompletedUnits < checkItem.NumUnits)
                                    {
                                        break;
                                    }
                                    checkItem = checkItem.Children[0];
                                    checkItem.Accessible = true;
                                }

                                // The next sibling stays locked when this item is the last child,
                                // or when its CompletedUnits is still below TotalUnits, which is a
                                // separate, stricter check than NumUnits.
                                if (i == parent.Children.Count - 1 || item.CompletedUnits < item.TotalUnits)
                                {
                                    break;
                                }
                                // Unlock Next Sibling
                                parent.Children[i + 1].Accessible = true;
                                // Runs the same first-child descent inside the newly unlocked
                                // sibling, so nested items without remaining work become
                                // accessible too.
                                checkItem = parent.Children[i + 1];
                                // Check inside structure for sectionquizzes that don't have any units to run a potential completion event
                                while (checkItem.Children.Count > 0)
                                {
                                    if (checkItem.CompletedUnits < checkItem.NumUnits)
                                    {
                                        break;
                                    }
                                    checkItem = checkItem.Children[0];
                                    checkItem.Accessible = true;
                                }
                                break;

                            }
                        }
                    }


                    // Continues the walk with the parent, which then receives its own increment on
                    // the next pass.
                    item = parent;

                }
            }
            StateHasChanged();
        }
        /// <summary>
        /// Call this after an update to a tree event that warrants resync. Will reload all ancestor branches of tree.
        /// </summary>
        /// <param name="itemId"></param>
        public async Task RunSync(Guid? itemId)
        {
            // Unlike SyncEvent, an unknown or null id does nothing here, and the outcome is
            // reported through StateService.UpdateTreeState rather than a local re-render.
            if (itemId != null)
            {
                TreeItem item = GetItemById(RootContent, (Guid)itemId);
                if (item != null)
                {
                    // Delete all Children
                    while (item.Children.Count > 0)
                    {
                        // Removing Children[0] repeatedly empties the list and clears each removed
                        // subtree's cache entries.
                        DeleteItemByContentId(RootContent, (Guid)item.Children[0].Id, null);
                    }
                    item.Children.Clear();

                    // The tree state is announced once after the old children are removed and
                    // again after the new ones load, so listeners see both the emptied and the
                    // refreshed branch.
                    StateService.UpdateTreeState();

                    // Reset Data
                    item.DataLoaded = false;
                    item.ChildrenLoaded = false;
                    // Resetting DataLoaded and ChildrenLoaded beforehand makes this a fresh load,
                    // not a reuse.
                    await item.LoadChildren();

                    // Here the root is recognised by a missing ParentId, not by comparing ids with
                    // RootContent.
                    item.LoadMenuItems(item, item.ParentId == null);
                    StateService.UpdateTreeState();
                }
            }

        }

        private async Task SelectEvent(TreeItem item)
        {
            // Remembered so that the previously selected item can be unmarked after the new
            // selection is recorded.
            Guid? oldSelected = SelectedId;

            if (item.Selected)
            {
                SelectedId = item.Id;
            }
            else
            {
                SelectedId = null;
            }
            // Clears the Selected flag of the item selected before. At most one item stays marked
            // through this path.
            if (oldSelected != null)
            {
                TreeItem oldItem = GetItemById(RootContent, (Guid)oldSelected);
                oldItem.Selected = false;
            }
            StateHasChanged();
            // Passes the content of the newly selected item, or null when the selection was
            // cleared.
            await OnSelect.InvokeAsync(SelectedId != null ? item.Content : null);
        }
        /// <summary>
        /// Allows this component to be in error state, shows user nothing but error message
        /// </summary>
        public void SetErrorState()
        {
            // Only sets the flag. The error markup appears on the next render.
            Error = true;
        }
        /// <summary>
        /// Tells AdminTree to highlight a different ID, used when switching tabs
        /// </summary>
        /// <param name="pageId"></param>
        public void SetCurrentPageId(Guid? pageId)
        {
            // Goes through the CurrentPageId setter, so a null pageId leaves the current page
            // unchanged.
            CurrentPageId = pageId;
        }
        /// <summary>
        /// Allows this component to be out of error state, tells it to reload it's state
        /// </summary>
        public void ClearErrorState()
        {
            Error = false;
        }
        /// <summary>
        /// Sets a flag to run in Preview Mode - can come from tree item value
        /// </summary>
        /// <param name="previewMode"></param>
        public void SetPreviewMode(bool previewMode)
        {
            // Only the component flag changes. Items already built keep the PreviewMode they
            // copied when created, and a later parameter set from the parent can overwrite this
            // value.
            PreviewMode = previewMode;
        }
        /// <summary>
        /// Sets a flag to run in unpublished Mode - can come from tree item value
        /// </summary>
        /// <param name="unpublished"></param>
        public void SetUnpublished(bool unpublished)
        {
            // Only affects loads that happen after this call. Existing tree items keep their own
            // Unpublished value.
            Unpublished = unpublished;
        }
        /// <summary>
        /// Sets a branch's label - useful for saving without having to re-render the entire branch
        /// </summary>
        /// <param name="id">
        /// Content item to make updates to</param> 
        /// <param name="label">
        /// New label for entity</param>
        public void SetBranchLabel(Guid id, string label)
        {
            TreeItem branch = GetItemById(RootContent, id);
            if (branch != null)
            {
                // The label changes without a re-render, so it shows at the next render.
                branch.Label = label;
            }
        }
        /// <summary>
        /// Sets a branch's contents - useful for saving without having to re-render the entire branch
        /// </summary>
        /// <param name="id">
        /// Content item to make updates to</param>
        /// <param name="content">
        /// New descendant of Content for the tree item
        /// </param>
        public void SetBranchContent(Guid id, DataEntity content)
        {
            TreeItem branch = GetItemById(RootContent, id);
            if (branch != null)
            {
                // The content is replaced on the existing item, and the re-render keeps the
                // children already loaded.
                branch.Content = content;
                StateHasChanged();
            }
        }
        /// <summary>
        /// Recursive function to collect all the ids of children and this branch
        /// </summary>
        /// <param name="branch">
        /// Tree item (branch) to check
        /// </param>
        public void GetAllBranchIds(TreeItem branch, List<Guid> treeItemsToRemove)
        {
            // Pre-order walk: the branch id comes first, then each subtree in child order. The ids
            // are appended to the caller's list, which is not cleared first.
            treeItemsToRemove.Add((Guid)branch.Id);
            foreach (TreeItem subBranch in branch.Children)
            {
                GetAllBranchIds(subBranch, treeItemsToRemove);
            }
        }
        /// <summary>
        /// Deletes a branch in the entire tree - Useful for after an update, reorder, or move without resync
        /// </summary>
        /// <param name="branch">
        /// Current branch being checked - pass in "RootContent" this is for internal recursive calls
        /// </param>
        /// <param name="contentId">
        /// Content item to remove
        /// </param>
        /// <param name="parentBranch">
        /// Parent branch of current branch being checked. It is required to remove menu items from recursive calls.
        /// </param>
        public bool DeleteItemByContentId(TreeItem branch, Guid contentId, List<TreeItem> parentBranch)
        {
            List<Guid> treeItemsToRemove = new List<Guid>();
            bool removed = false;
            // Matching the root itself removes nothing, because no parent list is given at the top
            // level, and the method returns false.
            if (branch.Id == contentId)
            {
                // Before unlinking, the cache entries for the branch and every descendant are
                // removed from StateService by id.
                if (parentBranch != null)
                {
                    GetAllBranchIds(branch, treeItemsToRemove);
                    foreach (Guid id in treeItemsToRemove)
                    {
                        StateService.CacheRemove(id.ToString());
                    }
                    
                    // The branch is removed from the list the caller is enumerating. This is why
                    // the caller stops its loop as soon as removed is true.
                    parentBranch.Remove(branch);
                    removed = true;
                }
            }
            else
            {
                foreach (TreeItem subBranch in branch.Children)
                {
                    // The recursion passes the current children list, so a match one level down
                    // can unlink itself from it.
                    removed = DeleteItemByContentId(subBranch, contentId, branch.Children);
                    if (removed)
                    {
                        // Stops at the first removal, so only one matching branch is deleted, and
                        // the enumeration of the changed list is never resumed.
                        break;
                    }
                }
            }
            return removed;
        }
        public static MarkupString GetPie(double PercentComplete, double pieRemSize = 0d, bool invert = false)
        {
            double pieSize;
            // A size of zero or less falls back to 1.4 rem. From that, the stroke is a seventh of
            // the size and the radius is half the size minus the stroke, so 1.4 gives a stroke of
            // 0.2 and a radius of 0.5.
            pieSize = pieRemSize <= 0 ? 1.4d : pieRemSize;
            double strokeWidth = pieSize / 7;
            double radius = (pieSize / 2) - strokeWidth;
            // With a radius of 0.5, the circumference is about 3.1416 rem, and it sets both the
            // dash and the gap length.
            double circumference = radius * 2 * Math.PI;
            double halfPie = pieSize / 2;

            string pieCompletedAmount = FormattableString.Invariant($"{circumference}rem {circumference}rem");
            // PercentComplete is a fraction where 1 means complete. For 0.25 with the default
            // size, the offset is 3.1416 - 0.785 ≈ 2.356 rem, so a quarter of the ring shows.
            double dashOffset = circumference - (PercentComplete * 100 / 100) * circumference;
            // Invariant formatting keeps decimal points as dots in the SVG whatever the current
            // culture. The -90° rotation starts the progress arc at the top, and invert switches
            // the track colour for dark backgrounds.
            string markup = FormattableString.Invariant($@"<svg class=""progress-ring"" style=""width: {pieSize}rem; height: {pieSize}rem;"">
                      <circle class=""progress-ring__inner-circle"" style=""transform: rotate(-90deg); transform-origin: 50% 50%; fill: transparent; stroke: {(!invert ? "rgba(0, 0, 0, 0.08)" : "rgba(255, 255, 255, 0.5)")}; stroke-width: {strokeWidth}rem;"" r=""{(radius)}rem"" cx=""{halfPie}rem"" cy=""{halfPie}rem""/>
                      <circle class=""progress-ring__circle"" style=""transition: 0.35s stroke-dashoffset; transform: rotate(-90deg); transform-origin: 50% 50%; fill: transparent; stroke: var(--cs-color-progressring); stroke-dasharray: {pieCompletedAmount}; stroke-dashoffset: {dashOffset}rem; stroke-width: {strokeWidth}rem;"" r=""{(radius)}rem"" cx=""{halfPie}rem"" cy=""{halfPie}rem""/>
                </svg>");
            return new MarkupString(markup);
        }
        /// <summary>
        /// Resets Selected on the given branch and all its descendants, starting from RootContent
        /// when no branch is given.
        /// </summary>
        public void ClearSelections(TreeItem branch = null)
        {
            if (branch == null)
            {
                branch = RootContent;
            }
            branch.Selected = false;
            foreach (TreeItem item in branch.Children)
            {
                ClearSelections(item);
            }
        }
        public MarkupString GetCompletionIcon(TreeItem Branch, double pieRemSize = 0d, bool invert = false)
        {
            MarkupString markup = new MarkupString("");
            // Editing mode never shows completion, so an empty markup is returned.
            if (!EditingMode)
            {
                // A check mark is shown for a selected item, or for one whose id is among the
                // pre-selected items, before the progress is looked at.
                if (Branch.Selected || (Branch.PreSelectedItems != null && Branch.PreSelectedItems.Any(i => i.Id == Branch.Id)))
                {
                    if (Branch.ContentType != typeof(Course) && Branch.HasUnits)
                    {
                        markup = new MarkupString("<span><i class=\"fas fa-check-circle fa-fw icon\"></i></span>");

                    }
                    else
                    {
                        markup = new MarkupString("<span><i class=\"fas fa-check-circle fa-fw icon\"></i></span>");

                    }
                }
                else if (Branch.PercentComplete == 1)
                {
                    if (Branch.ContentType != typeof(Course) && Branch.HasUnits)
                    {
                        markup = new MarkupString("<span><i class=\"fas fa-check-circle fa-fw icon\"></i></span>");

                    }
                    else
                    {
                        markup = new MarkupString("<span><i class=\"fas fa-check-circle fa-fw icon\"></i></span>");
                    }
                }
                else if (Branch.PercentComplete > 0)
                {
                    // Partial progress strictly between 0 and 1 is drawn as a ring. Zero progress
                    // returns empty markup.
                    markup = GetPie(Branch.PercentComplete, pieRemSize, invert);
                }
            }
            return markup;
        }
        public MarkupString GetIcon(TreeItem Branch)
        {
            // Courses, completion pages and lessons get fixed icons, and lessons differ by whether
            // they have units.
            if (Branch.ContentType == typeof(Course))
            {
                return new MarkupString("<span><i class=\"fal fa-user-graduate fa-fw icon\"></i></span>");
            }
            else if (Branch.ContentType == typeof(CourseCompletionContent))
            {
                return new MarkupString("<span><i class=\"fas fa-badge-check fa-fw icon\"></i></span>");
            }
            else if (Branch.ContentType == typeof(Lesson))
            {
                if (Branch.HasUnits)
                {
                    return new MarkupString("<span><i class=\"fal fa-poll-h fa-fw icon\"></i></span>");
                }
                else
                {
                    return new MarkupString("<span><i class=\"fal fa-square fa-fw icon\"></i></span>");
                }
            }
            // Any other content type uses the item's own IconClass with the shared fa-fw icon
            // classes.
            return new MarkupString("<span><i class=\"" + Branch.IconClass + " fa-fw icon\"></i></span>");
        }
        public async Task<TreeItem> GetItemByIdAsync(TreeItem branch, Guid id)
        {
            // Starts at 15 and subtracts 100 for each 100 ms delay. After one delay the value is
            // -85, so each level waits at most one interval for unloaded children before searching
            // them.
            int timeToWait = 15;
            // Waits only while the branch is missing, or is not the target and has not loaded its
            // children yet.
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
                TreeItem foundItem = null;
                foreach (TreeItem subBranch in branch.Children)
                {
                    // Depth-first search that returns the first match found in child order,
                    // applying the same wait at each level.
                    foundItem = await GetItemByIdAsync(subBranch, id);
                    if (foundItem != null)
                    {
                        break;
                    }
                }
                return foundItem;
            }
            return null;
        }
        /// <summary>
        /// Provides easy access to currently selected tree item - useful for blazor core/razor to do async / tasks based on this. 
        /// </summary>
        public TreeItem CurrentBranch
        {
            get
            {
                if (CurrentPageId == null)
                {
                    return null;
                }
                // Looked up on every access through a full search, so it reflects the latest tree
                // and current page.
                return GetItemById(RootContent, (Guid)CurrentPageId);
            }
        }
        /// <summary>
        /// Synchronous depth-first, pre-order search from the given branch. It returns the first
        /// item whose Id matches, or null when there is none or the branch is null.
        /// </summary>
        public TreeItem GetItemById(TreeItem branch, Guid id)
        {
            if (branch != null)
            {
                if (branch.Id == id)
                {
                    return branch;
                }
                TreeItem foundItem = null;
                foreach (TreeItem subBranch in branch.Children)
                {
                    foundItem = GetItemById(subBranch, id);
                    if (foundItem != null)
                    {
                        break;
                    }
                }
                return foundItem;
            }
            return null;
        }
        public async Task Reload()
        {
            // Clearing the root makes the spinner show on the next render. If another load is
            // already running, LoadContent returns at once and the root stays null.
            RootContent = null;
            await LoadContent(true);
            StateHasChanged();
        }
        /// <summary>
        /// Asynchronous task to check state and load content from either StateService cache or API - if previewmode/editingmode is toggled will attempt to reload. 
        /// </summary>
        public async Task LoadContent(bool force = false)
        {

            // Nothing loads without a RootContentId or while a load is in progress.
            if (RootContentId != null && !busy)
            {
                busy = true;
                //If a need to reload, load content
                if (force || RootContent == null || RootContent.Id.ToString() != RootContentId)
                {
                    // A forced load bypasses the StateService cache, and Unpublished decides
                    // whether unpublished content may be returned.
                    GetResult<EditableContent> result = await StateService.Get<EditableContent>(RootContentId, unpublished: Unpublished,useCache: !force);

                    EditableContent content = null;

                    if (result != null)
                    {
                        content = result.ContentItem;
                    }
                    if (content != null)
                    {
                        // The URL is chosen in order: the content's own Url or its view route,
                        // then a /preview suffix in preview mode. Editing mode then replaces it
                        // with the edit route, and move or select mode empties it.
                        string url = content.Url.HasValue() ? content.Url : ClientRoutes.ViewUrl((Guid)content.Id);
                        if (PreviewMode)
                        {
                            url += "/preview";
                        }
                        if (EditingMode)
                        {
                            url = ClientRoutes.EditUrl(content.Id.Value);
                        }

                        if (MoveMode || SelectMode)
                        {
                            url = "";
                        }
                        CourseContent unit = content as CourseContent;
                        // The new root copies every mode flag from this component, so items
                        // created from it carry the modes that were active at load time.
                        RootContent = new TreeItem(DataService, StateService, ClientRouteService, ClientRoutes, APIRouteService)
                        {
                            Id = content.Id,
                            CourseId = content.Id,
                            Label = content.Name,
                            Content = content,
                            Depth = 1,
                            SortOrder = content.SortOrder,
                            EditingMode = EditingMode,
                            MoveMode = MoveMode,
                            MovingId = MovingId,
                            MovingFromId = MovingFromId,
                            SelectMode = SelectMode,
                            SelectType = SelectType,
                            PreSelectedItems = PreSelectedItems,
                            PreviewMode = PreviewMode,
                            Unpublished = Unpublished,
                            HasChildren = true,
                            ContentType = content.GetType(),
                            TotalUnits = (int)(unit == null ? 0 : unit.TotalUnits),
                            CompletedUnits = (int)(unit == null ? 0 : unit.CompletedUnits),
                            Accessible = true,
                            Url = url
                        };
                        if (content is Course course)
                        {
                            // For a course with a linked completion entity, that entity is fetched
                            // again from the cache-free source as published content and stored
                            // back on the course.
                            if (course.CompletionContent.Entity != null && course.CompletionContent.Entity.Id != null)
                            {
                                GetResult<DataEntity> completionResult = await StateService.Get<DataEntity>(course.CompletionContent.Entity.Id.ToString(), unpublished: false, useCache: false);
                                course.CompletionContent.Entity = (CourseCompletionContent)completionResult.ContentItem;
                            }
                        }
                        // Only the editing view builds the root's menu items at load time.
                        if (EditingMode)
                        {
                            RootContent.LoadMenuItems(RootContent, true);
                        }
                        // Loaded fires only when content was found. A failed lookup leaves the
                        // previous RootContent in place and raises no event.
                        await Loaded.InvokeAsync();
                    }
                }
                // Released after the load so that the next parameter change or reload can run.
                busy = false;
            }
        }
        /// <summary>
        /// Asynchronous task to act on changes to parameters - renders component. 
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // Runs on every parameter change, and the reload check in LoadContent skips the fetch
            // when the same root is already loaded.
            await LoadContent();

        }
        /// <summary>
        /// Load Root Content
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // On first initialisation, a valid Guid in RootContentId becomes the current page
            // unless one is already set in StateService.
            if (Identify.IsGuid(RootContentId))
            {
                if (!CurrentPageId.HasValue)
                {
                    CurrentPageId = Guid.Parse(RootContentId);
                }
            }
        }

        /// <summary>
        /// Renders out a TreeContentItem - I used to have this as its own razor file but the parameters got bloatted quickly. 
        /// </summary>
        /// <returns></returns>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The header box with the course image, title and progress is drawn only in plain
            // navigation, not in editing, move or select mode.
            if (!EditingMode && !MoveMode && !SelectMode)
            {
                __builder.AddContent(0, "    ");
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "cs-tree-course-box", true);
                // The background image is taken from the root course's thumbnail entity. When
                // there is an error or no root yet, an empty url is used.
                __builder.AddAttribute(3, "style", "background-image: url('" + (!Error && RootContent != null && ((Course)RootContent.Content).Thumbnail.Entity != null ? ((Course)RootContent.Content).Thumbnail.Entity.Url : "") + "');");
                __builder.AddMarkupContent(4, "\r\n        ");
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "cs-tree-course-overlay", true);
                __builder.AddMarkupContent(7, "\r\n");
                // The completed heading is shown only when the member has finished and the course
                // has a completion entity. Otherwise the plain title with a progress icon is
                // shown.
                if (Completed && Course.CompletionContent.Entity != null)
                {
                    var hasQuizzes = Course.TotalQuizzes > 0;
                    // Reads ShowFinalScore from the first CourseCompleteUnit of the completion
                    // entity. If there is no such unit, the result is false.
                    var showFinalScore = Course.CompletionContent.Entity.Units.Where(u => u is CourseCompleteUnit).Select(u => (CourseCompleteUnit)u).FirstOrDefault()?.ShowFinalScore == true;

                    __builder.AddContent(8, "                ");
                    __builder.OpenComponent<CsGrid>(9);
                    __builder.AddAttribute(10, "RowGap", "1.5rem");
                    __builder.AddAttribute(11, "CssClass", "tree-box-heading");
                    __builder.AddAttribute(12, "ChildContent", (RenderFragment)(__builder2 => {
                        __builder2.AddMarkupContent(13, "\r\n                    ");
                        __builder2.OpenComponent<CsGridItem>(14);
                        __builder2.AddAttribute(15, "ChildContent", (RenderFragment)(__builder3 => {
                            __builder3.AddMarkupContent(16, "\r\n                        ");
                            __builder3.OpenElement(17, "h3");
                            __builder3.AddMarkupContent(18, "\r\n");
                            if (!Error)
                            {
                                __builder3.AddContent(19, (MarkupString)Course.Name);
                            }
                            __builder3.AddContent(20, "                        ");
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(21, "\r\n                    ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(22, "\r\n                    ");
                        __builder2.OpenComponent<CsGridItem>(23);
                        __builder2.AddAttribute(24, "ChildContent", (RenderFragment)(__builder3 => {
                            __builder3.AddMarkupContent(25, "\r\n                        ");
                            __builder3.OpenComponent<CsGrid>(26);
                            __builder3.AddAttribute(27, "Cols", "4.5rem auto");
                            __builder3.AddAttribute(28, "ColGap", "1rem");
                            __builder3.AddAttribute(29, "CssClass", "tree-course-completed");
                            __builder3.AddAttribute(30, "ChildContent", (RenderFragment)(__builder4 => {
                                __builder4.AddMarkupContent(31, "\r\n                            ");
                                __builder4.OpenComponent<CsGridItem>(32);
                                __builder4.AddAttribute(33, "ChildContent", (RenderFragment)(__builder5 => {
                                    __builder5.AddMarkupContent(34, "\r\n                                ");
                                    __builder5.AddMarkupContent(35, "<span class=\"fa-stack fa-2x\">\r\n                                    <i class=\"fas fa-circle fa-stack-2x\"></i>\r\n                                    <i class=\"fas fa-check-circle fa-stack-2x\"></i>\r\n                                </span>\r\n                            ");
                                }
                                ));
                                __builder4.CloseComponent();
                                __builder4.AddMarkupContent(36, "\r\n                            ");
                                __builder4.OpenComponent<CsGridItem>(37);
                                __builder4.AddAttribute(38, "ChildContent", (RenderFragment)(__builder5 => {
                                    __builder5.AddMarkupContent(39, "\r\n                                ");
                                    __builder5.AddMarkupContent(40, "<h4>Course Completed!</h4>\r\n");
                                    // The score line needs the score option, at least one quiz in
                                    // the course, and a FinalScore in the fetched progress.
                                    if (showFinalScore && hasQuizzes)
                                    {
                                        if (Course.CourseProgress.FinalScore != null)
                                        {
                                            __builder5.AddContent(41, "                                    ");
                                            __builder5.OpenElement(42, "h5");
                                            __builder5.AddContent(43, "Your Score is ");
                                            // The "0%" format turns a fraction into a whole
                                            // percentage, so 0.85 displays as 85%.
                                            __builder5.AddContent(44, Course.CourseProgress.FinalScore.Value.ToString("0%"));
                                            __builder5.CloseElement();
                                            __builder5.AddMarkupContent(45, "\r\n");
                                        }
                                    }
                                    __builder5.AddContent(46, "                            ");
                                }
                                ));
                                __builder4.CloseComponent();
                                __builder4.AddMarkupContent(47, "\r\n                        ");
                            }
                            ));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(48, "\r\n                    ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(49, "\r\n                ");
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(50, "\r\n");
                }
                else
                {
                    __builder.AddContent(51, "                ");
                    __builder.OpenComponent<CsGrid>(52);
                    __builder.AddAttribute(53, "Cols", "auto 2rem");
                    __builder.AddAttribute(54, "ColGap", "1rem");
                    __builder.AddAttribute(55, "RowGap", "1.5rem");
                    __builder.AddAttribute(56, "CssClass", "tree-box-heading");
                    __builder.AddAttribute(57, "ChildContent", (RenderFragment)(__builder2 => {
                        __builder2.AddMarkupContent(58, "\r\n                    ");
                        __builder2.OpenComponent<CsGridItem>(59);
                        __builder2.AddAttribute(60, "ChildContent", (RenderFragment)(__builder3 => {
                            __builder3.AddMarkupContent(61, "\r\n                        ");
                            __builder3.OpenElement(62, "h3");
                            __builder3.AddMarkupContent(63, "\r\n");
                            if (!Error && RootContent != null)
                            {
                                __builder3.AddContent(64, (MarkupString)((Course)RootContent.Content).Name);
                            }
                            __builder3.AddContent(65, "                        ");
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(66, "\r\n                    ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(67, "\r\n                    ");
                        __builder2.OpenComponent<CsGridItem>(68);
                        __builder2.AddAttribute(69, "ChildContent", (RenderFragment)(__builder3 => {
                            __builder3.AddMarkupContent(70, "\r\n");
                            // Uses the root component captured on an earlier render, so the first
                            // render shows no icon here.
                            if (RootContentComponent != null)
                            {
                                // Draws the root's completion icon at 2 rem with the inverted
                                // track colour, for contrast on the image background.
                                __builder3.AddContent(71, GetCompletionIcon(RootContentComponent.Branch, 2d, true));
                            }
                            __builder3.AddContent(72, "                    ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(73, "\r\n                ");
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(74, "\r\n");
                }
                __builder.AddContent(75, "        ");
                __builder.CloseElement();
                __builder.AddMarkupContent(76, "\r\n    ");
                __builder.CloseElement();
                __builder.AddMarkupContent(77, "\r\n");
            }
            __builder.OpenElement(78, "div");
            __builder.AddAttribute(79, "cs-tree", true);
            // Move and select views drop the padding class so that their drop and select boxes fit
            // the container.
            __builder.AddAttribute(80, "class", !MoveMode && !SelectMode ? "cs-tree-padding" : "");
            __builder.AddMarkupContent(81, "\r\n");
            // Exactly one state is shown: the tree once the root is loaded, a spinner while it is
            // missing, or the error message.
            if (!Error && RootContent != null)
            {
                __builder.AddContent(82, "        ");
                __builder.OpenComponent<CsTreeItem>(83);
                __builder.AddAttribute(84, "Branch", RootContent);
                __builder.AddAttribute(85, "CurrentPageId", CurrentPageId);
                // Children are shown from the start only in plain navigation, while the other
                // modes start collapsed.
                __builder.AddAttribute(86, "StartWithChildren", !EditingMode && !MoveMode && !SelectMode);
                __builder.AddAttribute(87, "CsTree", this);
                __builder.AddAttribute(88, "TreeLayoutId", TreeLayoutId);
                // Navigation goes straight to the parent's callback, but select and sync events
                // are routed through SelectEvent and SyncEvent so that the tree model is updated
                // first.
                __builder.AddAttribute(89, "OnNavigate", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Garmerio.Models.TreeItem>(this, OnNavigate));
                __builder.AddAttribute(90, "OnSelect", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Garmerio.Models.TreeItem>(this, SelectEvent));
                __builder.AddAttribute(91, "OnSync", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Garmerio.Models.TreeItem>(this, SyncEvent));
                // Captures the rendered root item so the header can read its Branch for the
                // completion icon.
                __builder.AddComponentReferenceCapture(92, (__value) => {
                    RootContentComponent = (CsTreeItem)__value;
                }
                );
                __builder.CloseComponent();
                __builder.AddMarkupContent(93, "\r\n");
            }
            else if (!Error)
            {
                __builder.AddContent(94, "        ");
                __builder.AddMarkupContent(95, "<p><i class=\"fal fa-sync fa-spin fa-fw\"></i></p>\r\n");
            }
            __builder.AddMarkupContent(96, "\r\n");
            // The error message is drawn inside the same tree container, and in that case no tree
            // or spinner is drawn.
            if (Error)
            {
                __builder.AddContent(97, "        ");
                __builder.AddMarkupContent(98, "<p><i class=\"fas fa-exclamation-triangle fa-fw\"></i> Could not load navigation</p>\r\n");
            }
            __builder.CloseElement();
        }
    }
}
