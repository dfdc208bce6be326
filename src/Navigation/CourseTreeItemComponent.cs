/*
 * Renders one node of a course navigation tree and recursively creates further instances of
 * itself: one for each ordinary child, and one for each menu-item child of the current item. Open
 * or closed state lives on the CourseTreeItem passed in as Branch. Expanding loads that item's
 * children, and collapsing or navigating calls StateService.UpdateTreeState. The current page id
 * is read from and written to StateService, using the admin slot or the regular slot depending on
 * TreeComponent.EditingMode. Every instance re-renders when StateService raises OnTreeChange.
 * Clicks either toggle disclosure, select the item in move mode or navigate, and the results are
 * reported through OnNavigate, OnSelect and OnSync, which parents hand down to their children.
 */
using Garmerio.Components.UI;
using Garmerio.Models;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;
using Tewr.Blazor.FileReader;

namespace Garmerio.Components.Navigation
{
    /// <summary>
    /// Implements IDisposable only so it can unsubscribe from StateService.OnTreeChange when the
    /// component is torn down.
    /// </summary>
    public class CourseTreeItemComponent : ComponentBase, IDisposable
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
        [Inject]
        protected IJSRuntime JS { get; set; }

        [Parameter]
        public CourseTreeItem Branch { get; set; }
        [Parameter]
        public CourseTreeComponent TreeComponent { get; set; }
        [Parameter]
        public string TreeLayoutId { get; set; }
        [Parameter]
        public string LoadingId { get; set; }
        [Parameter]
        public string ContentId { get; set; }
        /// <summary>
        /// Not a stored parameter: reads and writes go straight to StateService. When a parent
        /// passes CurrentPageId to a child, Blazor's parameter assignment runs the setter, so the
        /// shared state is written again and the child expands if the id is its own. Without a
        /// TreeComponent the getter returns null and the setter ignores the value.
        /// </summary>
        [Parameter]
        public Guid? CurrentPageId
        {
            get
            {
                if (TreeComponent != null)
                {
                    if (TreeComponent.EditingMode)
                    {
                        return StateService.CurrentAdminPageId;
                    }
                    else
                    {
                        return StateService.CurrentPageId;
                    }
                }

                return null;
            }
            set
            {
                if (TreeComponent != null)
                {
                    if (TreeComponent.EditingMode)
                    {
                        StateService.CurrentAdminPageId = value;
                    }
                    else
                    {
                        StateService.CurrentPageId = value;
                    }

                    // Starts ExpandBranch without awaiting it, so the setter returns before the
                    // children finish loading.
                    if (value.HasValue && value == Branch.Id)
                    {
                        this.ExpandBranch();
                    }
                }
            }
        }
        [Parameter]
        public EventCallback<CourseTreeItem> OnNavigate { get; set; }
        [Parameter]
        public EventCallback<CourseTreeItem> OnSelect { get; set; }
        [Parameter]
        public EventCallback<CourseTreeItem> OnSync { get; set; }
        /// <summary>
        /// Leaf nodes get the two empty classes, so their triangle element renders with no icon.
        /// </summary>
        private string DisclosureOpenIconClass { get; } = "fas fa-triangle fa-rotate-180 fa-fw";
        private string DisclosureClosedIconClass { get; } = "fas fa-triangle fa-rotate-90 fa-fw";
        private string EmptyDisclosureOpenIconClass { get; } = "";
        private string EmptyDisclosureClosedIconClass { get; } = "";
        /// <summary>
        /// Flipped to true in OnAfterRender after the first render.
        /// </summary>
        public bool ComponentReady { get; set; } = false;

        /// <summary>
        /// Uses lifted Guid? equality: two nulls compare equal, so a branch without an Id counts as
        /// current whenever no page id is set.
        /// </summary>
        public bool IsCurrentItem 
        { 
            get 
            {
                var isCurrentItem = false;
                if (CurrentPageId == Branch.Id)
                {
                    isCurrentItem = true;
                }

                return isCurrentItem;
            }
        }

        /// <summary>
        /// Picks among four classes by Expanded and HasChildren. For example, expanded with
        /// children gives the 180-degree rotation, collapsed with children gives 90 degrees, and a
        /// leaf gets an empty class in either state. The initial value is always overwritten.
        /// </summary>
        private string GetDisclosureTriangle()
        {
            var hide = DisclosureClosedIconClass;

            if (Branch.Expanded == true)
            {
                if (Branch.HasChildren == true)
                {
                    hide = DisclosureOpenIconClass;
                }
                else
                {
                    hide = EmptyDisclosureOpenIconClass;
                }
            }
            else
            {
                if (Branch.HasChildren == true)
                {
                    hide = DisclosureClosedIconClass;
                }
                else
                {
                    hide = EmptyDisclosureClosedIconClass;
                }
            }

            return hide;
        }

