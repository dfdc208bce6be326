/*
 * Renders one node of a navigation tree and then renders its children as nested instances of this
 * same component. The parent passes in the node (Branch), the owning tree (CsTree) with its
 * editing, move and select modes, and the callbacks, and these are forwarded down to child items.
 * The current page id is not kept in a field. It is read from and written to the injected state
 * service, using the admin slot or the normal slot depending on the tree's editing mode, so every
 * item sees the same value. Expanding a node loads its children lazily through the branch. Each
 * instance rerenders when the state service raises OnTreeChange; it subscribes in OnInitialized
 * and unsubscribes in Dispose.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Models;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using System.Linq;
using Garmerio.Shared.Models;
using Halide;

namespace Garmerio.Components.Navigation {

	public class CsTreeItem : ComponentBase, IDisposable {

		[Inject] protected NavigationManager NavigationManager { get; set; }
		[Inject] protected IStateService StateService { get; set; }
		[Inject] protected IDataService DataService { get; set; }
		[Inject] protected IClientRouteService ClientRouteService { get; set; }
		[Inject] protected IClientRoutes ClientRoutes { get; set; }
		[Inject] protected IAPIRouteService APIRouteService { get; set; }
		[Inject] protected IJSRuntime JS { get; set; }
		[Parameter] public TreeItem Branch { get; set; }
		[Parameter] public CsTree CsTree { get; set; }
		[Parameter] public string TreeLayoutId { get; set; }
		[Parameter] public bool StartWithChildren { get; set; }
		/// <summary>
		/// Getter and setter both go through StateService, so writing this parameter changes shared
		/// state. The setter also runs when a parent passes CurrentPageId down in BuildChildItem.
		/// The child whose Branch.Id matches then starts expanding without awaiting, which opens
		/// the path to the current page.
		/// </summary>
		[Parameter] public Guid? CurrentPageId {
			get {
				if(this.CsTree != null) {
					if(this.CsTree.EditingMode)
						return this.StateService.CurrentAdminPageId;
					else
						return this.StateService.CurrentPageId;
				}
				return null;
			}
			set {
				if(this.CsTree != null) {
					if(this.CsTree.EditingMode)
						StateService.CurrentAdminPageId = value;
					else
						StateService.CurrentPageId = value;
					if(value.HasValue && value == Branch.Id)
						_ = ExpandBranch();
				}
			}
		}
		[Parameter] public EventCallback<TreeItem> OnNavigate { get; set; }
		[Parameter] public EventCallback<TreeItem> OnSelect { get; set; }
		[Parameter] public EventCallback<TreeItem> OnSync { get; set; }
		public bool ComponentReady { get; set; } = false;
		/// <summary>
		/// Returns false whenever CsTree is null, because CurrentPageId is then null and cannot
		/// equal a Guid id.
		/// </summary>
		public bool IsCurrentItem {
			get {
				var isCurrentItem = false;
				if(this.CurrentPageId == this.Branch.Id)
					isCurrentItem = true;
				return isCurrentItem;
			}
		}
		
		/// <summary>
		/// Filled chevrons are used for nodes that have children or list items; light chevrons are
		/// used for empty nodes. Both empty classes are the same right chevron, so an empty node
		/// looks the same whether it is expanded or collapsed.
		/// </summary>
		private string GetDisclosureTriangle() {
			var output = "";
			if(this.Branch.Expanded) {
				if(this.Branch.HasChildren || this.Branch.HasListitems) {
					output = this.DisclosureOpenIconClass;
				}
				else {
					output = this.EmptyDisclosureOpenIconClass;
				}
			}
			else {
				if(this.Branch.HasChildren || this.Branch.HasListitems) {
					output = this.DisclosureClosedIconClass;
				}
				else {
					output = this.EmptyDisclosureClosedIconClass;
				}
			}
			return output;
		}
		/// <summary>
		/// Shows a spinner while the branch is marked expanded but its children are not loaded yet,
		/// which is the window ExpandBranch creates. Completion content never spins, and neither
		/// does the root item outside every mode. All other cases use the tree's own icon.
		/// </summary>
		private MarkupString GetIcon() {
			if(this.Branch.Content is CourseCompletionContent == false) {
				if(this.Branch.ChildrenLoaded == false && this.Branch.Expanded == true) {
					if(this.CsTree.EditingMode || this.CsTree.MoveMode || this.CsTree.SelectMode || this.Branch.Id.Equals(this.CsTree.RootContent.Id) == false) {
						return new MarkupString("<span><i class=\"fal fa-sync fa-spin icon fa-fw\"></i></span>");
					}
				}
			}
			return this.CsTree.GetIcon(this.Branch);
		}
		private MarkupString GetCompletionIcon() {
			return this.CsTree.GetCompletionIcon(this.Branch);
		}

		public async Task ToggleDisclosure() {
			if(this.Branch.Expanded)
				await CollapseBranch();
			else
				await ExpandBranch();
		}
		/// <summary>
		/// UpdateTreeState comes before the local rerender, so other items subscribed to
		/// OnTreeChange can also redraw. Task.FromResult only satisfies the async signature.
		/// </summary>
		public async Task CollapseBranch() {
			this.Branch.Expanded = false;
			this.StateService.UpdateTreeState();
			this.StateHasChanged();
			await Task.FromResult(0);
		}
		/// <summary>
		/// Setting Expanded first and queuing a render, then pausing 10 ms, lets the spinner from
		/// GetIcon appear before LoadChildren runs. A node without children is marked loaded at
		/// once so no spinner is shown. The render calls are queued through InvokeAsync and not
		/// awaited.
		/// </summary>
		public async Task ExpandBranch() {
			this.Branch.Expanded = true;
			if(this.Branch.HasChildren) {
				InvokeAsync(() => {
					this.StateHasChanged();
				});
				await Task.Delay(10);
				await this.Branch.LoadChildren();
			}
			else {
				this.Branch.DataLoaded = true;
				this.Branch.ChildrenLoaded = true;
			}
			InvokeAsync(() => {
				this.StateHasChanged();
			});
		}
		/// <summary>
		/// Disabled items are ignored. Otherwise the item is marked selected and OnSelect receives
		/// this branch.
		/// </summary>
		public async Task SelectItem() {
			if(!this.Branch.Disabled) {
				this.Branch.Selected = true;
				await OnSelect.InvokeAsync(Branch);
			}
		}
		public void UpdateState() {
			this.StateHasChanged();
		}
		/// <summary>
		/// The URL "{refresh}" does not navigate. It looks up the parent from the tree root and
		/// raises OnSync with that parent, and the cast requires ParentId to have a value.
		/// </summary>
		public async Task NavigateTo() {
			System.Console.WriteLine("CourseTreeItem NavigateTo()");
			if(this.Branch.Url.HasValue()) {
				if(this.Branch.Url == "{refresh}") {
					var item = this.CsTree.GetItemById(this.CsTree.RootContent,(Guid)this.Branch.ParentId);
					if(item != null)
						await OnSync.InvokeAsync(item);
				}
				else {
					// The current base-relative path is compared with the URL after trimming
					// slashes. For example, with Url "/unit/intro/" and the browser already at
					// base + "unit/intro", nothing happens.
					if(NavigationManager.ToBaseRelativePath(NavigationManager.Uri) != Branch.Url.Trim('/')) {
						var isMobile = await JS.InvokeAsync<bool>("CoreHelpers.isMobile");
						// Menu items do not become the current page, so the tree highlight keeps
						// pointing at the page that owns the menu.
						if(Branch.IsMenuItem == false) {
							this.CurrentPageId = this.Branch.Id;
							this.StateService.UpdateTreeState();
						}
						// On mobile the tree panel is closed through JS before navigation starts.
						if(isMobile)
							await JS.InvokeVoidAsync("JsHelpers.closeTree", TreeLayoutId);
						this.NavigationManager.NavigateTo(Branch.Url);
						await OnNavigate.InvokeAsync(Branch);
					}
				}
			}
		}
		// RENDER
		protected override void OnAfterRender(bool isFirstRender) {
			if(isFirstRender) {
				ComponentReady = true;
			}
		}

		/// <summary>
		/// A missing Branch is replaced with an empty TreeItem built from the injected services, so
		/// the rest of the component can dereference it.
		/// </summary>
		protected override async Task OnParametersSetAsync() {
			await base.OnParametersSetAsync();
			if(this.Branch == null)
				this.Branch = new TreeItem(this.DataService, this.StateService, this.ClientRouteService, this.ClientRoutes, this.APIRouteService);
			// make sure this branch is expanded if it is current page
			if(this.Branch.Expanded || this.IsCurrentItem) {
				// The same rule as the render code: the root item outside every mode is not
				// auto-expanded unless StartWithChildren is set.
				if(this.CsTree.EditingMode || this.CsTree.MoveMode || this.CsTree.SelectMode || this.StartWithChildren
					|| this.Branch.Id.Equals(this.CsTree.RootContent.Id) == false) {
					await this.ExpandBranch();
				}
			}
		}
		/// <summary>
		/// Paired with the unsubscribe in Dispose. Without it, a disposed item would keep receiving
		/// tree-change renders.
		/// </summary>
		protected override void OnInitialized() {
			StateService.OnTreeChange += this.StateHasChanged;
			base.OnInitialized();
		}
		public void Dispose() {
			StateService.OnTreeChange -= this.StateHasChanged;
		}

		/// <summary>
		/// Produces one of three shapes. Without StartWithChildren, it renders the full item: its
		/// row and completion column in a grid, then a children container. With StartWithChildren,
		/// it skips the item's own row, showing CsLoading until children are loaded and then only
		/// the children.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder) {
			if(!this.StartWithChildren) {
				var isRootItem = this.Branch.Id.Equals(this.CsTree.RootContent.Id);
				var anyMode = this.CsTree.EditingMode || this.CsTree.MoveMode || this.CsTree.SelectMode;
				var dataAvailable = this.DataService != null && !this.DataService.PreviewMode;

				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "cs-tree-item", true);
				builder.AddAttribute(2, "depth", this.Branch.Depth);
				builder.AddAttribute(3, "class", this.Branch.Content != null && !this.Branch.Content.Published ? "disabled" : "");
				builder.OpenComponent<CsGrid>(4);
				// In editing mode the grid has one column. The progress column still renders but
				// gets the "hide" class.
				builder.AddAttribute(5, "Cols", this.CsTree.EditingMode ? "1fr" : "auto 2rem");
				builder.AddAttribute(6, "ColGap", "1rem");
				builder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder => {
					gridBuilder.OpenComponent<CsGridItem>(8);
					gridBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemBuilder => {
						BuildItemRow(itemBuilder, isRootItem, anyMode, dataAvailable);
					}));
					gridBuilder.CloseComponent();
					gridBuilder.OpenComponent<CsGridItem>(10);
					gridBuilder.AddAttribute(11, "AlignItems", "center");
					// The progress column is hidden in editing mode or for the root item, unless
					// move or select mode is active.
					gridBuilder.AddAttribute(12, "CssClass", !this.CsTree.MoveMode && !this.CsTree.SelectMode && (this.CsTree.EditingMode || isRootItem) ? "hide" : "");
					gridBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(progressBuilder => {
						progressBuilder.OpenElement(14, "div");
						progressBuilder.AddAttribute(15, "cs-row", true);
						progressBuilder.OpenElement(16, "div");
						progressBuilder.AddAttribute(17, "cs-progress-icon", true);
						progressBuilder.AddAttribute(18, "class", this.Branch.Disabled ? "disabled" : "");
						progressBuilder.AddContent(19, GetCompletionIcon());
						progressBuilder.CloseElement();
						progressBuilder.CloseElement();
					}));
					gridBuilder.CloseComponent();
				}));
				builder.CloseComponent();
				// The children container is emitted whether the branch is expanded or not, and
				// only its class changes. Collapsing therefore keeps the child components, and
				// their state, alive.
				if(!(this.Branch.Content is CourseCompletionContent)
					&& (this.Branch.HasChildren || this.Branch.HasListitems || (this.Branch.HasMenuItems && this.Branch.IsCurrentItem))
					&& (anyMode || !isRootItem)) {
					builder.OpenElement(20, "div");
					builder.AddAttribute(21, "cs-children", true);
					builder.AddAttribute(22, "class", this.Branch.Expanded ? "expanded" : "");
					BuildChildren(builder);
					builder.CloseElement();
				}
				builder.CloseElement();
			}
			else if(!(this.Branch.Content is CourseCompletionContent) && !this.Branch.ChildrenLoaded) {
				builder.OpenComponent<CsLoading>(23);
				builder.CloseComponent();
			}
			else if(!(this.Branch.Content is CourseCompletionContent)
				&& (this.Branch.HasChildren || this.Branch.HasListitems || (this.Branch.HasMenuItems && this.Branch.IsCurrentItem))) {
				BuildChildren(builder);
			}
		}

		/// <summary>
		/// Builds the row from up to four parts in order: the disclosure triangle slot, the icon
		/// slot, the label, and, for the current item, the menu panel. Sequence numbers are fixed
		/// per source position so Blazor can diff rows between renders.
		/// </summary>
		private void BuildItemRow(RenderTreeBuilder builder, bool isRootItem, bool anyMode, bool dataAvailable) {
			var isCompletionContent = this.Branch.Content is CourseCompletionContent;

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "cs-row", true);
			builder.AddAttribute(2, "class", this.IsCurrentItem && !this.Branch.MoveMode && !this.Branch.SelectMode && (this.CsTree.EditingMode || !isRootItem)
				? "showing-menu" + (this.Branch.HasMenuItems ? " has-menu-items" : "")
				: "");

			// When no triangle applies, a hidden placeholder fills the slot, so every row still
			// starts with an icon container.
			if(!this.Branch.IsMenuItem && !this.Branch.IsListItem && dataAvailable && !isCompletionContent && (anyMode || !isRootItem)) {
				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "cs-icon-container", true);
				builder.AddAttribute(5, "cs-triangle", true);
				builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.ToggleDisclosure));
				builder.OpenElement(7, "span");
				builder.OpenElement(8, "i");
				builder.AddAttribute(9, "class", GetDisclosureTriangle());
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			else {
				builder.AddMarkupContent(10, "<div cs-icon-container class=\"hidden\"><span></span></div>");
			}

			// The icon slot has four variants. In move or select mode the icon selects the item. A
			// regular accessible item toggles disclosure. A navigable item with a URL navigates.
			// Anything else is a static icon, marked inaccessible when needed.
			if(this.Branch.MoveMode || this.Branch.SelectMode) {
				builder.OpenElement(11, "div");
				builder.AddAttribute(12, "cs-icon-container", true);
				builder.AddAttribute(13, "cs-icon", true);
				builder.AddAttribute(14, "class", this.Branch.Disabled ? "disabled" : "clickable");
				builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SelectItem));
				builder.AddContent(16, GetIcon());
				builder.CloseElement();
			}
			else if(!this.Branch.IsMenuItem && !this.Branch.IsListItem && this.Branch.Accessible && dataAvailable && (anyMode || !isRootItem)) {
				builder.OpenElement(17, "div");
				builder.AddAttribute(18, "cs-icon-container", true);
				builder.AddAttribute(19, "cs-icon", true);
				builder.OpenElement(20, "a");
				builder.AddAttribute(21, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.ToggleDisclosure));
				builder.AddContent(22, GetIcon());
				builder.CloseElement();
				builder.CloseElement();
			}
			else if(this.Branch.Url.HasValue() && this.Branch.Accessible && dataAvailable) {
				builder.OpenElement(23, "div");
				builder.AddAttribute(24, "cs-icon-container", true);
				builder.AddAttribute(25, "cs-icon", true);
				builder.OpenElement(26, "a");
				builder.AddAttribute(27, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.NavigateTo));
				builder.AddContent(28, GetIcon());
				builder.CloseElement();
				builder.CloseElement();
			}
			else {
				builder.OpenElement(29, "div");
				builder.AddAttribute(30, "cs-icon-container", true);
				builder.AddAttribute(31, "cs-icon", true);
				builder.AddAttribute(32, "class", this.Branch.Accessible ? "" : "inaccessible");
				builder.AddContent(33, GetIcon());
				builder.CloseElement();
			}

			builder.OpenElement(40, "div");
			builder.AddAttribute(41, "cs-label", true);
			builder.AddAttribute(42, "class", this.Branch.Accessible ? "" : "inaccessible");
			if(this.Branch.MoveMode || this.Branch.SelectMode) {
				builder.OpenElement(43, "span");
				builder.AddAttribute(44, "class", this.Branch.Disabled ? "disabled" : "clickable");
				builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SelectItem));
				builder.AddContent(46, this.Branch.Label);
				builder.CloseElement();
			}
			else {
				// Completion content gets a fixed label, whose wording depends on editing mode,
				// instead of the branch label.
				var label = isCompletionContent
					? (this.CsTree.EditingMode ? "Course Completion Content" : "Certificate of Completion")
					: this.Branch.Label;
				// The current item's label is bold. It is a link only if it can be navigated in
				// the current mode or has units.
				if(this.IsCurrentItem) {
					if(this.Branch.Url.HasValue() && this.Branch.Accessible && dataAvailable && (anyMode || this.Branch.HasUnits)) {
						builder.OpenElement(47, "strong");
						builder.OpenElement(48, "a");
						builder.AddAttribute(49, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.NavigateTo));
						builder.AddContent(50, label);
						builder.CloseElement();
						builder.CloseElement();
					}
					else {
						builder.OpenElement(51, "strong");
						builder.OpenElement(52, "span");
						builder.AddContent(53, label);
						builder.CloseElement();
						builder.CloseElement();
					}
				}
				else {
					// Example: a non-current, accessible child with a URL, data available, no
					// units, no mode active and not completion content gives false and renders a
					// plain span. The root item is always a link.
					var showLink = isRootItem
						|| (this.CsTree.EditingMode && this.Branch.Id == Guid.Empty)
						|| (this.Branch.Url.HasValue()
							&& (this.Branch.Accessible || this.Branch.IsMenuItem || this.Branch.IsListItem)
							&& dataAvailable
							&& (anyMode || this.Branch.HasUnits || isCompletionContent));
					if(showLink) {
						builder.OpenElement(54, "a");
						builder.AddAttribute(55, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, this.NavigateTo));
						builder.AddContent(56, label);
						builder.CloseElement();
					}
					else {
						builder.OpenElement(57, "span");
						builder.AddContent(58, label);
						builder.CloseElement();
					}
				}
			}
			builder.CloseElement();

			// Menu items are shown only under the current item, never in move or select mode, and
			// not for the root item outside editing mode.
			if(!isCompletionContent && this.Branch.HasMenuItems && this.IsCurrentItem && !this.Branch.MoveMode && !this.Branch.SelectMode
				&& (this.CsTree.EditingMode || !isRootItem)) {
				builder.OpenElement(70, "div");
				builder.AddAttribute(71, "cs-menu-panel", true);
				foreach(var menuItem in this.Branch.Children.Where(c => c.IsMenuItem).OrderBy(o => o.SortOrder))
					BuildChildItem(builder, 72, menuItem, false);
				builder.CloseElement();
			}

			builder.CloseElement();
		}

		/// <summary>
		/// List items come first, ordered by SortOrder. Regular children follow, ordered by
		/// SortOrder and then DateCreated. Menu items are excluded here because BuildItemRow
		/// renders them in the menu panel. Only regular children receive OnSelect.
		/// </summary>
		private void BuildChildren(RenderTreeBuilder builder) {
			foreach(var listItem in this.Branch.Children.Where(c => c.IsListItem).OrderBy(o => o.SortOrder))
				BuildChildItem(builder, 100, listItem, false);
			foreach(var child in this.Branch.Children.Where(c => !c.IsMenuItem && !c.IsListItem).OrderBy(o => o.SortOrder).ThenBy(o => o.DateCreated))
				BuildChildItem(builder, 110, child, true);
		}

		/// <summary>
		/// Uses offsets 1 to 7 from the given base. The bases 72, 100 and 110 therefore never
		/// overlap (100 + 7 = 107 &lt; 110). Every item in a loop reuses the same sequence numbers,
		/// so siblings are matched by position when rerendering.
		/// </summary>
		private void BuildChildItem(RenderTreeBuilder builder, int sequence, TreeItem child, bool withSelect) {
			builder.OpenComponent<CsTreeItem>(sequence);
			builder.AddAttribute(sequence + 1, "Branch", child);
			builder.AddAttribute(sequence + 2, "CurrentPageId", this.CurrentPageId);
			builder.AddAttribute(sequence + 3, "CsTree", this.CsTree);
			builder.AddAttribute(sequence + 4, "TreeLayoutId", this.TreeLayoutId);
			builder.AddAttribute(sequence + 5, "OnNavigate", this.OnNavigate);
			if(withSelect)
				builder.AddAttribute(sequence + 6, "OnSelect", this.OnSelect);
			builder.AddAttribute(sequence + 7, "OnSync", this.OnSync);
			builder.CloseComponent();
		}
		
		/// <summary>
		/// Icon classes used by GetDisclosureTriangle.
		/// </summary>
		private string DisclosureOpenIconClass { get; } = "fas fa-chevron-down fa-fw";
		private string DisclosureClosedIconClass { get; } = "fas fa-chevron-right fa-fw";
		private string EmptyDisclosureOpenIconClass { get; } = "fal fa-chevron-right fa-fw";
		private string EmptyDisclosureClosedIconClass { get; } = "fal fa-chevron-right fa-fw";

	}

}
