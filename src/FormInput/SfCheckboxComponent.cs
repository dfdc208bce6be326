/*
 * Renders a two-state toggle as Blazor markup and keeps one bool, _value, in step with the parent,
 * the clickable graphics and a native checkbox input. Changes from a click, the native input,
 * SetValue or DefaultValue all go through ChangeValue. ChangeValue skips repeats and raises
 * ValueChanged, ChangeEvent and OnChange before asking for a re-render. A parent writing Value as
 * a parameter only stores it, so that path raises no events. BuildRenderTree puts an optional
 * label-and-help item and the control item inside an SfGridComponent, whose column widths and gaps
 * come from the inherited layout values.
 */
using Garmerio.Components.UI;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.FormInput
{
    public class SfCheckboxComponent : SfFormControlComponent
    {
        [Parameter] public string Id { get; set; } = "";
        [Parameter] public string Name { get; set; } = "";
        [Parameter] public string Label { get; set; } = "";
        /// <summary>
        /// Written into the inline style as the CSS custom property --scale, so Scale 1.5 renders
        /// "--scale: 1.5;" on the sf-checkbox element.
        /// </summary>
        [Parameter] public double Scale { get; set; } = 1;
        [Parameter] public string Help { get; set; } = "";
        /// <summary>
        /// TrueLabel is shown next to the control while Value is true and FalseLabel while it is
        /// false; both are inserted as markup.
        /// </summary>
        [Parameter] public string TrueLabel { get; set; } = "";
        [Parameter] public string FalseLabel { get; set; } = "";
        /// <summary>
        /// Read once, in OnInitializedAsync, and it can only switch the value on, never off.
        /// </summary>
        [Parameter] public bool DefaultValue { get; set; } = false;
        [Parameter] public string CssClass { get; set; } = "";

        /// <summary>
        /// Single source of truth for the checked state; the parameter setter, ChangeValue and the
        /// render branches all read or write it.
        /// </summary>
        private bool _value = false;
        [Parameter]
        public bool Value
        {
            get => _value;
            set
            {
                // A parent can set this property as a parameter. That only stores the value, so
                // no callbacks echo back to it during the parameter update.
                _value = value;
            }
        }

        /// <summary>
        /// The equality check makes repeated input a no-op: with _value already true,
        /// ChangeValue(true) fires no callbacks and does not re-render. This keeps a parent bound
        /// through ValueChanged from looping when it writes the same value back.
        /// </summary>
        private void ChangeValue(bool value)
        {
            if (_value != value)
            {
                _value = value;
                // Callbacks run in a fixed order: ValueChanged with the new bool, then ChangeEvent
                // with the same bool, then OnChange with the component itself, and only then is a
                // re-render requested.
                this.ValueChanged.InvokeAsync(_value);
                this.ChangeEvent.InvokeAsync(_value);
                this.OnChange.InvokeAsync(this);
                this.StateHasChanged();
            }
        }

        /// <summary>
        /// Created once per instance and used for both the label's for attribute and the input's
        /// id, so the label points at this component's own input even when several checkboxes share
        /// a page.
        /// </summary>
        private Guid controlId = Guid.NewGuid();

        [Parameter] public EventCallback<bool> ChangeEvent { get; set; }
        [Parameter] public EventCallback<bool> ValueChanged { get; set; }

        /// <summary>
        /// Public entry for code holding a reference to the component; it uses ChangeValue, so
        /// callbacks fire only when the value actually changes.
        /// </summary>
        public void SetValue(bool value)
        {
            this.ChangeValue(value);
        }

        /// <summary>
        /// The base initialisation runs first. Blazor has already applied parameters by this point,
        /// so a parent's Value is visible here.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // If Value is already true, ChangeValue(true) does nothing and no events fire. If it
            // is false, the value flips to true and ValueChanged, ChangeEvent and OnChange all
            // fire during initialisation.
            if (this.DefaultValue)
            {
                this.ChangeValue(true);
            }
        }

        /// <summary>
        /// Shared prefix path for both graphics, so CheckedSvgMarkup and UncheckedSvgMarkup differ
        /// only in their second path and group id.
        /// </summary>
        private const string SvgKnobPath = "<path d=\"M266.503035,3 L99.8869647,3 C46.3777716,3 3,45.7568064 3,98.5 L3,98.5 C3,151.243194 46.3777716,194 99.8869647,194 L266.503035,194 C320.012228,194 363.39,151.243194 363.39,98.5 L363.39,98.5 C363.39,45.7568064 320.012228,3 266.503035,3 Z\" id=\"Knob\" fill=\"#FFFFFF\"></path>\r\n                            ";

        /// <summary>
        /// Injected as raw markup inside the svg element drawn while Value is true.
        /// </summary>
        private const string CheckedSvgMarkup =
            "<g id=\"Page-1\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"Check-True\" fill-rule=\"nonzero\">"
            + SvgKnobPath
            + "<path d=\"M267.89,0 L98.5,0 C44.0999521,0 0,44.0999521 0,98.5 L0,98.5 C0,152.900048 44.0999521,197 98.5,197 L267.89,197 C322.290048,197 366.39,152.900048 366.39,98.5 L366.39,98.5 C366.39,44.0999521 322.290048,0 267.89,0 Z M295.223329,30.9357336 C322.551365,42.254282 340.37,68.9207661 340.37,98.5 C340.37,138.884679 307.634678,171.624478 267.25,171.630001 C237.670766,171.634045 211.001846,153.819057 199.67956,126.492569 C188.357275,99.1660815 194.611499,67.7099246 215.525745,46.7928177 C236.439992,25.8757107 267.895293,19.6171853 295.223329,30.9357336 Z M139.464689,63.4644057 L146.535594,70.5355064 C148.488135,72.4880474 148.488135,75.6538708 146.535594,77.606607 L89.0355381,135.106859 C87.0828018,137.059399 83.9169784,137.059399 81.9644375,135.106663 L49.4644057,102.606631 C47.5118648,100.65409 47.5118648,97.4882671 49.4644057,95.5355308 L56.5353111,88.4644301 C58.487852,86.5116939 61.6538708,86.5116939 63.6064117,88.4644301 L85.4999878,110.357811 L132.393588,63.4644057 C134.346129,61.5118648 137.512148,61.5118648 139.464689,63.4644057 Z\" id=\"Shape\" fill=\"#000000\"></path></g></g>";

        /// <summary>
        /// Injected as raw markup inside the svg element drawn while Value is false.
        /// </summary>
        private const string UncheckedSvgMarkup =
            "<g id=\"Page-1\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\"><g id=\"Check-False\" fill-rule=\"nonzero\">"
            + SvgKnobPath
            + "<path d=\"M267.89,0 L98.5,0 C44.0999521,0 0,44.0999521 0,98.5 L0,98.5 C0,152.900048 44.0999521,197 98.5,197 L267.89,197 C322.290048,197 366.39,152.900048 366.39,98.5 L366.39,98.5 C366.39,44.0999521 322.290048,0 267.89,0 Z M127.223329,30.9357336 C154.551365,42.254282 172.37,68.9207661 172.37,98.5 C172.37,138.884679 139.634678,171.624478 99.25,171.630001 C69.6707664,171.634045 43.0018457,153.819057 31.6795603,126.492569 C20.3572749,99.1660815 26.6114987,67.7099246 47.5257454,46.7928177 C68.4399921,25.8757107 99.8952934,19.6171853 127.223329,30.9357336 Z M291.037443,62.9361932 C293.621136,60.3546023 297.806761,60.3546023 300.388352,62.9361932 L300.388352,62.9361932 L305.063807,67.6116477 C307.645398,70.1953409 307.645398,74.3809659 305.063807,76.9625568 L305.063807,76.9625568 L284.026364,98 L305.063807,119.037443 C307.645398,121.621136 307.645398,125.806761 305.063807,128.388352 L305.063807,128.388352 L300.388352,133.063807 C297.806761,135.645398 293.619034,135.645398 291.037443,133.063807 L291.037443,133.063807 L270,112.026364 L248.962557,133.063807 C246.380966,135.645398 242.193239,135.645398 239.611648,133.063807 L239.611648,133.063807 L234.936193,128.388352 C232.354602,125.804659 232.354602,121.619034 234.936193,119.037443 L234.936193,119.037443 L255.973636,98 L234.936193,76.9625568 C232.354602,74.3788636 232.354602,70.1932386 234.936193,67.6116477 L234.936193,67.6116477 L239.611648,62.9361932 C242.195341,60.3546023 246.380966,60.3546023 248.962557,62.9361932 L248.962557,62.9361932 L270,83.9736364 Z\" id=\"Shape\" fill=\"#000000\"></path></g></g>";

        /// <summary>
        /// Turns a label width percentage into a two-column fr template, or an empty string when
        /// the width is zero or negative.
        /// </summary>
        private static string GridColumns(double labelWidthPct)
        {
            // Example: 30 gives "30fr 70fr", so the label column takes 30 parts and the control
            // 70. An input of 0 yields "", which passes an empty value to the grid for that
            // breakpoint.
            return labelWidthPct > 0 ? labelWidthPct.ToString() + "fr " + (100 - labelWidthPct).ToString() + "fr" : "";
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match each element between
        /// renders. The checked and unchecked svg branches use separate ranges (47–55 and 56–65),
        /// so a state change replaces the svg element rather than patching it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "sf-checkbox");
            // Example: Value true with CssClass "wide" gives "checked wide". Value false with
            // CssClass "wide" gives " wide", which Trim turns into "wide".
            builder.AddAttribute(1, "class", ((this.Value ? "checked" : "") + " " + this.CssClass).Trim());
            builder.AddAttribute(2, "style", "--scale: " + this.Scale.ToString() + ";");

            builder.OpenComponent<SfGridComponent>(3);
            // Each breakpoint's label width goes through GridColumns, so every one of the seven
            // column templates follows the same rule.
            builder.AddAttribute(4, "Cols", GridColumns(this.HorizontalLabelColumnWidthPct));
            builder.AddAttribute(5, "PhabCols", GridColumns(this.PhabHorizontalLabelColumnWidthPct));
            builder.AddAttribute(6, "TabpCols", GridColumns(this.TabpHorizontalLabelColumnWidthPct));
            builder.AddAttribute(7, "TablCols", GridColumns(this.TablHorizontalLabelColumnWidthPct));
            builder.AddAttribute(8, "NoteCols", GridColumns(this.NoteHorizontalLabelColumnWidthPct));
            builder.AddAttribute(9, "DeskCols", GridColumns(this.DeskHorizontalLabelColumnWidthPct));
            builder.AddAttribute(10, "ElasCols", GridColumns(this.ElasHorizontalLabelColumnWidthPct));
            builder.AddAttribute(11, "RowGap", this.HorizontalRowGap);
            builder.AddAttribute(12, "PhabRowGap", this.PhabHorizontalRowGap);
            builder.AddAttribute(13, "TabpRowGap", this.TabpHorizontalRowGap);
            builder.AddAttribute(14, "TablRowGap", this.TablHorizontalRowGap);
            builder.AddAttribute(15, "NoteRowGap", this.NoteHorizontalRowGap);
            builder.AddAttribute(16, "DeskRowGap", this.DeskHorizontalRowGap);
            builder.AddAttribute(17, "ElasRowGap", this.ElasHorizontalRowGap);
            builder.AddAttribute(18, "ColGap", this.HorizontalColGap);
            builder.AddAttribute(19, "PhabColGap", this.PhabHorizontalColGap);
            builder.AddAttribute(20, "TabpColGap", this.TabpHorizontalColGap);
            builder.AddAttribute(21, "TablColGap", this.TablHorizontalColGap);
            builder.AddAttribute(22, "NoteColGap", this.NoteHorizontalColGap);
            builder.AddAttribute(23, "DeskColGap", this.DeskHorizontalColGap);
            builder.AddAttribute(24, "ElasColGap", this.ElasHorizontalColGap);
            // The grid holds up to two items: the label-and-help item first, then the control
            // item. With no Label or Help, only the control item is present.
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(grid =>
            {
                // Example: Label "Active" and Help empty still creates this item, but the inner
                // grid below holds only the label.
                if (Strings.HasValue(this.Label) || Strings.HasValue(this.Help))
                {
                    grid.OpenComponent<SfGridItemComponent>(26);
                    grid.AddAttribute(27, "VerticalAlignItems", "flex-start");
                    grid.AddAttribute(28, "ChildContent", (RenderFragment)(labelItem =>
                    {
                        labelItem.OpenComponent<SfGridComponent>(29);
                        labelItem.AddAttribute(30, "RowGap", "0.25rem");
                        // The nested grid stacks the label above the help text with a 0.25rem gap
                        // between rows.
                        labelItem.AddAttribute(31, "ChildContent", (RenderFragment)(labelGrid =>
                        {
                            if (Strings.HasValue(this.Label))
                            {
                                labelGrid.OpenComponent<SfGridItemComponent>(32);
                                labelGrid.AddAttribute(33, "ChildContent", (RenderFragment)(content =>
                                {
                                    content.OpenElement(34, "label");
                                    content.AddAttribute(35, "sf-control-label", true);
                                    // MarkupString makes Label render as HTML rather than escaped
                                    // text, so tags inside Label take effect.
                                    content.AddContent(36, new MarkupString(this.Label));
                                    content.CloseElement();
                                }));
                                labelGrid.CloseComponent();
                            }

                            if (Strings.HasValue(this.Help))
                            {
                                labelGrid.OpenComponent<SfGridItemComponent>(37);
                                labelGrid.AddAttribute(38, "ChildContent", (RenderFragment)(content =>
                                {
                                    content.OpenElement(39, "small");
                                    content.AddAttribute(40, "sf-control-label", true);
                                    // Help is likewise rendered as HTML markup.
                                    content.AddContent(41, new MarkupString(this.Help));
                                    content.CloseElement();
                                }));
                                labelGrid.CloseComponent();
                            }
                        }));
                        labelItem.CloseComponent();
                    }));
                    grid.CloseComponent();
                }

                // The control item is always rendered, whatever Label and Help hold.
                grid.OpenComponent<SfGridItemComponent>(42);
                grid.AddAttribute(43, "VerticalAlignItems", "flex-start");
                grid.AddAttribute(44, "ChildContent", (RenderFragment)(controlItem =>
                {
                    controlItem.OpenElement(45, "div");
                    controlItem.AddAttribute(46, "sf-wrapper", true);

                    if (this.Value)
                    {
                        // The checked graphic sets Value to false when clicked. It goes through
                        // ChangeValue, so the same callbacks run as for any other change.
                        controlItem.OpenElement(47, "svg");
                        controlItem.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { this.ChangeValue(false); }));
                        // Both branches set the same size and viewBox, so switching state swaps
                        // the drawing without changing the layout.
                        controlItem.AddAttribute(49, "width", "367px");
                        controlItem.AddAttribute(50, "height", "197px");
                        controlItem.AddAttribute(51, "viewBox", "0 0 367 197");
                        controlItem.AddAttribute(52, "version", "1.1");
                        controlItem.AddAttribute(53, "xmlns", "http://www.w3.org/2000/svg");
                        controlItem.AddAttribute(54, "xmlns:xlink", "http://www.w3.org/1999/xlink");
                        controlItem.AddMarkupContent(55, CheckedSvgMarkup);
                        controlItem.CloseElement();
                    }
                    else
                    {
                        // The unchecked graphic sets Value to true when clicked, through
                        // ChangeValue, so its callbacks match the checked branch.
                        controlItem.OpenElement(56, "svg");
                        controlItem.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { this.ChangeValue(true); }));
                        controlItem.AddAttribute(58, "width", "367px");
                        controlItem.AddAttribute(59, "height", "197px");
                        controlItem.AddAttribute(60, "viewBox", "0 0 367 197");
                        controlItem.AddAttribute(61, "version", "1.1");
                        controlItem.AddAttribute(62, "xmlns", "http://www.w3.org/2000/svg");
                        controlItem.AddAttribute(63, "xmlns:xlink", "http://www.w3.org/1999/xlink");
                        // Only the unchecked svg carries a title element, placed before its
                        // drawing markup.
                        controlItem.AddMarkupContent(64, "<title>Check-False</title>\r\n                    ");
                        controlItem.AddMarkupContent(65, UncheckedSvgMarkup);
                        controlItem.CloseElement();
                    }

                    controlItem.OpenElement(66, "label");
                    controlItem.AddAttribute(67, "sf-checkbox-label", true);
                    // The label and the input get the same Guid, which ties the label to the
                    // input.
                    controlItem.AddAttribute(68, "for", this.controlId);
                    // The caption is picked on each render from the current Value, so it changes
                    // as soon as ChangeValue triggers a re-render.
                    controlItem.AddContent(69, new MarkupString(this.Value ? this.TrueLabel : this.FalseLabel));
                    controlItem.CloseElement();
                    controlItem.AddMarkupContent(70, "\r\n                ");

                    // The native input sits beside the graphics and takes Name, so the checked
                    // state is part of the form data under that name.
                    controlItem.OpenElement(71, "input");
                    controlItem.AddAttribute(72, "type", "checkbox");
                    controlItem.AddAttribute(73, "name", this.Name);
                    controlItem.AddAttribute(74, "id", this.controlId);
                    // The checked attribute is rebuilt from Value on every render, so the input
                    // follows changes made by clicks on the svg.
                    controlItem.AddAttribute(75, "checked", BindConverter.FormatValue(this.Value, null));
                    // A change from the native input goes through ChangeValue like a click
                    // does, so one rule decides when events fire.
                    controlItem.AddAttribute(76, "onchange", EventCallback.Factory.CreateBinder<bool>(this, newValue => { this.ChangeValue(newValue); }, this.Value, null));
                    // Tells Blazor that the onchange binder updates the checked attribute, so the
                    // renderer keeps the DOM checked state in step with the bound value.
                    controlItem.SetUpdatesAttributeName("checked");
                    controlItem.CloseElement();

                    controlItem.CloseElement();
                }));
                grid.CloseComponent();
            }));
            // Closes the outer grid before the sf-checkbox element; Blazor needs components and
            // elements closed in reverse order of opening.
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