        /// <summary>
        /// Shows a spinning sync icon while a non-Lesson branch is expanded but its children are
        /// not loaded yet. Otherwise it defers to TreeComponent.GetIcon. ExpandBranch marks leaves
        /// as loaded at once, so they never show the spinner.
        /// </summary>
        private MarkupString GetIcon()
        {
            return Branch.ContentType != "Lesson" && !Branch.ChildrenLoaded && Branch.Expanded ? new MarkupString("<span><i class=\"fal fa-sync fa-spin icon fa-fw\"></i></span>") : TreeComponent.GetIcon(Branch);
        }

        /// <summary>
        /// Delegates to the tree with a fixed 1.6 argument.
        /// </summary>
        private MarkupString GetCompletionIcon()
        {
            return TreeComponent.GetCompletionIcon(Branch, 1.6);
        }

        /// <summary>
        /// Bound to onmousedown on the triangle and on the icon of accessible, interactive,
        /// non-menu items.
        /// </summary>
        public async Task ToggleDisclosure()
        {
            if (Branch.Expanded)
            {
                await this.CollapseBranch();
            }
            else
            {
                await this.ExpandBranch();
            }
        }

        /// <summary>
        /// UpdateTreeState lets other subscribers of the tree state re-render, and StateHasChanged
        /// re-renders this node. The awaited completed task only gives the method the same Task
        /// shape as ExpandBranch.
        /// </summary>
        public async Task CollapseBranch()
        {
            Branch.Expanded = false;
            this.StateService.UpdateTreeState();
            this.StateHasChanged();

            // Fake async to match other call
            await Task.FromResult(0);
        }
        /// <summary>
        /// For a branch with children, the first render shows it expanded with the spinner, because
        /// ChildrenLoaded is still false. After a 10 ms pause, LoadChildren runs and a second
        /// render shows the loaded children. A leaf skips loading and is flagged DataLoaded and
        /// ChildrenLoaded at once. Unlike CollapseBranch, this does not call UpdateTreeState.
        /// </summary>
        public async Task ExpandBranch()
        {
            this.Branch.Expanded = true;

            if (this.Branch.HasChildren == true)
            {
                this.StateHasChanged();

                // Force a 0.01 second delay to allow parent tree to expand before getting nav items
                await Task.Delay(10);

                // Get nav items
                await this.Branch.LoadChildren();
            } else
            {
                this.Branch.DataLoaded = true;
                this.Branch.ChildrenLoaded = true;
            }

            // Update children with new block
            this.StateHasChanged();
        }
        /// <summary>
        /// Used in move mode by the icon and the label. Marks the item and lets the tree decide
        /// what selection means through OnSelect.
        /// </summary>
        public async Task SelectItem()
        {
            this.Branch.Selected = true;
            await this.OnSelect.InvokeAsync(this.Branch);
        }

        /// <summary>
        /// Public entry point so outside code can force this node to re-render, since
        /// StateHasChanged is protected.
        /// </summary>
        public void UpdateState()
        {
            this.StateHasChanged();
        }

        public async Task NavigateTo()
        {
            if (this.Branch.Url.HasValue())
            {
                if (this.TreeComponent.EditingMode == false && this.Branch.Id == this.TreeComponent.CourseBranch.Id)
                {
                    this.NavigationManager.NavigateTo(this.ClientRouteService.CoursePageUrl(this.Branch.Id.Value));
                }
                else
                {
                    if (this.Branch.Url == "{refresh}")
                    {
                        var refreshItem = this.TreeComponent.GetItemById(this.TreeComponent.CourseBranch, this.Branch.ParentId.Value);

                        if (refreshItem != null)
                        {
                            await this.OnSync.InvokeAsync(refreshItem);
                        }
                    }
                    else if (this.NavigationManager.ToBaseRelativePath(this.NavigationManager.Uri) != this.Branch.Url.Trim('/'))
                    {
                        var isMobile = await this.JS.InvokeAsync<bool>("CoreHelpers.isMobile");

                        if (this.Branch.IsMenuItem == false)
                        {
                            // Goes through the CurrentPageId setter, which stores the id in
                            // StateService and, because it equals Branch.Id, expands this branch.
                            // Menu items leave the current page unchanged.
                            this.CurrentPageId = this.Branch.Id;
                            this.StateService.UpdateTreeState();
                        }

                        // Close mobile navigation
                        await this.JS.InvokeVoidAsync("JsHelpers.closeTree", this.TreeLayoutId);

                        // NavigationManager.NavigateTo is for any url
                        NavigationManager.NavigateTo(this.Branch.Url);

                        // Happens in TreeComponent
                        await this.OnNavigate.InvokeAsync(this.Branch);
                    }
                }

            }
        }

