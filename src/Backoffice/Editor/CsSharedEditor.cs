/*
 * Renders the shared settings block for one content unit in the back-office editor. It shows a
 * collapsible "General Settings" header, then rows for Disabled, Margins (left out for layout
 * blocks), Scrollable and a confirmed Delete. The checkbox rows write straight into Content
 * through ValueChanged. The margin choice flows through OnMarginSizeChange. Component references
 * captured during rendering let the confirm checkbox enable the delete button, which then raises
 * OnDeleteUnit with the unit. Every row carries a class built from the unit's id, so the header's
 * inline script can hide and show them together. Content must be set before rendering, because
 * BuildRenderTree reads it without a null check.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Editor
{
    public class CsSharedEditor : ComponentBase
    {
        [Parameter]
        public UnitBase Content { get; set; }
        [Parameter]
        public EventCallback<UnitBase> OnDeleteUnit { get; set; }

        /// <summary>
        /// These are filled by AddComponentReferenceCapture during rendering and stay null until
        /// the first render has run.
        /// </summary>
        public CsCheckbox DisabledEditor { get; set; }
        public CsListInput MarginSizeEditor { get; set; }
        public CsCheckbox ScrollableEditor { get; set; }
        public CsCheckbox DeleteEditor { get; set; }
        public CsButton DeleteButton { get; set; }

        /// <summary>
        /// Holds the ContentUnit attribute of the concrete Content type, refreshed each time
        /// parameters are set.
        /// </summary>
        private API.Models.Attributes.ContentUnit attributes { get; set; }

        /// <summary>
        /// Wraps the current margin in a one-element array for the list's DefaultValues, mapping
        /// null to "" so "None" is preselected.
        /// </summary>
        public object[] MarginSize
        {
            get
            {
                return new object[] { Content.MarginSize != null ? Content.MarginSize : ""};
            }
        }
        /// <summary>
        /// Maps each radio label to the class stored in Content.MarginSize; "None" is the empty
        /// string, the same value OnMarginSizeChange writes for no selection.
        /// </summary>
        public Dictionary<string, object> marginSizeValues = new Dictionary<string, object>()
        {
            { "None", "" },
            { "Tiny", "tiny-margins" },
            { "Small", "small-margins" },
            { "Medium", "medium-margins" },
            { "Large", "large-margins" },
            { "Extra Large", "extra-large-margins" }
        };
        public string id = Strings.GuidToId(System.Guid.NewGuid());

        /// <summary>
        /// Receives the CsFormControl from the list's OnChange and casts it to CsListInput. The
        /// first selected value is stored, so choosing "Small" stores "small-margins". An empty
        /// selection stores "", and a null argument leaves MarginSize unchanged.
        /// </summary>
        private void OnMarginSizeChange(object value)
        {
            if (value != null)
            {
                var editor = (CsListInput)value;

                if (editor.Value != null && editor.Value.Length > 0)
                {
                    Content.MarginSize = editor.Value[0].ToString();
                }
                else
                {
                    Content.MarginSize = "";
                }
            }
        }

        /// <summary>
        /// Fired by the confirm checkbox's OnChange, so DeleteEditor and DeleteButton have been
        /// captured by then. The button is enabled only while the checkbox is true.
        /// </summary>
        public void DeleteCheck()
        {
            if (DeleteEditor.Value)
            {
                DeleteButton.SetEnabled();
            }
            else
            {
                DeleteButton.SetDisabled();
            }
        }

        /// <summary>
        /// Hands the unit to the parent through OnDeleteUnit. The returned task is not awaited, so
        /// this returns before the parent's handler finishes.
        /// </summary>
        public void DeleteUnit()
        {
            if (Content != null)
            {
                OnDeleteUnit.InvokeAsync(Content);
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            // The base runs first, then the attribute is read; a null Content skips the lookup and
            // keeps the earlier value.
            await base.OnParametersSetAsync();

            if (Content != null)
            {
                attributes = Content.GetType().GetCustomAttribute<API.Models.Attributes.ContentUnit>();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Prefix that ties the header's toggle script to the rows below it and to the chevron
            // icon's id.
            var contentId = Strings.GuidToId(Content.Id);
            // True when any public property of the concrete unit type carries IsContentSetting;
            // when none does, the header also gets "no-space".
            var hasSettings = Content.GetType().GetProperties().Any(p => p.GetCustomAttribute<API.Models.Attributes.IsContentSetting>() != null);

            // Collapsible section header
            builder.OpenComponent<CsGridItem>(0);
            builder.AddAttribute(1, "CssClass", "new-section settings-group no-line" + (hasSettings ? "" : " no-space"));
            // The header is three nested fragments: a grid item, a two-column grid, and cells for
            // the title and a rule line.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenElement(4, "div");
                header.AddAttribute(5, "class", "editor-separator-collapsible");
                header.OpenComponent<CsGrid>(7);
                header.AddAttribute(8, "CssClass", "separator");
                header.AddAttribute(9, "Cols", "minmax(0, max-content) auto");
                header.AddAttribute(10, "ColGap", "0.5rem");
                header.AddAttribute(11, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<CsGridItem>(13);
                    grid.AddAttribute(14, "VerticalAlignItems", "center");
                    grid.AddAttribute(15, "ChildContent", (RenderFragment)(title =>
                    {
                        title.OpenElement(17, "h5");
                        // Plain JavaScript in the onclick attribute, not a Blazor callback. It
                        // toggles "hide" on every element with the class "{contentId}-shared",
                        // which is each settings row, and toggles fa-rotate-90 on the chevron.
                        title.AddAttribute(18, "onclick",
                            "CoreHelpers.toggleClassBySelector('." + contentId + "-shared', 'hide'); " +
                            "CoreHelpers.toggleClass('" + contentId + "-disclosure', ''); " +
                            "CoreHelpers.toggleClass('" + contentId + "-disclosure', 'fa-rotate-90');");
                        title.OpenElement(19, "span");
                        title.AddAttribute(20, "class", "disclosure");
                        title.OpenElement(21, "i");
                        title.AddAttribute(22, "id", contentId + "-disclosure");
                        // Starts rotated, matching the rows, which render visible at first.
                        title.AddAttribute(23, "class", "fas fa-chevron-right fa-rotate-90");
                        title.CloseElement();
                        title.CloseElement();
                        title.AddContent(24, "General Settings");
                        title.CloseElement();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(27);
                    grid.AddAttribute(28, "VerticalAlignItems", "center");
                    grid.AddAttribute(29, "ChildContent", (RenderFragment)(line =>
                    {
                        line.AddMarkupContent(30, "<hr>");
                    }));
                    grid.CloseComponent();
                }));
                header.CloseComponent();
                header.CloseElement();
            }));
            builder.CloseComponent();

            // Disabled
            builder.OpenComponent<CsGridItem>(35);
            // The "{contentId}-shared" class is what the header script uses to find this row; each
            // row below repeats it.
            builder.AddAttribute(36, "CssClass", contentId + "-shared editor-row settings-group no-line");
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<CsCheckbox>(39);
                row.AddAttribute(40, "TabpHorizontalLabelColumnWidthRem", 16d);
                row.AddAttribute(41, "TablHorizontalLabelColumnWidthRem", 16d);
                row.AddAttribute(42, "Label", "Disabled");
                row.AddAttribute(43, "Help", "When set this unit is not visible");
                row.AddAttribute(44, "TrueLabel", "This block is hidden");
                row.AddAttribute(45, "FalseLabel", "This block is visible");
                row.AddAttribute(46, "Value", Content.Disabled);
                // Writes the new value straight into Content; the parent gets no separate change
                // notification.
                row.AddAttribute(47, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { Content.Disabled = value; }));
                row.AddComponentReferenceCapture(48, component => DisabledEditor = (CsCheckbox)component);
                row.CloseComponent();
            }));
            builder.CloseComponent();

            // Margins
            if (!Content.GetType().GetCustomAttribute<API.Models.Attributes.ContentUnit>().IsLayoutBlock)
            {
                // Reached only for units whose ContentUnit attribute says they are not layout
                // blocks. This relies on the concrete Content type carrying that attribute.
                builder.OpenComponent<CsGridItem>(51);
                builder.AddAttribute(52, "CssClass", contentId + "-shared editor-row settings-group");
                builder.AddAttribute(53, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<CsListInput>(55);
                    row.AddAttribute(56, "TabpHorizontalLabelColumnWidthRem", 16d);
                    row.AddAttribute(57, "TablHorizontalLabelColumnWidthRem", 16d);
                    row.AddAttribute(58, "Label", "Margins");
                    row.AddAttribute(59, "Help", "Left and right margin size");
                    row.AddAttribute(60, "Radios", marginSizeValues);
                    // DefaultValues only seeds the list; later picks come back through OnChange.
                    row.AddAttribute(61, "DefaultValues", MarginSize);
                    row.AddAttribute(62, "OnChange", EventCallback.Factory.Create<CsFormControl>(this, OnMarginSizeChange));
                    row.AddAttribute(63, "Horizontal", true);
                    // Keying the list on the current margin makes Blazor build a new CsListInput
                    // whenever MarginSize changes, rather than reusing the old one, so the default
                    // is applied again.
                    row.SetKey(Content.MarginSize);
                    row.AddComponentReferenceCapture(64, component => MarginSizeEditor = (CsListInput)component);
                    row.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // Scrollable
            builder.OpenComponent<CsGridItem>(67);
            builder.AddAttribute(68, "CssClass", contentId + "-shared editor-row settings-group");
            builder.AddAttribute(69, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<CsCheckbox>(71);
                row.AddAttribute(72, "TabpHorizontalLabelColumnWidthRem", 16d);
                row.AddAttribute(73, "TablHorizontalLabelColumnWidthRem", 16d);
                row.AddAttribute(74, "Label", "Scrollable");
                row.AddAttribute(75, "Help", "Swipe for wide content on mobile");
                row.AddAttribute(76, "TrueLabel", "Scroll wide content");
                row.AddAttribute(77, "FalseLabel", "Do not scroll wide content");
                row.AddAttribute(78, "Value", Content.Scrollable);
                // Same direct write-back pattern as Disabled, here for Content.Scrollable.
                row.AddAttribute(79, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { Content.Scrollable = value; }));
                row.AddComponentReferenceCapture(80, component => ScrollableEditor = (CsCheckbox)component);
                row.CloseComponent();
            }));
            builder.CloseComponent();

            // Delete
            builder.OpenComponent<CsGridItem>(83);
            // "last" marks the final settings row for styling.
            builder.AddAttribute(84, "CssClass", contentId + "-shared editor-row last settings-group");
            builder.AddAttribute(85, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<CsGrid>(87);
                // Its 16rem label column lines up with the 16rem label width given to the other
                // rows.
                row.AddAttribute(88, "TabpCols", "16rem auto");
                row.AddAttribute(89, "TablCols", "16rem auto");
                row.AddAttribute(90, "RowGap", "0.75rem");
                row.AddAttribute(91, "ColGap", "2rem");
                row.AddAttribute(92, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<CsGridItem>(94);
                    grid.AddAttribute(95, "ChildContent", (RenderFragment)(labels =>
                    {
                        labels.OpenComponent<CsGrid>(97);
                        labels.AddAttribute(98, "RowGap", "0.25rem");
                        labels.AddAttribute(99, "ChildContent", (RenderFragment)(labelGrid =>
                        {
                            labelGrid.OpenComponent<CsGridItem>(101);
                            labelGrid.AddAttribute(102, "ChildContent", (RenderFragment)(item =>
                            {
                                item.AddMarkupContent(104, "<label cs-control-label>Delete Block</label>");
                            }));
                            labelGrid.CloseComponent();

                            labelGrid.OpenComponent<CsGridItem>(106);
                            labelGrid.AddAttribute(107, "ChildContent", (RenderFragment)(item =>
                            {
                                item.AddMarkupContent(109, "<small cs-control-label>Confirm block deletion</small>");
                            }));
                            labelGrid.CloseComponent();
                        }));
                        labels.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(113);
                    grid.AddAttribute(114, "ChildContent", (RenderFragment)(controls =>
                    {
                        controls.OpenComponent<CsButton>(116);
                        controls.AddAttribute(117, "ButtonClass", "delete-button");
                        controls.AddAttribute(118, "Label", "DELETE NOW");
                        // Always rendered disabled; only DeleteCheck enables it through the
                        // captured reference.
                        controls.AddAttribute(119, "Disabled", true);
                        controls.AddAttribute(120, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteUnit));
                        controls.AddComponentReferenceCapture(121, component => DeleteButton = (CsButton)component);
                        controls.CloseComponent();

                        controls.OpenComponent<CsCheckbox>(123);
                        controls.AddAttribute(124, "CssClass", "delete-option");
                        controls.AddAttribute(125, "TrueLabel", "Yes");
                        controls.AddAttribute(126, "FalseLabel", "No");
                        // This checkbox has no bound Value; its OnChange drives DeleteCheck, which
                        // reads its state through DeleteEditor.
                        controls.AddAttribute(127, "OnChange", EventCallback.Factory.Create<CsFormControl>(this, DeleteCheck));
                        controls.AddComponentReferenceCapture(128, component => DeleteEditor = (CsCheckbox)component);
                        controls.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
