/*
 * Renders the title bar for one content unit in a back-office editor, as a Blazor component whose
 * markup is built by hand with a RenderTreeBuilder. Each time parameters arrive, the unit's
 * ContentUnit attribute is read by reflection, and the render takes the icon color and icon class
 * from it. Section units get CSS custom properties for border, background and text color, and
 * spacer units show their size after the name. Pressing the mouse on the disclosure triangle flips
 * Content.Expanded and passes the new state with PairingId to a JavaScript helper.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Tewr.Blazor.FileReader;
using unit = Garmerio.API.Models.Content.UnitBase;

namespace Garmerio.Components.Backoffice.Editor
{
    public class UnitDragbarComponent : ComponentBase
    {
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        [Inject] IConfiguration Configuration { get; set; }
        
        [Parameter] public unit Content { get; set; }
        [Parameter] public string PairingId { get; set; }

        [Parameter] public EventCallback<unit> OnDeleteUnit { get; set; }
        
        
        
        public SfTextboxComponent NameEditor { get; set; }
        
        /// <summary>
        /// Flips the flag before the interop call, so the helper gets the new state. Because the
        /// callback is made with EventCallback.Factory for this component, Blazor re-renders
        /// afterwards, and the triangle and the collapsed class follow the new value.
        /// </summary>
        async Task ToggleUnit()
        {
            Content.Expanded = !Content.Expanded;
            await JS.InvokeVoidAsync("JsHelpers.toggleUnit", PairingId, Content.Expanded);
        }
        
        /// <summary>
        /// Filled from the runtime type of Content, not the declared type. It keeps its previous
        /// value when Content is null.
        /// </summary>
        ContentUnit attributes { get; set; }
        
        Guid id = Guid.NewGuid();
        
        /// <summary>
        /// Nothing in this class changes it, so the draggable class is added on every render.
        /// </summary>
        bool IsDraggable { get; set; } = true;
        
        string previewUrl { get; set; } = "";
        
        
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            
            if (Content != null)
            {
                // Reflection runs again on every parameter update, so a new unit of another type
                // gets its own icon settings.
                attributes = Content.GetType().GetCustomAttribute<ContentUnit>();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // For a section with BackgroundColor "primary", this gives "var(--sf-color-primary)".
            // The casts to SectionUnit happen only when IsSection is true, and other units get a
            // transparent background.
            string backgroundColor = Content.IsSection ? "var(--sf-color-" + ((SectionUnit)Content).BackgroundColor + ")" : "transparent";
            string foregroundColor = "var(--sf-color-" + (Content.IsSection ? ((SectionUnit)Content).ForegroundColor : "dark") + ")";
            // An empty or "white" background counts as light. The text is then forced to dark, and
            // the border uses the medium color instead of the background, so the bar still has a
            // visible edge.
            bool lightSection = Content.IsSection && (((SectionUnit)Content).BackgroundColor == "" || ((SectionUnit)Content).BackgroundColor == "white");

            if (lightSection)
            {
                foregroundColor = "var(--sf-color-dark)";
            }

            // Sequence numbers are fixed literals so that Blazor can match elements between
            // renders when it diffs the tree.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", Strings.GuidToId(Content.Id));
            builder.AddAttribute(2, "pairingid", PairingId);
            // For example, an expanded, enabled section that is not a spacer gets the classes
            // "dragbar is-section draggable".
            builder.AddAttribute(3, "class", "dragbar"
                + (Content.IsSection ? " is-section" : "")
                + (Content.Expanded ? "" : " collapsed")
                + (Content.Disabled ? " disabled" : "")
                + (Content.IsSpacer ? " is-spacer" : "")
                + (IsDraggable ? " draggable" : ""));
            // Only sections get inline custom properties, and other units get an empty style.
            builder.AddAttribute(4, "style", Content.IsSection
                ? "--border-color: " + (lightSection ? "var(--sf-color-medium)" : backgroundColor) + "; --background-color: " + backgroundColor + "; --color: " + foregroundColor + ";"
                : "");

            builder.OpenComponent<SfGridComponent>(5);
            // Five columns: disclosure, icon, label, then two empty items that fill the last two
            // tracks.
            builder.AddAttribute(6, "Cols", "1rem 1.5rem auto 1.5rem 1rem");
            builder.AddAttribute(7, "ColGap", "1rem");
            builder.AddAttribute(8, "CssClass", "title-bar");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<SfGridItemComponent>(10);
                grid.AddAttribute(11, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(12, "span");
                    item.AddAttribute(13, "class", "disclosure");
                    item.AddAttribute(14, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleUnit));
                    item.OpenElement(15, "i");
                    // The triangle turns 180 degrees when expanded and 90 degrees when collapsed.
                    item.AddAttribute(16, "class", "fas fa-triangle " + (Content.Expanded ? "fa-rotate-180" : "fa-rotate-90"));
                    item.CloseElement();
                    item.CloseElement();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(17, "\r\n        ");

                grid.OpenComponent<SfGridItemComponent>(18);
                grid.AddAttribute(19, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(20, "span");
                    item.AddAttribute(21, "class", "icon");
                    // With IconColor "blue", the badge uses var(--sf-color-blue) and the glyph
                    // uses var(--sf-color-blue-contrast).
                    item.AddAttribute(22, "style", "background-color: var(--sf-color-" + attributes.IconColor + ");");
                    item.OpenElement(23, "i");
                    item.AddAttribute(24, "class", attributes.IconClass);
                    item.AddAttribute(25, "style", "color: var(--sf-color-" + attributes.IconColor + "-contrast);");
                    item.CloseElement();
                    item.CloseElement();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(26, "\r\n        ");

                grid.OpenComponent<SfGridItemComponent>(27);
                grid.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
                {
                    // A spacer renders as "Name: size" in its own styled label. The return skips
                    // the plain label below, so only one label is emitted.
                    if (Content.IsSpacer)
                    {
                        item.OpenElement(29, "div");
                        item.AddAttribute(30, "class", "label spacer-bar");
                        item.AddContent(31, Content.Name);
                        item.AddContent(32, ": ");
                        item.AddContent(33, ((SpacerUnit)Content).SpacerSize);
                        item.CloseElement();
                        return;
                    }

                    item.OpenElement(34, "div");
                    item.AddAttribute(35, "class", "label");
                    item.AddContent(36, Content.Name);
                    item.CloseElement();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(37, "\r\n        ");

                // These empty items keep the fourth and fifth grid columns filled, which keeps the
                // label centered between fixed-width edges.
                grid.OpenComponent<SfGridItemComponent>(38);
                grid.CloseComponent();
                grid.AddMarkupContent(39, "\r\n        ");

                grid.OpenComponent<SfGridItemComponent>(40);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
