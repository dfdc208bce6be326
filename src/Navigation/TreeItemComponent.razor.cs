/*
 * A Blazor component that renders one node of a navigation tree and renders its child nodes
 * recursively as nested instances of itself. Non-menu children go in a children container, and
 * menu-item children go in a menu panel shown only for the current node. The current page id is
 * not kept on the component. It is read from and written to `StateService`, using the admin id or
 * the public id depending on `TreeComponent.EditingMode`, so every node compares against the same
 * shared value. Expanding marks the branch, renders once so a spinner can show, then calls
 * `Branch.LoadChildren`. Navigation closes the tree through JS interop before calling
 * `NavigationManager`. Each instance re-renders on `StateService.OnTreeChange` and unsubscribes in
 * `Dispose`.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Enums;
using Garmerio.Helpers;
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

namespace Garmerio.Components.Navigation
{
	public class TreeItemComponent : ComponentBase, IDisposable
    {

        #region Injectable Services

        [Inject]
        protected NavigationManager NavigationManager{ get; set; }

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

        #endregion Injectable Services

        #region Constants

        /// <summary>
        /// The open triangle is rotated 180 degrees and the closed one 90 degrees; the empty
        /// variants are used for branches without children, so no triangle glyph appears.
        /// </summary>
        private string DisclosureOpenIconClass { get; } = "fas fa-triangle fa-rotate-180 fa-fw";
        private string DisclosureClosedIconClass { get; } = "fas fa-triangle fa-rotate-90 fa-fw";

        private string EmptyDisclosureOpenIconClass { get; } = "";
        private string EmptyDisclosureClosedIconClass { get; } = "";

        #endregion Constants

        #region Properties

        [Parameter] public TreeItem Branch { get; set; }

        [Parameter] public TreeComponent TreeComponent { get; set; }

        [Parameter] public string TreeLayoutId { get; set; }

        /// <summary>
        /// Because this is a parameter, each parent render that passes it runs the setter and
        /// writes the shared state again. Without a `TreeComponent`, the getter returns null and
        /// the setter drops the value.
        /// </summary>
        [Parameter]
        public Guid? CurrentPageId
        {
            get
            {
                if (this.TreeComponent != null)
                {
                    if (this.TreeComponent.EditingMode)
                    {
                        return this.StateService.CurrentAdminPageId;
                    }
                    else
                    {
                        return this.StateService.CurrentPageId;
                    }
                }

                return null;
            }
            set
            {
                if (this.TreeComponent != null)
                {
                    if (this.TreeComponent.EditingMode)
                    {
                        this.StateService.CurrentAdminPageId = value;
                    }
                    else
                    {
                        this.StateService.CurrentPageId = value;
                    }

                    // Setting this node's own id starts `ExpandBranch` without waiting for it,
                    // since `GetAwaiter` only obtains the awaiter. A null value never triggers
                    // expansion.
                    if (value.HasValue && value == this.Branch.Id)
                    {
                        this.ExpandBranch().GetAwaiter(); 
                    }
                    
                }
            }
        }

        public bool ComponentReady { get; set; } = false;

        /// <summary>
        /// Compares nullable ids, so two null ids count as equal and make the item current.
        /// </summary>
        public bool IsCurrentItem { 
            get 
            {
                var isCurrent = false;

                if (this.CurrentPageId == this.Branch.Id)
                {
                    isCurrent = true;
                }

                return isCurrent;
            }
        }

        #endregion Properties

        #region EventCallbacks

        [Parameter] public EventCallback<TreeItem> OnNavigate { get; set; }

        [Parameter] public EventCallback<TreeItem> OnSelect { get; set; }

        [Parameter] public EventCallback<TreeItem> OnSync { get; set; }

        #endregion EventCallbacks

        #region ClassMethods

        /// <summary>
        /// The starting value is replaced in every branch. For example, Expanded with children
        /// gives the open triangle, Expanded without children gives "", and collapsed with children
        /// gives the closed triangle.
        /// </summary>
        private string GetDisclosureTriangle()
        {
            var icon = this.DisclosureClosedIconClass;

            if (this.Branch.Expanded)
            {
                if (this.Branch.HasChildren)
                {
                    icon = this.DisclosureOpenIconClass;
                }
                else
                {
                    icon = this.EmptyDisclosureOpenIconClass;
                }
            }
            else if (this.Branch.HasChildren)
            {
                icon = this.DisclosureClosedIconClass;
            }
            else
            {
                icon = this.EmptyDisclosureClosedIconClass;
            }

            return icon;
        }

        /// <summary>
        /// Shows a spinning sync icon while a non-Lesson branch is expanded but its children are
        /// not yet loaded; Lesson branches skip the spinner and always take the tree component's
        /// icon.
        /// </summary>
        private MarkupString GetIcon()
        {
            if (this.Branch.ContentType != typeof(Lesson) && !this.Branch.ChildrenLoaded && this.Branch.Expanded)
            {
                return (MarkupString)"<span><i class=\"fal fa-sync fa-spin icon fa-fw\"></i></span>";
            }
            else
            {
                return this.TreeComponent.GetIcon(this.Branch);
            }
                
        }

        /// <summary>
        /// Shown in the second grid column, which is 1.6rem wide outside editing mode.
        /// </summary>
        private MarkupString GetCompletionIcon()
        {
            return this.TreeComponent.GetCompletionIcon(this.Branch, 1.6);
        }

        #endregion ClassMethods

        #region Methods

        public async Task ToggleDisclosure()
        {
            if (this.Branch.Expanded)
            {
                await this.CollapseBranch();
            }
            else
            {
                await this.ExpandBranch();
            }
        }

        /// <summary>
        /// Only the "expanded" class is removed at render; the children container and child
        /// components stay in the render tree. The tree state is updated before the local
        /// re-render.
        /// </summary>
        public async Task CollapseBranch()
        {
            this.Branch.Expanded = false;

            this.StateService.UpdateTreeState();

            this.StateHasChanged();

            await Task.FromResult(0);
        }

        /// <summary>
        /// With children, the first render and the 10 ms delay let the expanded state and spinner
        /// appear before `LoadChildren` runs. Without children, setting both loaded flags stops
        /// `GetIcon` from showing the spinner. Unlike collapsing, this does not call
        /// `UpdateTreeState`.
        /// </summary>
        public async Task ExpandBranch()
        {
            this.Branch.Expanded = true;

            if (this.Branch.HasChildren)
            {
                this.StateHasChanged();

                await Task.Delay(10);

                await this.Branch.LoadChildren();
            }
            else
            {
                this.Branch.DataLoaded = true;
                this.Branch.ChildrenLoaded = true;
            }

            this.StateHasChanged();
        }

        /// <summary>
        /// Marks the branch selected and raises `OnSelect`; nothing here clears `Selected` on other
        /// items.
        /// </summary>
        public async Task SelectItem()
        {
            this.Branch.Selected = true;

            await this.OnSelect.InvokeAsync(this.Branch);
        }

        /// <summary>
        /// Public hook so other code can force this node to re-render.
        /// </summary>
        public void UpdateState()
        {
            this.StateHasChanged();
        }

        /// <summary>
        /// Does nothing when the branch has no Url. Outside editing mode, the root goes to its
        /// course page by id. The "{refresh}" token raises `OnSync` with the parent item found from
        /// the root, and a null `ParentId` makes the Guid cast throw. Any other Url navigates only
        /// when it differs from the current base-relative path. For example, current path
        /// "course/a" and Url "/course/a/" trim to the same value, so no navigation happens.
        /// </summary>
        public async Task NavigateTo()
        {
            if (this.Branch.Url.HasValue())
            {
                if(!this.TreeComponent.EditingMode && this.Branch.Id == this.TreeComponent.RootContent.Id)
                {
                    this.NavigationManager.NavigateTo(this.ClientRouteService.CoursePageUrl(this.Branch.Id.Value));
                }
                else if (this.Branch.Url == "{refresh}")
                {
                    var refreshItem = this.TreeComponent.GetItemById(this.TreeComponent.RootContent, (Guid)this.Branch.ParentId);
                    
                    if(refreshItem != null)
                    {
                        await this.OnSync.InvokeAsync(refreshItem);
                    }
                    
                }
                else if (NavigationManager.ToBaseRelativePath(NavigationManager.Uri) != this.Branch.Url.Trim('/'))
                {

                    var isMobile = await this.JS.InvokeAsync<bool>("CoreHelpers.isMobile");

                    // Menu items never become the current page. For other items, setting
                    // `CurrentPageId` to this branch's id also starts expanding this node.
                    if (!this.Branch.IsMenuItem)
                    {
                        this.CurrentPageId = this.Branch.Id;

                        this.StateService.UpdateTreeState();
                    }

                    // The tree layout is closed through JS, identified by `TreeLayoutId`, before
                    // the route changes.
                    await this.JS.InvokeVoidAsync("JsHelpers.closeTree", this.TreeLayoutId);

                    this.NavigationManager.NavigateTo(this.Branch.Url);

                    // Raised after `NavigateTo` has been called, with the branch that was
                    // navigated to.
                    await this.OnNavigate.InvokeAsync(this.Branch);
                }
            }
                
        }

        #endregion Methods

        #region Rendering

        /// <summary>
        /// Blazor diffs by these sequence numbers, so each literal must stay fixed for its source
        /// position. The grid has one 1fr column in editing mode and content plus a 1.6rem column
        /// otherwise; the completion column is hidden with the "hide" class in editing mode.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "sf-treelist-item", true);
            builder.AddAttribute(2, "depth", this.Branch.Depth);

            builder.OpenComponent<SfGridComponent>(3);
            builder.AddAttribute(4, "Cols", this.TreeComponent.EditingMode ? "1fr" : "auto 1.6rem");
            builder.AddAttribute(5, "ColGap", "1rem");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<SfGridItemComponent>(7);
                gridBuilder.AddAttribute(8, "ChildContent", (RenderFragment)this.BuildRowContent);
                gridBuilder.CloseComponent();

                gridBuilder.AddMarkupContent(71, "\r\n        ");

                gridBuilder.OpenComponent<SfGridItemComponent>(72);
                gridBuilder.AddAttribute(73, "AlignItems", "center");
                gridBuilder.AddAttribute(74, "CssClass", this.TreeComponent.EditingMode ? "hide" : "");
                gridBuilder.AddAttribute(75, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenElement(76, "div");
                    itemBuilder.AddAttribute(77, "sf-progress-icon", true);
                    itemBuilder.AddContent(78, this.GetCompletionIcon());
                    itemBuilder.CloseElement();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // This condition reads `Branch.IsCurrentItem`, the item's own property, not the
            // component's `IsCurrentItem`. Only non-menu children are rendered here, ordered by
            // `SortOrder`; menu items go to the row's menu panel instead.
            if (this.Branch.HasChildren || (this.Branch.HasMenuItems && this.Branch.IsCurrentItem))
            {
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "sf-children", true);
                builder.AddAttribute(81, "class", this.Branch.Expanded ? "expanded" : "");

                foreach (var child in this.Branch.Children.Where(c => !c.IsMenuItem).OrderBy(o => o.SortOrder))
                {
                    builder.OpenComponent<TreeItemComponent>(82);
                    builder.AddAttribute(83, "Branch", child);
                    // Passing the id down makes each child's setter write the same value to the
                    // shared state again.
                    builder.AddAttribute(84, "CurrentPageId", this.CurrentPageId);
                    builder.AddAttribute(85, "TreeComponent", this.TreeComponent);
                    builder.AddAttribute(86, "TreeLayoutId", this.TreeLayoutId);
                    // The callbacks are handed down unchanged, so events from any depth reach the
                    // handler supplied at the top of the tree.
                    builder.AddAttribute(87, "OnNavigate", EventCallback.Factory.Create<TreeItem>(this, this.OnNavigate));
                    builder.AddAttribute(88, "OnSelect", EventCallback.Factory.Create<TreeItem>(this, this.OnSelect));
                    builder.AddAttribute(89, "OnSync", EventCallback.Factory.Create<TreeItem>(this, this.OnSync));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// `hasLiveData` is false when there is no data service or it is in preview mode. In that
        /// case the triangle and the icon links are left out, and only the root label stays a link.
        /// </summary>
        private void BuildRowContent(RenderTreeBuilder builder)
        {
            var hasLiveData = this.DataService != null && !this.DataService.PreviewMode;

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "sf-row", true);
            // "showing-menu" marks the current row, except while move mode is on.
            builder.AddAttribute(11, "class", this.IsCurrentItem && !this.Branch.MoveMode ? "showing-menu" : "");

            // Without a triangle, an empty hidden icon container is emitted instead.
            if (!this.Branch.IsMenuItem && hasLiveData)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "sf-icon-container", true);
                builder.AddAttribute(14, "sf-triangle", true);
                builder.AddAttribute(15, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.ToggleDisclosure));
                builder.OpenElement(16, "span");
                builder.OpenElement(17, "i");
                builder.AddAttribute(18, "class", this.GetDisclosureTriangle());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(19, "<div sf-icon-container class=\"hidden\"><span></span></div>");
            }

            // The icon is chosen in order. Move mode makes it select the item. A non-menu item
            // that is accessible and has live data toggles the disclosure. Failing those, an
            // accessible item with a Url and live data navigates. Anything else gets a static icon
            // marked "inaccessible" when not accessible.
            if (this.Branch.MoveMode)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "sf-icon-container", true);
                builder.AddAttribute(22, "sf-icon", true);
                builder.AddAttribute(23, "class", "clickable");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SelectItem));
                builder.AddContent(25, this.GetIcon());
                builder.CloseElement();
            }
            else if (!this.Branch.IsMenuItem && this.Branch.Accessible && hasLiveData)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "sf-icon-container", true);
                builder.AddAttribute(28, "sf-icon", true);
                builder.OpenElement(29, "a");
                builder.AddAttribute(30, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.ToggleDisclosure));
                builder.AddContent(31, this.GetIcon());
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (this.Branch.Url.HasValue() && this.Branch.Accessible && hasLiveData)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "sf-icon-container", true);
                builder.AddAttribute(34, "sf-icon", true);
                builder.OpenElement(35, "a");
                builder.AddAttribute(36, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.NavigateTo));
                builder.AddContent(37, this.GetIcon());
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "sf-icon-container", true);
                builder.AddAttribute(40, "sf-icon", true);
                builder.AddAttribute(41, "class", this.Branch.Accessible ? "" : "inaccessible");
                builder.AddContent(42, this.GetIcon());
                builder.CloseElement();
            }

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "sf-label", true);
            builder.AddAttribute(45, "class", this.Branch.Accessible ? "" : "inaccessible");

            if (this.Branch.MoveMode)
            {
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "clickable");
                builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SelectItem));
                builder.AddContent(49, this.Branch.Label);
                builder.CloseElement();
            }
            else if (this.IsCurrentItem)
            {
                // The current item's label is bold. It is a link only with a Url, access, live
                // data, and either editing mode or units.
                if (this.Branch.Url.HasValue() && this.Branch.Accessible && hasLiveData && (this.TreeComponent.EditingMode || this.Branch.HasUnits))
                {
                    builder.OpenElement(50, "strong");
                    builder.OpenElement(51, "a");
                    builder.AddAttribute(52, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.NavigateTo));
                    builder.AddContent(53, this.Branch.Label);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(54, "strong");
                    builder.OpenElement(55, "span");
                    builder.AddContent(56, this.Branch.Label);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else if (this.Branch.Id == this.TreeComponent.RootContent.Id
                || (this.Branch.Url.HasValue() && (this.Branch.Accessible || this.Branch.IsMenuItem) && hasLiveData && (this.TreeComponent.EditingMode || this.Branch.HasUnits)))
            {
                builder.OpenElement(57, "a");
                builder.AddAttribute(58, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.NavigateTo));
                builder.AddContent(59, this.Branch.Label);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(60, "span");
                builder.AddContent(61, this.Branch.Label);
                builder.CloseElement();
            }

            builder.CloseElement();

            // Menu-item children appear only under the current item outside move mode, sorted by
            // `SortOrder`; no `OnSelect` is passed to them.
            if (this.Branch.HasMenuItems && this.IsCurrentItem && !this.Branch.MoveMode)
            {
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "sf-menu-panel", true);

                foreach (var menuItem in this.Branch.Children.Where(c => c.IsMenuItem).OrderBy(o => o.SortOrder))
                {
                    builder.OpenComponent<TreeItemComponent>(64);
                    builder.AddAttribute(65, "Branch", menuItem);
                    builder.AddAttribute(66, "CurrentPageId", this.CurrentPageId);
                    builder.AddAttribute(67, "TreeComponent", this.TreeComponent);
                    builder.AddAttribute(68, "TreeLayoutId", this.TreeLayoutId);
                    builder.AddAttribute(69, "OnNavigate", EventCallback.Factory.Create<TreeItem>(this, this.OnNavigate));
                    builder.AddAttribute(70, "OnSync", EventCallback.Factory.Create<TreeItem>(this, this.OnSync));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        #endregion Rendering

        #region LifeCycleMethods

        /// <summary>
        /// `ComponentReady` becomes true once, after the first render.
        /// </summary>
        protected override void OnAfterRender(bool isFirstRender)
		{
            if(isFirstRender)
            {
                this.ComponentReady = true;
            }
		}

		/// <summary>
		/// A missing `Branch` is replaced by an empty `TreeItem` before any property is read.
		/// `ExpandBranch`, and with it `LoadChildren`, runs on every parameter set while the branch
		/// is expanded or current.
		/// </summary>
		protected override async Task OnParametersSetAsync()
		{
            await base.OnParametersSetAsync();

			if(this.Branch == null)
			{
                this.Branch = new TreeItem(this.DataService, this.StateService, this.ClientRouteService, this.APIRouteService);
			}

            if (this.Branch.Expanded || this.IsCurrentItem)
            {
                await this.ExpandBranch();
            }

        }

        /// <summary>
        /// Subscribing to `OnTreeChange` lets a tree-state change re-render every live node;
        /// `Dispose` removes the same handler so the service drops its reference to this component.
        /// </summary>
        protected override void OnInitialized()
		{
            this.StateService.OnTreeChange += this.StateHasChanged;

			base.OnInitialized();
		}

		public void Dispose()
		{
            this.StateService.OnTreeChange -= this.StateHasChanged;
        }

        #endregion LifeCycleMethods

    }
}