        /// <summary>
        /// Runs after every render, but only the first one sets ComponentReady.
        /// </summary>
        protected override void OnAfterRender(bool isFirstRender)
        {
            if (isFirstRender == true)
            {
                this.ComponentReady = true;
            }
        }

        /// <summary>
        /// Runs on every parameter update, including each parent re-render. A branch that is
        /// expanded or current therefore goes through ExpandBranch again each time, including its
        /// delay and its LoadChildren call.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // A fallback empty item built with this component's injected services, so the code
            // below and the render code can dereference Branch.
            if (this.Branch == null)
            {
                // Init with empty - will be filled with Load()
                this.Branch = new CourseTreeItem(this.DataService, this.StateService, this.ClientRouteService, this.APIRouteService);
            }

            // Expands and sets child state
            if (this.Branch.Expanded == true || IsCurrentItem == true)
            {
                await this.ExpandBranch(); 
            }
        }

        /// <summary>
        /// Subscribes StateHasChanged to tree changes so every node redraws when any node updates
        /// the shared tree state. Dispose removes the same delegate.
        /// </summary>
        protected override void OnInitialized()
        {
            this.StateService.OnTreeChange += StateHasChanged;
            base.OnInitialized();
        }

        /// <summary>
        /// Without this, the service would keep calling StateHasChanged on a component that has
        /// been removed.
        /// </summary>
        public void Dispose()
        {
            this.StateService.OnTreeChange -= StateHasChanged;
        }

        /// <summary>
        /// An outer div carries the depth, and a grid holds two cells: the row, built in BuildRow,
        /// and the progress icon. In editing mode the grid has one "1fr" column and the progress
        /// cell gets the "hide" class. Sequence numbers identify call sites for Blazor's diffing,
        /// so each one should stay fixed to its line. The nested fragments use their own ranges:
        /// 11–109 in BuildRow and 115–119 in BuildProgress.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "sf-treelist-item", true);
            builder.AddAttribute(2, "depth", (object)this.Branch.Depth);
            builder.AddMarkupContent(3, "\n    ");
            builder.OpenComponent<SfGridComponent>(4);
            builder.AddAttribute(5, "Cols", this.TreeComponent.EditingMode ? "1fr" : "auto 1.6rem");
            builder.AddAttribute(6, "ColGap", "1rem");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.AddMarkupContent(8, "\n        ");
                gridBuilder.OpenComponent<SfGridItemComponent>(9);
                gridBuilder.AddAttribute(10, "ChildContent", (RenderFragment)this.BuildRow);
                gridBuilder.CloseComponent();
                gridBuilder.AddMarkupContent(110, "\n        ");
                gridBuilder.OpenComponent<SfGridItemComponent>(111);
                gridBuilder.AddAttribute(112, "AlignItems", "center");
                gridBuilder.AddAttribute(113, "CssClass", this.TreeComponent.EditingMode ? "hide" : "");
                gridBuilder.AddAttribute(114, "ChildContent", (RenderFragment)this.BuildProgress);
                gridBuilder.CloseComponent();
                gridBuilder.AddMarkupContent(120, "\n    ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(121, "\n");

            // && binds tighter than ||, so the container appears when there are children, or when
            // there are menu items and the model's own IsCurrentItem is true. That is
            // Branch.IsCurrentItem, not this component's property.
            if (this.Branch.HasChildren || this.Branch.HasMenuItems && this.Branch.IsCurrentItem)
            {
                builder.AddContent(122, "        ");
                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "sf-children", true);
                builder.AddAttribute(125, "class", this.Branch.Expanded ? "expanded" : "");
                builder.AddMarkupContent(126, "\n");

                // Only non-menu children are rendered here, in SortOrder order. Each child gets
                // the same tree, layout ids and callbacks. Because CurrentPageId is passed down,
                // every child re-writes the shared current page id when its parameters are set.
                foreach (var child in this.Branch.Children.Where(c => !c.IsMenuItem).OrderBy(o => o.SortOrder))
                {
                    builder.AddContent(127, "                ");
                    builder.OpenComponent<CourseTreeItemComponent>(128);
                    builder.AddAttribute(129, "Branch", (object)child);
                    builder.AddAttribute(130, "CurrentPageId", (object)this.CurrentPageId);
                    builder.AddAttribute(131, "TreeComponent", (object)this.TreeComponent);
                    builder.AddAttribute(132, "TreeLayoutId", this.TreeLayoutId);
                    builder.AddAttribute(133, "LoadingId", this.LoadingId);
                    builder.AddAttribute(134, "ContentId", this.ContentId);
                    builder.AddAttribute(135, "OnNavigate", EventCallback.Factory.Create<CourseTreeItem>(this, this.OnNavigate));
                    builder.AddAttribute(136, "OnSelect", EventCallback.Factory.Create<CourseTreeItem>(this, this.OnSelect));
                    builder.AddAttribute(137, "OnSync", EventCallback.Factory.Create<CourseTreeItem>(this, this.OnSync));
                    builder.CloseComponent();
                    builder.AddMarkupContent(138, "\n");
                }

                builder.AddContent(139, "        ");
                builder.CloseElement();
                builder.AddMarkupContent(140, "\n");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Interactive means a DataService exists and is not in preview mode. In preview mode,
        /// disclosure, icon links and label links are all suppressed. Move-mode selection and the
        /// course-root link still work.
        /// </summary>
        private void BuildRow(RenderTreeBuilder builder)
        {
            var interactive = this.DataService != null && !this.DataService.PreviewMode;

            builder.AddMarkupContent(11, "\n            ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "sf-row", true);
            // The current item gets "showing-menu", except while it is being moved.
            builder.AddAttribute(14, "class", this.IsCurrentItem && !this.Branch.MoveMode ? "showing-menu" : "");
            builder.AddMarkupContent(15, "\n");

            // Disclosure triangle
            if (!this.Branch.IsMenuItem && interactive)
            {
                builder.AddContent(16, "                ");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "sf-icon-container", true);
                builder.AddAttribute(19, "sf-triangle", true);
                builder.AddAttribute(20, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.ToggleDisclosure));
                builder.OpenElement(21, "span");
                builder.OpenElement(22, "i");
                builder.AddAttribute(23, "class", this.GetDisclosureTriangle());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(24, "\n");
            }
            else
            {
                builder.AddContent(25, "                ");
                builder.AddMarkupContent(26, "<div sf-icon-container class=\"hidden\"><span></span></div>\n");
            }

            // Item icon
            if (this.Branch.MoveMode)
            {
                builder.AddContent(27, "                    ");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "sf-icon-container", true);
                builder.AddAttribute(30, "sf-icon", true);
                builder.AddAttribute(31, "class", "clickable");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SelectItem));
                builder.AddContent(33, this.GetIcon());
                builder.CloseElement();
                builder.AddMarkupContent(34, "\n");
            }
            else if (!this.Branch.IsMenuItem && this.Branch.Accessible && interactive)
            {
                builder.AddContent(35, "                        ");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "sf-icon-container", true);
                builder.AddAttribute(38, "sf-icon", true);
                builder.OpenElement(39, "a");
                builder.AddAttribute(40, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.ToggleDisclosure));
                builder.AddContent(41, this.GetIcon());
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(42, "\n");
            }
            else if (this.Branch.Url.HasValue() && this.Branch.Accessible && interactive)
            {
                builder.AddContent(43, "                            ");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "sf-icon-container", true);
                builder.AddAttribute(46, "sf-icon", true);
                builder.OpenElement(47, "a");
                builder.AddAttribute(48, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.NavigateTo));
                builder.AddContent(49, this.GetIcon());
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(50, "\n");
            }
            else
            {
                builder.AddContent(51, "                            ");
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "sf-icon-container", true);
                builder.AddAttribute(54, "sf-icon", true);
                builder.AddAttribute(55, "class", this.Branch.Accessible ? "" : "inaccessible");
                builder.AddContent(56, this.GetIcon());
                builder.CloseElement();
                builder.AddMarkupContent(57, "\n");
            }

            // Label
            builder.AddContent(58, "                ");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "sf-label", true);
            builder.AddAttribute(61, "class", this.Branch.Accessible ? "" : "inaccessible");
            builder.AddMarkupContent(62, "\n");

            // A label can link only with a Url and in interactive mode, and only in editing mode
            // or when the branch has units.
            var linkable = this.Branch.Url.HasValue() && interactive && (this.TreeComponent.EditingMode || this.Branch.HasUnits);

            // Move mode makes the label a select target. The current item is shown in bold and
            // links only when linkable and accessible. The course root always links, whatever
            // linkable says. Other items link when linkable and either accessible or a menu item.
            // All remaining items are plain text.
            if (this.Branch.MoveMode)
            {
                builder.AddContent(63, "                        ");
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "clickable");
                builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SelectItem));
                builder.AddContent(67, this.Branch.Label);
                builder.CloseElement();
                builder.AddMarkupContent(68, "\n");
            }
            else if (this.IsCurrentItem)
            {
                if (linkable && this.Branch.Accessible)
                {
                    builder.AddContent(69, "                                ");
                    builder.OpenElement(70, "strong");
                    builder.OpenElement(71, "a");
                    builder.AddAttribute(72, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.NavigateTo));
                    builder.AddContent(73, this.Branch.Label);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(74, "\n");
                }
                else
                {
                    builder.AddContent(75, "                                ");
                    builder.OpenElement(76, "strong");
                    builder.OpenElement(77, "span");
                    builder.AddContent(78, this.Branch.Label);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(79, "\n");
                }
            }
            else if (this.Branch.Id == this.TreeComponent.CourseBranch.Id || (linkable && (this.Branch.Accessible || this.Branch.IsMenuItem)))
            {
                builder.AddContent(80, "                                ");
                builder.OpenElement(81, "a");
                builder.AddAttribute(82, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.NavigateTo));
                builder.AddContent(83, this.Branch.Label);
                builder.CloseElement();
                builder.AddMarkupContent(84, "\n");
            }
            else
            {
                builder.AddContent(85, "                                ");
                builder.OpenElement(86, "span");
                builder.AddContent(87, this.Branch.Label);
                builder.CloseElement();
                builder.AddMarkupContent(88, "\n");
            }

            builder.AddContent(89, "                ");
            builder.CloseElement();
            builder.AddMarkupContent(90, "\n");

            // Menu panel of the current item
            if (this.Branch.HasMenuItems && this.IsCurrentItem && !this.Branch.MoveMode)
            {
                builder.AddContent(91, "                    ");
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "sf-menu-panel", true);
                builder.AddMarkupContent(94, "\n");

                foreach (var menuItem in this.Branch.Children.Where(c => c.IsMenuItem).OrderBy(o => o.SortOrder))
                {
                    builder.AddContent(95, "                            ");
                    builder.OpenComponent<CourseTreeItemComponent>(96);
                    builder.AddAttribute(97, "Branch", (object)menuItem);
                    builder.AddAttribute(98, "CurrentPageId", (object)this.CurrentPageId);
                    builder.AddAttribute(99, "TreeComponent", (object)this.TreeComponent);
                    builder.AddAttribute(100, "TreeLayoutId", this.TreeLayoutId);
                    builder.AddAttribute(101, "LoadingId", this.LoadingId);
                    builder.AddAttribute(102, "ContentId", this.ContentId);
                    builder.AddAttribute(103, "OnNavigate", EventCallback.Factory.Create<CourseTreeItem>(this, this.OnNavigate));
                    builder.AddAttribute(104, "OnSync", EventCallback.Factory.Create<CourseTreeItem>(this, this.OnSync));
                    builder.CloseComponent();
                    builder.AddMarkupContent(105, "\n");
                }

                builder.AddContent(106, "                    ");
                builder.CloseElement();
                builder.AddMarkupContent(107, "\n");
            }

            builder.AddContent(108, "            ");
            builder.CloseElement();
            builder.AddMarkupContent(109, "\n        ");
        }

        /// <summary>
        /// Fills the second grid cell with the tree's completion icon for this branch. The cell is
        /// hidden in editing mode.
        /// </summary>
        private void BuildProgress(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(115, "\n            ");
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "sf-progress-icon", true);
            builder.AddContent(118, this.GetCompletionIcon());
            builder.CloseElement();
            builder.AddMarkupContent(119, "\n        ");
        }
    }
}
