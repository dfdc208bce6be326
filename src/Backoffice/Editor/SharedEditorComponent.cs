/*
 * Renders the collapsible Advanced Options panel shown with a content unit in the backoffice
 * editor, building its whole tree in BuildRenderTree. The expanded flag is stored on the bound
 * Content unit. When collapsed, rows stay in the tree and only gain a hide class, so captured
 * component references keep working. OnParametersSetAsync reads the ContentUnit attribute from the
 * unit's runtime type so the info row can show its Description. Deletion takes two steps: the
 * confirmation checkbox's OnChange runs DeleteCheck, which enables the captured button, and the
 * button's click hands Content to OnDeleteUnit.
 */
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Editor {
    public class SharedEditorComponent : ComponentBase {
        /// <summary>
        /// Format handed to Temporal.DateFormat for the Last Updated cell.
        /// </summary>
        private const Constants.DateFormats LastUpdatedFormat = (Constants.DateFormats)17;

        /// <summary>
        /// Unit being edited. BuildRenderTree dereferences it directly, so it must be set before
        /// rendering; DeleteUnit and OnParametersSetAsync accept null.
        /// </summary>
        [Parameter] public UnitBase Content { get; set; }
        [Parameter] public EventCallback<UnitBase> OnDeleteUnit { get; set; }

        // Refs
        public SfCheckboxComponent DisabledEditor { get; set; }
        public SfCheckboxComponent GroupWithNextUnitEditor { get; set; }
        public SfCheckboxComponent GroupWithPreviousUnitEditor { get; set; }
        public SfColorPickerComponent BackgroundColorEditor { get; set; }
        public SfColorPickerComponent WidgetColorEditor { get; set; }
        /// <summary>
        /// DeleteEditor and DeleteButton are filled by the reference captures in BuildRenderTree
        /// once the delete row renders, and are null before that. DeleteCheck runs only from that
        /// checkbox's own OnChange, after both captures exist.
        /// </summary>
        public SfCheckboxComponent DeleteEditor { get; set; }
        public SfButtonComponent DeleteButton { get; set; }

        /// <summary>
        /// ContentUnit attribute of Content's runtime type, refreshed in OnParametersSetAsync; its
        /// Description fills the Block Type cell.
        /// </summary>
        private ContentUnit attributes { get; set; }

        /// <summary>
        /// Flips the expanded flag stored on the unit itself, then asks for a re-render explicitly,
        /// because a call from outside this component's event callbacks does not trigger one on its
        /// own.
        /// </summary>
        public void ToggleExpanded() {
            Content.AdvancedExpanded = !Content.AdvancedExpanded;

            StateHasChanged();
        }

        /// <summary>
        /// Keeps the delete button in step with the confirmation checkbox: checked enables it and
        /// unchecked disables it. It acts directly on the captured button instance rather than
        /// waiting for the next render.
        /// </summary>
        public void DeleteCheck() {
            if (DeleteEditor.Value) {
                SysOut.WriteLine("ENABLED!");
                DeleteButton.SetEnabled();
            }
            else {
                SysOut.WriteLine("DISABLED!");
                DeleteButton.SetDisabled();
            }
        }

        /// <summary>
        /// Passes the current unit to the parent's OnDeleteUnit callback; when Content is null
        /// nothing is sent.
        /// </summary>
        public void DeleteUnit() {
            if (Content != null) {
                OnDeleteUnit.InvokeAsync(Content);
            }
        }

        protected override async Task OnParametersSetAsync() {
            await base.OnParametersSetAsync();

            if (Content != null) {
                // Re-read on every parameter set, so swapping Content for a unit of another type
                // updates the description. GetCustomAttribute yields null when the type has no
                // ContentUnit attribute, and a null Content leaves the previous value in place.
                attributes = Content.GetType().GetCustomAttribute<ContentUnit>();
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer's diff can match each frame with the
        /// same frame from the previous render. Each nested RenderFragment gets its own builder, so
        /// gaps between the numbers do no harm.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<SfGridComponent>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid => {
                // Header and visibility option
                grid.OpenComponent<SfGridItemComponent>(2);
                grid.AddAttribute(3, "CssClass", "new-section");
                grid.AddAttribute(4, "ChildContent", (RenderFragment)(section => {
                    section.OpenElement(5, "div");
                    // Collapsing adds the collapsed class: AdvancedExpanded false gives
                    // "editor-separator collapsed", true gives "editor-separator".
                    section.AddAttribute(6, "class", Content.AdvancedExpanded ? "editor-separator" : "editor-separator collapsed");
                    section.OpenElement(7, "h5");
                    // No StateHasChanged is needed here, because an EventCallback created with
                    // this as receiver re-renders the component after the handler runs.
                    section.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => {
                        Content.AdvancedExpanded = !Content.AdvancedExpanded;
                    }));
                    section.AddAttribute(9, "class", Content.AdvancedExpanded ? "" : "closed");
                    section.OpenElement(10, "span");
                    section.AddAttribute(11, "class", "disclosure");
                    section.OpenElement(12, "i");
                    // The disclosure icon is rotated 180 degrees when expanded and 90 degrees when
                    // collapsed.
                    section.AddAttribute(13, "class", "fas fa-triangle " + (Content.AdvancedExpanded ? "fa-rotate-180" : "fa-rotate-90"));
                    section.CloseElement();
                    section.CloseElement();
                    section.AddContent(14, "Advanced Options");
                    section.CloseElement();
                    section.AddMarkupContent(16, "<p>Information and advanced control</p>");
                    section.CloseElement();

                    section.OpenComponent<SfCheckboxComponent>(18);
                    section.AddAttribute(19, "TabpHorizontalLabelColumnWidthPct", 30d);
                    section.AddAttribute(20, "TablHorizontalLabelColumnWidthPct", 20d);
                    section.AddAttribute(21, "Label", "Disabled");
                    section.AddAttribute(22, "Help", "When set this unit is not visible");
                    section.AddAttribute(23, "TrueLabel", "Yes, disable and hide this block");
                    section.AddAttribute(24, "FalseLabel", "No, this block is visible");
                    // The checkbox is hidden by class rather than left out of the tree, so it and
                    // its captured reference survive collapsing.
                    section.AddAttribute(25, "CssClass", Content.AdvancedExpanded ? "" : "hide");
                    section.AddAttribute(26, "Value", Content.Disabled);
                    // Writes the choice straight onto the unit; on each render the checkbox's
                    // Value is read back from Content.Disabled.
                    section.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => {
                        Content.Disabled = value;
                    }));
                    section.AddComponentReferenceCapture(28, value => DisabledEditor = (SfCheckboxComponent)value);
                    section.CloseComponent();
                }));
                grid.CloseComponent();

                // Delete option
                grid.OpenComponent<SfGridItemComponent>(30);
                // Same show/hide rule as the header section: the row stays rendered and only gains
                // hide when collapsed.
                grid.AddAttribute(31, "CssClass", Content.AdvancedExpanded ? "editor-row" : "editor-row hide");
                grid.AddAttribute(32, "ChildContent", (RenderFragment)(row => {
                    row.OpenComponent<SfGridComponent>(33);
                    row.AddAttribute(34, "TabpCols", "30fr 70fr");
                    row.AddAttribute(35, "TablCols", "20fr 80fr");
                    row.AddAttribute(36, "RowGap", "0.75rem");
                    row.AddAttribute(37, "ColGap", "2rem");
                    row.AddAttribute(38, "ChildContent", (RenderFragment)(columns => {
                        columns.OpenComponent<SfGridItemComponent>(39);
                        columns.AddAttribute(40, "ChildContent", (RenderFragment)(labelCell => {
                            labelCell.OpenComponent<SfGridComponent>(41);
                            labelCell.AddAttribute(42, "RowGap", "0.25rem");
                            labelCell.AddAttribute(43, "ChildContent", (RenderFragment)(labels => {
                                labels.OpenComponent<SfGridItemComponent>(44);
                                labels.AddAttribute(45, "ChildContent", (RenderFragment)(item => {
                                    item.AddMarkupContent(46, "<label sf-control-label>Delete Block</label>");
                                }));
                                labels.CloseComponent();
                                labels.OpenComponent<SfGridItemComponent>(48);
                                labels.AddAttribute(49, "ChildContent", (RenderFragment)(item => {
                                    item.AddMarkupContent(50, "<small sf-control-label>Are you sure you want to delete this block?</small>");
                                }));
                                labels.CloseComponent();
                            }));
                            labelCell.CloseComponent();
                        }));
                        columns.CloseComponent();

                        columns.OpenComponent<SfGridItemComponent>(52);
                        columns.AddAttribute(53, "ChildContent", (RenderFragment)(controls => {
                            controls.OpenComponent<SfButtonComponent>(54);
                            controls.AddAttribute(55, "ButtonClass", "delete-button");
                            controls.AddAttribute(56, "Label", "DELETE NOW");
                            // The button starts disabled and on each render follows the state of
                            // the confirmation checkbox read through the captured reference.
                            controls.AddAttribute(57, "Disabled", !(DeleteEditor?.Value ?? false));
                            controls.AddAttribute(58, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteUnit));
                            controls.AddComponentReferenceCapture(59, value => DeleteButton = (SfButtonComponent)value);
                            controls.CloseComponent();

                            controls.OpenComponent<SfCheckboxComponent>(61);
                            controls.AddAttribute(62, "CssClass", "delete-option");
                            controls.AddAttribute(63, "TrueLabel", "Yes, delete this block");
                            controls.AddAttribute(64, "FalseLabel", "No, keep this block");
                            // Each change runs DeleteCheck, which at once enables or disables the
                            // button captured above.
                            controls.AddAttribute(65, "OnChange", EventCallback.Factory.Create<SfFormControlComponent>(this, DeleteCheck));
                            // DeleteCheck and the button's Disabled attribute both read this
                            // capture. On first render it is still null, so the button starts
                            // disabled.
                            controls.AddComponentReferenceCapture(66, value => DeleteEditor = (SfCheckboxComponent)value);
                            controls.CloseComponent();
                        }));
                        columns.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                grid.CloseComponent();

                // Block information
                grid.OpenComponent<SfGridItemComponent>(68);
                grid.AddAttribute(69, "CssClass", Content.AdvancedExpanded ? "editor-row" : "editor-row hide");
                grid.AddAttribute(70, "ChildContent", (RenderFragment)(row => {
                    row.OpenElement(71, "div");
                    row.AddAttribute(72, "class", "block-info");
                    row.OpenComponent<SfGridComponent>(73);
                    row.AddAttribute(74, "Cols", "7rem auto");
                    row.AddAttribute(75, "ColGap", "1.5rem");
                    row.AddAttribute(76, "RowGap", "0.5rem");
                    row.AddAttribute(77, "ChildContent", (RenderFragment)(info => {
                        info.OpenComponent<SfGridItemComponent>(78);
                        info.AddAttribute(79, "ChildContent", (RenderFragment)(item => {
                            item.AddMarkupContent(80, "<label>Block Type:</label>");
                        }));
                        info.CloseComponent();
                        info.OpenComponent<SfGridItemComponent>(82);
                        info.AddAttribute(83, "ChildContent", (RenderFragment)(item => {
                            // Needs attributes to be non-null, meaning the unit's type must carry
                            // a ContentUnit attribute.
                            item.AddContent(84, attributes.Description);
                        }));
                        info.CloseComponent();
                        info.OpenComponent<SfGridItemComponent>(86);
                        info.AddAttribute(87, "ChildContent", (RenderFragment)(item => {
                            item.AddMarkupContent(88, "<label>Last Updated:</label>");
                        }));
                        info.CloseComponent();
                        info.OpenComponent<SfGridItemComponent>(90);
                        info.AddAttribute(91, "ChildContent", (RenderFragment)(item => {
                            // The cast requires the unit to derive from DataEntity. LastUpdated is
                            // converted to local time before formatting, and a missing value shows
                            // "Never".
                            var entity = (DataEntity)Content;
                            item.AddContent(92, entity.LastUpdated.HasValue
                                ? Temporal.DateFormat(entity.LastUpdated.Value.ToLocalTime(), LastUpdatedFormat)
                                : "Never");
                        }));
                        info.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.CloseElement();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Pairs of display label and lowercase value; WidgetOptions below holds the same seven
        /// pairs.
        /// </summary>
        public Dictionary<string, string> Options = new Dictionary<string, string>
        {
            { "Dark", "dark" },
            { "White", "white" },
            { "Light", "light" },
            { "Primary", "primary" },
            { "Secondary", "secondary" },
            { "Tertiary", "tertiary" },
            { "Quaternary", "quaternary" }
        };

        public Dictionary<string, string> WidgetOptions = new Dictionary<string, string>
        {
            { "Dark", "dark" },
            { "White", "white" },
            { "Light", "light" },
            { "Primary", "primary" },
            { "Secondary", "secondary" },
            { "Tertiary", "tertiary" },
            { "Quaternary", "quaternary" }
        };

        /// <summary>
        /// Each instance gets its own identifier, built from a new GUID when the component is
        /// constructed.
        /// </summary>
        public string id = Strings.GuidToId( Guid.NewGuid() );
    }
}
