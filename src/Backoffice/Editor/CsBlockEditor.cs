/*
 * Renders one content unit as an editable block: a CsBlockDragbar title bar followed by a body
 * with Content and Settings tabs, the unit's property editors and, unless hidden, the shared
 * advanced editor. A per-instance PairingId links the bar and the body: it is the body's element
 * id, it is handed to the bar for its JS toggle, and the tab switches here use it too. Child
 * components are held through reference captures, and the first render is followed by a re-render
 * so that those references reach the bar and the scroll default can be applied. From
 * initialization until disposal, the component re-renders whenever the state service raises
 * OnUnitsChange.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Garmerio.API.Models.Attributes;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;
using Microsoft.JSInterop.Infrastructure;

namespace Garmerio.Components.Backoffice.Editor {
    public class CsBlockEditor : ComponentBase, IDisposable {
        /// <summary>
        /// Generated anew for each editor instance, so two editors on one page do not share DOM ids
        /// or JS targets.
        /// </summary>
        private string PairingId = Strings.GuidToId(Guid.NewGuid());
        public Type ContentType = null;

        [Inject] protected Services.IStateService StateService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }

        public CsTextbox UnitName { get; set; }

        [Parameter] public UnitBase Content { get; set; }
        [Parameter] public CsContentProperties.FormProperty Property { get; set; }
        [Parameter] public EventCallback<CsBlockEditor> OnDeleteUnit { get; set; }
        [Parameter] public bool ShowUnpublished { get; set; }

        /// <summary>
        /// Set by reference captures during rendering. SharedProperties stays null when
        /// HideAdvancedOptions keeps CsSharedEditor out of the tree.
        /// </summary>
        public CsContentProperties ContentProperties { get; set; }
        public CsSharedEditor SharedProperties { get; set; }
        public CsBlockDragbar DragBar { get; set; }

        /// <summary>
        /// Records the tab on the unit, so OnParametersSetAsync keeps it and the class in
        /// BuildRenderTree follows it, then lets JS switch the visible tab on the element with this
        /// PairingId.
        /// </summary>
        private async Task SetContentTab() {
            Content.ContentTab = "content";
            await JS.InvokeVoidAsync("JsHelpers.setContentTab", PairingId, Content.ContentTab);
        }

        private async Task SetSettingsTab() {
            Content.ContentTab = "settings";
            await JS.InvokeVoidAsync("JsHelpers.setContentTab", PairingId, Content.ContentTab);
        }

        /// <summary>
        /// Runs after the first render, when the reference captures have been assigned. A unit type
        /// marked DefaultScrollable turns on the shared editor's scrollable option, which is
        /// skipped when that editor is not rendered. StateHasChanged then renders again so that
        /// ContentProperties, still null during the first BuildRenderTree, is passed to the drag
        /// bar.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender) {
            if (isFirstRender && Content != null) {
                ContentUnit unitAttributes = (ContentUnit) Content.GetType().GetCustomAttribute(typeof(ContentUnit));
                if (unitAttributes.DefaultScrollable && SharedProperties != null) {
                    SharedProperties.ScrollableEditor.SetValue(true);
                }

                StateHasChanged();
            }

            await Task.FromResult(0);
        }

        protected override async Task OnParametersSetAsync() {
            await base.OnParametersSetAsync();

            // A unit with no tab set opens on the content tab; a tab already chosen is kept.
            if (Content != null) {
                if (Content.ContentTab.IsEmpty()) {
                    Content.ContentTab = "content";
                }
            }
        }

        protected override void OnInitialized() {
            // Each change of units in the shared state re-renders this editor. Dispose removes the
            // same handler, so the service does not keep calling into a disposed component.
            StateService.OnUnitsChange += StateHasChanged;

            base.OnInitialized();
        }

        public void Dispose() {
            StateService.OnUnitsChange -= StateHasChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // Nothing is rendered until the unit exists and has an id, because the ids of the bar
            // and its popup elements derive from Content.Id.
            if (Content == null || !Content.Id.HasValue) {
                return;
            }

            // The same attribute lookup the bar performs; here it decides the root-level class and
            // whether the advanced options are shown.
            ContentUnit unitAttributes = (ContentUnit) Content.GetType().GetCustomAttribute(typeof(ContentUnit));

            builder.OpenComponent<CsBlockDragbar>(0);
            // Null on the first render; the re-render triggered from OnAfterRenderAsync supplies
            // the captured instance.
            builder.AddAttribute(1, "ContentPropertiesComponent", ContentProperties);
            builder.AddAttribute(2, "PairingId", PairingId);
            // Both delete callbacks pass this editor, not the unit, to the parent's OnDeleteUnit.
            builder.AddAttribute(3, "OnDeleteUnit", EventCallback.Factory.Create<UnitBase>(this, () => OnDeleteUnit.InvokeAsync(this)));
            builder.AddAttribute(4, "Content", Content);
            builder.AddComponentReferenceCapture(5, value => DragBar = (CsBlockDragbar) value);
            builder.CloseComponent();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "cs-block-editor", true);
            builder.AddAttribute(8, "id", PairingId);
            // The class follows Content.ContentTab and is not trimmed. For example, tab "settings"
            // on a collapsed, enabled, root-level unit gives "showing-settings collapsed
            // is-section".
            builder.AddAttribute(9, "class", "showing-" + Content.ContentTab + " "
                + (!Content.Expanded ? "collapsed" : "") + " "
                + (Content.Disabled ? " disabled" : "")
                + (unitAttributes.IsRootLevel ? " is-section" : "")
                + (Content.IsSpacer ? " is-spacer" : ""));

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "block-property-wrapper", true);

            builder.OpenComponent<CsGrid>(12);
            builder.AddAttribute(13, "Cols", "1fr 1fr");
            builder.AddAttribute(14, "CssClass", "content-block-tabs");
            builder.AddAttribute(15, "ChildContent", (RenderFragment) (grid => {
                grid.OpenComponent<CsGridItem>(16);
                grid.AddAttribute(17, "ChildContent", (RenderFragment) (item => {
                    item.OpenElement(18, "a");
                    item.AddAttribute(19, "class", "content-tab" + (Content.ContentTab == "content" ? " active" : ""));
                    item.AddAttribute(20, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, SetContentTab));
                    item.AddMarkupContent(21, "<i class=\"fal fa-edit\"></i>");
                    item.AddMarkupContent(22, "<span>Content</span>");
                    item.CloseElement();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(23);
                grid.AddAttribute(24, "ChildContent", (RenderFragment) (item => {
                    item.OpenElement(25, "a");
                    item.AddAttribute(26, "class", "settings-tab" + (Content.ContentTab == "settings" ? " active" : ""));
                    item.AddAttribute(27, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, SetSettingsTab));
                    item.AddMarkupContent(28, "<i class=\"fal fa-cog\"></i>");
                    item.AddMarkupContent(29, "<span>Settings</span>");
                    item.CloseElement();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "block-properties", true);

            builder.OpenComponent<CsGrid>(32);
            builder.AddAttribute(33, "ChildContent", (RenderFragment) (grid => {
                grid.OpenComponent<CsContentProperties>(34);
                grid.AddAttribute(35, "ShowUnpublished", ShowUnpublished);
                // The unit is passed cast to DataEntity, and drag handles are turned off for
                // properties inside the block.
                grid.AddAttribute(36, "Content", (DataEntity) Content);
                grid.AddAttribute(37, "AllowDragables", false);
                grid.AddComponentReferenceCapture(38, value => ContentProperties = (CsContentProperties) value);
                grid.CloseComponent();

                // Unit types marked HideAdvancedOptions get no shared editor, which also leaves
                // SharedProperties null.
                if (!unitAttributes.HideAdvancedOptions) {
                    grid.OpenComponent<CsSharedEditor>(39);
                    grid.AddAttribute(40, "OnDeleteUnit", EventCallback.Factory.Create<UnitBase>(this, () => OnDeleteUnit.InvokeAsync(this)));
                    grid.AddAttribute(41, "Content", Content);
                    grid.AddComponentReferenceCapture(42, value => SharedProperties = (CsSharedEditor) value);
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // Closes block-properties, the property wrapper and the cs-block-editor root, in that
            // order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
