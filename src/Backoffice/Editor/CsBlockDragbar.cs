/*
 * Renders the title bar of one content unit in the block editor, along with the popup used to
 * rename that unit. OnParametersSetAsync reads the unit's ContentUnit attribute and its expanded
 * flag, and BuildRenderTree uses both to build the bar's CSS class, icon and label. Pressing the
 * chevron runs ToggleUnit, which flips the expanded state on the unit and asks the JS helper to
 * show or hide the element tied to PairingId. The edit icon opens an overlay and a name box by
 * adding CSS classes through JS; Save writes the box's text to Content.Name, and Save or an
 * overlay click hides both again.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace Garmerio.Components.Backoffice.Editor {
    public class CsBlockDragbar : ComponentBase {
        [Inject] protected Services.IStateService StateService { get; set; }

        [Inject] protected IJSRuntime JS { get; set; }

        /// <summary>
        /// The unit this bar shows. It must be set, and its runtime type must carry ContentUnit,
        /// before rendering, because BuildRenderTree reads both without checks.
        /// </summary>
        [Parameter] public UnitBase Content { get; set; }
        /// <summary>
        /// The property editor of the same unit; ToggleUnit walks its Properties to find rich text
        /// fields that need rendering again.
        /// </summary>
        [Parameter] public CsContentProperties ContentPropertiesComponent { get; set; }
        /// <summary>
        /// Shared with the owning CsBlockEditor, which uses it as the id of its body element; the
        /// JS toggle call and the chevron's id are keyed by it.
        /// </summary>
        [Parameter] public string PairingId { get; set; }
        [Parameter] public EventCallback<UnitBase> OnDeleteUnit { get; set; }

        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it is only available after the
        /// first render; EditName and SaveName read it.
        /// </summary>
        public CsTextbox NameEditor { get; set; }

        private Guid id = Guid.NewGuid();

        [Inject]
        private IConfiguration Configuration {
            get; set;
        }

        /// <summary>
        /// Starts true and is not changed in this class, so the bar always gets the draggable
        /// class.
        /// </summary>
        private bool IsDraggable { get; set; } = true;
        private string previewUrl { get; set; } = "";

        /// <summary>
        /// ContentUnit attribute of Content's runtime type, supplying the root-level flag, icon
        /// class, icon colour and block name; it stays null until OnParametersSetAsync has seen a
        /// non-null Content.
        /// </summary>
        private ContentUnit attributes { get; set; }

        private string oldName { get; set; }

        /// <summary>
        /// Local copy of Content.Expanded, kept in step in both directions so a re-render and the
        /// unit agree on the state.
        /// </summary>
        private bool _expanded { get; set; }

        /// <summary>
        /// Writes the new state to the unit so it survives later parameter sets, then lets JS show
        /// or hide the body. Only when opening, every property whose attribute is exactly
        /// RichTextField has its control cast to CsRichTextEditor, and RenderEditor is awaited on
        /// each in turn.
        /// </summary>
        private async Task ToggleUnit() {
            _expanded = !_expanded;
            Content.Expanded = _expanded;

            await JS.InvokeVoidAsync("JsHelpers.toggleUnit", PairingId, _expanded);

            if (_expanded) {
                foreach (CsContentProperties.FormProperty property in
                    ContentPropertiesComponent.Properties) {
                    // Exact type comparison, so an attribute whose type derives from RichTextField
                    // does not match.
                    if (property.Attributes.GetType() == typeof(RichTextField)) {
                        await ((CsRichTextEditor) property.Control).RenderEditor();
                    }
                }
            }
        }

        /// <summary>
        /// Loads the saved name into the textbox before showing it, so the box starts from the
        /// stored value and not from text left by an earlier cancelled edit.
        /// </summary>
        private async Task EditName() {
            oldName = Content.Name;

            await NameEditor.SetValue(oldName);

            // Showing works by adding the show class to the two elements whose ids derive from the
            // unit id; CloseEditName removes that same class from both.
            await JS.InvokeVoidAsync("CoreHelpers.addClass", Strings.GuidToId(Content.Id) + "-overlay" , "show");
            await JS.InvokeVoidAsync("CoreHelpers.addClass", Strings.GuidToId(Content.Id) + "-name-input", "show");
        }

        /// <summary>
        /// Discards the edit: Content.Name is left unchanged, and the textbox text is overwritten
        /// at the next EditName.
        /// </summary>
        private async Task CancelEditName() {
            await CloseEditName();
        }

        private async Task CloseEditName() {
            await JS.InvokeVoidAsync("CoreHelpers.removeClass", Strings.GuidToId(Content.Id) + "-overlay" , "show");
            await JS.InvokeVoidAsync("CoreHelpers.removeClass", Strings.GuidToId(Content.Id) + "-name-input", "show");
        }

        private async Task SaveName() {
            Content.Name = NameEditor.Value;

            await CloseEditName();
        }

        /// <summary>
        /// Runs on every parameter set, so a new Content instance brings its own attribute and
        /// expanded state; if Content is null, both keep their previous values.
        /// </summary>
        protected override async Task OnParametersSetAsync() {
            await base.OnParametersSetAsync();

            if (Content != null) {
                attributes = Content.GetType().GetCustomAttribute(typeof(ContentUnit)) as ContentUnit;
                _expanded = Content.Expanded;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // Each class is appended with a leading space and the result is trimmed. For example,
            // a root-level, expanded, enabled, non-spacer unit gives " is-section draggable",
            // which is rendered as "is-section draggable".
            string cssClass = (attributes.IsRootLevel ? " is-section" : "")
                + (_expanded ? "" : " collapsed")
                + (Content.Disabled ? " disabled" : "")
                + (Content.IsSpacer ? " is-spacer" : "")
                + (IsDraggable ? " draggable" : "");

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-block-dragbar", true);
            // The overlay and name-input elements reuse this unit-derived id with suffixes, so the
            // JS helpers can address each of them.
            builder.AddAttribute(2, "id", Strings.GuidToId(Content.Id));
            builder.AddAttribute(3, "pairingid", PairingId);
            builder.AddAttribute(4, "class", cssClass.Trim());

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "id", Strings.GuidToId(Content.Id) + "db");

            builder.OpenComponent<CsGrid>(7);
            builder.AddAttribute(8, "Cols", "1rem 1.75rem auto");
            builder.AddAttribute(9, "ColGap", "1rem");
            builder.AddAttribute(10, "CssClass", "title-bar");
            // Three columns (chevron, icon, label), matching the three CsGridItem blocks below.
            builder.AddAttribute(11, "ChildContent", (RenderFragment) (grid => {
                grid.OpenComponent<CsGridItem>(12);
                grid.AddAttribute(13, "ChildContent", (RenderFragment) (item => {
                    item.OpenElement(14, "span");
                    item.AddAttribute(15, "class", "disclosure");
                    item.AddAttribute(16, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleUnit));
                    item.OpenElement(17, "i");
                    // fa-rotate-90 turns the chevron while the unit is expanded; the id lets
                    // script reach the chevron through PairingId.
                    item.AddAttribute(18, "class", "fas fa-chevron-right" + (_expanded ? " fa-rotate-90" : ""));
                    item.AddAttribute(19, "id", PairingId + "-chevron");
                    item.CloseElement();
                    item.CloseElement();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(20);
                grid.AddAttribute(21, "ChildContent", (RenderFragment) (item => {
                    item.OpenElement(22, "span");
                    item.AddAttribute(23, "class", "icon");
                    // The background and glyph colours come from CSS variables named after the
                    // attribute's IconColor, with the matching -contrast variable used for the
                    // glyph.
                    item.AddAttribute(24, "style", "background-color: var(--cs-color-" + attributes.IconColor + ");");
                    item.OpenElement(25, "i");
                    item.AddAttribute(26, "class", attributes.IconClass);
                    item.AddAttribute(27, "style", "color: var(--cs-color-" + attributes.IconColor + "-contrast);");
                    item.CloseElement();
                    item.CloseElement();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(28);
                grid.AddAttribute(29, "ChildContent", (RenderFragment) (item => {
                    item.OpenElement(30, "div");
                    item.AddAttribute(31, "class", "label");
                    item.OpenElement(32, "strong");
                    item.AddContent(33, attributes.BlockName);
                    item.CloseElement();
                    item.AddContent(34, " — ");
                    item.AddContent(35, Content.Name);
                    item.OpenElement(36, "i");
                    item.AddAttribute(37, "class", "fal fa-edit");
                    item.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditName));
                    item.CloseElement();
                    item.CloseElement();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // The overlay and name input are rendered as siblings after the bar's root element and
            // stay hidden until EditName adds the show class.
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "id", Strings.GuidToId(Content.Id) + "-overlay");
            builder.AddAttribute(41, "class", "overlay");
            // Stops the click from bubbling to ancestor elements, then closes the popup without
            // saving.
            builder.AddEventStopPropagationAttribute(42, "onclick", true);
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEditName));
            builder.CloseElement();

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "id", Strings.GuidToId(Content.Id) + "-name-input");
            builder.AddAttribute(46, "class", "name-input");

            builder.OpenComponent<CsGrid>(47);
            builder.AddAttribute(48, "TabpCols", "auto auto");
            builder.AddAttribute(49, "RowGap", "1.5rem");
            builder.AddAttribute(50, "ColGap", "1.5rem");
            builder.AddAttribute(51, "ChildContent", (RenderFragment) (grid => {
                grid.OpenComponent<CsGridItem>(52);
                grid.AddAttribute(53, "ChildContent", (RenderFragment) (item => {
                    item.OpenComponent<CsTextbox>(54);
                    item.AddAttribute(55, "TabpHorizontalLabelColumnWidthRem", 12d);
                    item.AddAttribute(56, "TablHorizontalLabelColumnWidthRem", 12d);
                    item.AddAttribute(57, "Label", "Block Name");
                    item.AddAttribute(58, "Help", "Name for the block; shown in the editor title bar");
                    // The capture assigns NameEditor once the textbox exists, and EditName and
                    // SaveName depend on it.
                    item.AddComponentReferenceCapture(59, value => NameEditor = (CsTextbox) value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(60);
                grid.AddAttribute(61, "ChildContent", (RenderFragment) (item => {
                    item.OpenComponent<CsButton>(62);
                    item.AddAttribute(63, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, SaveName));
                    item.AddAttribute(64, "Label", "Save");
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
