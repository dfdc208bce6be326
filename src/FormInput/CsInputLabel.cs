/*
 * Renders a form field as a responsive CsGrid that has an optional label cell beside a cell
 * holding the caller's input markup. Per-screen-size parameters set the grid's label column width,
 * row gap and column gap, and are handed to CsGrid under matching names. Each time parameters are
 * set, the ShortCodeSupport attribute is read by reflection from the property of Content named
 * FieldName and cached in a field. When that attribute lists types, the label cell renders a "View
 * Shortcodes" link next to a CsShortcodePicker, and the link opens the picker through a captured
 * component reference. Clicking the label text invokes the SetFocus callback.
 */
using Garmerio.API.Models.Attributes;
using Garmerio.Components.Backoffice;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Garmerio.Components.FormInput
{
    public class CsInputLabel : ComponentBase
    {
        [Inject] protected IJSRuntime JS { get; set; }
        [Parameter] public RenderFragment InputTemplate { get; set; }
        [Parameter] public DataEntity Content { get; set; }
        [Parameter] public string FieldName { get; set; }
        /// <summary>
        /// Cached attribute found on Content's FieldName property. It stays null until a lookup
        /// finds it. Once set, it is never looked up again, even if Content or FieldName later
        /// change.
        /// </summary>
        ShortCodeSupport ShortCodeSupport;
        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree, so it stays null until the
        /// shortcode item has rendered. That item only renders when ShortCodeSupport has at least
        /// one type.
        /// </summary>
        protected CsShortcodePicker ShortcodePicker { get; set; }
        /// <summary>
        /// Only the shortcode link calls this, and the link renders in the same item as the picker,
        /// so by the time it can be clicked the reference has been captured.
        /// </summary>
        protected async Task OpenShortCodes(List<Type> types)
        {
            await ShortcodePicker.OpenModal(types);
        }

        [Parameter] public string Label { get; set; } = string.Empty;
        [Parameter] public string Help { get; set; } = string.Empty;
        /// <summary>
        /// Widths are in rem. Zero, the default, or any negative value is turned by LabelColumns
        /// into an empty column string for that screen size.
        /// </summary>
        [Parameter] public double HorizontalLabelColumnWidthRem { get; set; }
        [Parameter] public double PhabHorizontalLabelColumnWidthRem { get; set; }
        [Parameter] public double TabpHorizontalLabelColumnWidthRem { get; set; }
        [Parameter] public double TablHorizontalLabelColumnWidthRem { get; set; }
        [Parameter] public double NoteHorizontalLabelColumnWidthRem { get; set; }
        [Parameter] public double DeskHorizontalLabelColumnWidthRem { get; set; }
        [Parameter] public double ElasHorizontalLabelColumnWidthRem { get; set; }

        /// <summary>
        /// Gap strings go to CsGrid unchanged. The base value defaults to "2rem" and each
        /// screen-size variant defaults to empty.
        /// </summary>
        [Parameter] public string HorizontalColGap { get; set; } = "2rem";
        [Parameter] public string PhabHorizontalColGap { get; set; } = "";
        [Parameter] public string TabpHorizontalColGap { get; set; } = "";
        [Parameter] public string TablHorizontalColGap { get; set; } = "";
        [Parameter] public string NoteHorizontalColGap { get; set; } = "";
        [Parameter] public string DeskHorizontalColGap { get; set; } = "";
        [Parameter] public string ElasHorizontalColGap { get; set; } = "";

        /// <summary>
        /// The base row gap defaults to "0.75rem", and the screen-size variants default to empty,
        /// as with the column gaps.
        /// </summary>
        [Parameter] public string HorizontalRowGap { get; set; } = "0.75rem";
        [Parameter] public string PhabHorizontalRowGap { get; set; } = "";
        [Parameter] public string TabpHorizontalRowGap { get; set; } = "";
        [Parameter] public string TablHorizontalRowGap { get; set; } = "";
        [Parameter] public string NoteHorizontalRowGap { get; set; } = "";
        [Parameter] public string DeskHorizontalRowGap { get; set; } = "";
        [Parameter] public string ElasHorizontalRowGap { get; set; } = "";

        /// <summary>
        /// When true, a span with the cs-required attribute holding an asterisk follows the label
        /// text.
        /// </summary>
        [Parameter] public bool Required { get; set; }
        [Parameter] public EventCallback SetFocus { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // The lookup runs only when there is an entity and a field name and nothing is cached
            // yet. If the property exists but has no attribute, the field stays null and the
            // lookup repeats on every parameter set.
            if (Content != null && Strings.HasValue(FieldName) && ShortCodeSupport == null)
            {
                // Type.GetProperty finds a public property by exact, case-sensitive name and
                // returns null when there is none, which the next check handles.
                PropertyInfo prop = Content.GetType().GetProperty(FieldName);
                if (prop != null)
                    ShortCodeSupport = prop.GetCustomAttribute<ShortCodeSupport>();
            }
        }

        /// <summary>
        /// A width of zero or less yields an empty string, which leaves that screen size's columns
        /// unset. For example, 12.5 becomes "12.5rem auto". ToString uses the invariant culture, so
        /// the decimal separator is always a period.
        /// </summary>
        static string LabelColumns(double widthRem)
        {
            return widthRem > 0 ? widthRem.ToString(CultureInfo.InvariantCulture) + "rem auto" : "";
        }

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer's diff can match frames between
        /// renders. They must stay unique and constant within each builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsGrid>(0);
            // Each width becomes a two-column template. For example, 12.5 gives "12.5rem auto", a
            // 12.5rem label column with the input taking the remaining width.
            builder.AddAttribute(1, "Cols", LabelColumns(HorizontalLabelColumnWidthRem));
            builder.AddAttribute(2, "PhabCols", LabelColumns(PhabHorizontalLabelColumnWidthRem));
            builder.AddAttribute(3, "TabpCols", LabelColumns(TabpHorizontalLabelColumnWidthRem));
            builder.AddAttribute(4, "TablCols", LabelColumns(TablHorizontalLabelColumnWidthRem));
            builder.AddAttribute(5, "NoteCols", LabelColumns(NoteHorizontalLabelColumnWidthRem));
            builder.AddAttribute(6, "DeskCols", LabelColumns(DeskHorizontalLabelColumnWidthRem));
            builder.AddAttribute(7, "ElasCols", LabelColumns(ElasHorizontalLabelColumnWidthRem));

            builder.AddAttribute(8, "RowGap", HorizontalRowGap);
            builder.AddAttribute(9, "PhabRowGap", PhabHorizontalRowGap);
            builder.AddAttribute(10, "TabpRowGap", TabpHorizontalRowGap);
            builder.AddAttribute(11, "TablRowGap", TablHorizontalRowGap);
            builder.AddAttribute(12, "NoteRowGap", NoteHorizontalRowGap);
            builder.AddAttribute(13, "DeskRowGap", DeskHorizontalRowGap);
            builder.AddAttribute(14, "ElasRowGap", ElasHorizontalRowGap);

            builder.AddAttribute(15, "ColGap", HorizontalColGap);
            builder.AddAttribute(16, "PhabColGap", PhabHorizontalColGap);
            builder.AddAttribute(17, "TabpColGap", TabpHorizontalColGap);
            builder.AddAttribute(18, "TablColGap", TablHorizontalColGap);
            builder.AddAttribute(19, "NoteColGap", NoteHorizontalColGap);
            builder.AddAttribute(20, "DeskColGap", DeskHorizontalColGap);
            builder.AddAttribute(21, "ElasColGap", ElasHorizontalColGap);

            builder.AddAttribute(22, "ChildContent", (RenderFragment)(grid =>
            {
                // The whole label cell is omitted when neither Label nor Help has a value, so the
                // input cell is then the grid's only item.
                if (Strings.HasValue(Label) || Strings.HasValue(Help))
                {
                    grid.OpenComponent<CsGridItem>(25);
                    grid.AddAttribute(26, "VerticalAlignItems", "start");
                    grid.AddAttribute(27, "ChildContent", (RenderFragment)(labelCell =>
                    {
                        labelCell.OpenComponent<CsGrid>(29);
                        // Inner grid that holds the label, help and shortcode items, separated by
                        // a 0.25rem row gap.
                        labelCell.AddAttribute(30, "RowGap", "0.25rem");
                        labelCell.AddAttribute(31, "ChildContent", (RenderFragment)(labelGrid =>
                        {
                            if (Strings.HasValue(Label))
                            {
                                labelGrid.OpenComponent<CsGridItem>(34);
                                labelGrid.AddAttribute(35, "ChildContent", (RenderFragment)(item =>
                                {
                                    item.OpenElement(37, "label");
                                    item.AddAttribute(38, "cs-control-label", true);
                                    // Clicking the label invokes SetFocus. When no callback is
                                    // supplied, invoking the default EventCallback does nothing.
                                    item.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetFocus.InvokeAsync()));
                                    // Casting to MarkupString makes Label render as raw HTML
                                    // instead of encoded text.
                                    item.AddContent(40, (MarkupString)Label);
                                    item.AddContent(41, (MarkupString)(Required ? "<span cs-required>*</span>" : ""));
                                    item.CloseElement();
                                }));
                                labelGrid.CloseComponent();
                            }
                            if (Strings.HasValue(Help))
                            {
                                labelGrid.OpenComponent<CsGridItem>(45);
                                labelGrid.AddAttribute(46, "ChildContent", (RenderFragment)(item =>
                                {
                                    item.OpenElement(48, "small");
                                    item.AddAttribute(49, "cs-control-label", true);
                                    // Help is likewise rendered as raw HTML through MarkupString.
                                    item.AddContent(50, (MarkupString)Help);
                                    item.CloseElement();
                                }));
                                labelGrid.CloseComponent();
                            }
                            // Shown only when the attribute was found and its Types sequence is
                            // non-null and non-empty.
                            if (ShortCodeSupport != null && ShortCodeSupport.Types != null && ShortCodeSupport.Types.Any())
                            {
                                labelGrid.OpenComponent<CsGridItem>(54);
                                labelGrid.AddAttribute(55, "ChildContent", (RenderFragment)(item =>
                                {
                                    item.OpenElement(57, "small");
                                    item.AddAttribute(58, "cs-control-label", true);
                                    item.OpenElement(59, "a");
                                    // Types is copied into a new list on each click before it is
                                    // passed to the picker.
                                    item.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenShortCodes(ShortCodeSupport.Types.ToList())));
                                    item.AddContent(61, "View Shortcodes");
                                    item.CloseElement();
                                    item.CloseElement();
                                    // The picker component is rendered inside this same item, and
                                    // its instance is captured into ShortcodePicker for
                                    // OpenShortCodes to use.
                                    item.OpenComponent<CsShortcodePicker>(63);
                                    item.AddComponentReferenceCapture(64, value => ShortcodePicker = (CsShortcodePicker)value);
                                    item.CloseComponent();
                                }));
                                labelGrid.CloseComponent();
                            }
                        }));
                        labelCell.CloseComponent();
                    }));
                    grid.CloseComponent();
                }
                // The input cell is always rendered, whether or not a label cell precedes it.
                grid.OpenComponent<CsGridItem>(71);
                grid.AddAttribute(72, "VerticalAlignItems", "start");
                grid.AddAttribute(73, "ChildContent", (RenderFragment)(inputCell =>
                {
                    inputCell.AddContent(75, InputTemplate);
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
