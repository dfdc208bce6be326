/*
 * Renders a labelled list of radio buttons built from the Radios dictionary and keeps the chosen
 * option in Value. A browser change goes through RadioSelection into the Value setter. The setter
 * converts the posted string to the type of the first option's value and, when the result differs,
 * raises ValueChanged, ChangeEvent and OnChange. Validate then rebuilds the wrapper attributes.
 * SetAttributes derives WrapperAttributes from CssClass, Valid and Horizontal, so it must run
 * after any of those change and before rendering. In read-only mode the inputs are disabled and,
 * when CorrectValue is set, each option is marked correct or incorrect.
 */
using Garmerio.Components.UI;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.FormInput
{
    /// <summary>
    /// Derives from CsFormControl, which supplies OnChange and the per-breakpoint label widths and
    /// gaps that BuildRenderTree passes to the grid.
    /// </summary>
    public class CsRadioList : CsFormControl
    {
        [Inject]
        protected IJSRuntime JS { get; set; }
        [Parameter]
        public string CssClass { get; set; } = "";

        // ATTRIBUTES //////////////////////////////////////////////////////////
        [Parameter]
        public Dictionary<string, object> Radios { get; set; } = new();
        [Parameter]
        public string Name { get; set; } = Guid.NewGuid().ToString();
        [Parameter]
        public string Label { get; set; } = "";
        [Parameter]
        public string Help { get; set; } = "";

        [Parameter]
        public object DefaultValue { get; set; }
        [Parameter]
        public object CorrectValue { get; set; }

        /// <summary>
        /// Not a parameter: Validate sets it, and SetAttributes turns false into an "invalid"
        /// attribute on the wrapper.
        /// </summary>
        public bool Valid { get; set; } = true;

        [Parameter]
        public bool Horizontal { get; set; }

        [Parameter]
        public bool Required { get; set; }
        [Parameter]
        public string RequiredText { get; set; } = "";

        [Parameter]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Holds the converted value, or the raw value when Radios is empty.
        /// </summary>
        private object _value;

        [Parameter]
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Clearing notifies only when something was selected, so assigning null twice
                // fires the callbacks once.
                if (value == null)
                {
                    if (_value != null)
                    {
                        _value = null;
                        // The callbacks are started without being awaited, since a property setter
                        // cannot await.
                        ValueChanged.InvokeAsync(_value);
                        ChangeEvent.InvokeAsync(_value);
                        OnChange.InvokeAsync(this);
                        StateHasChanged();
                    }
                }
                else if (Radios.Count > 0)
                {
                    // Example: with int option values, a browser change arrives as the string "2".
                    // The int converter turns it into 2, so the comparison with _value and
                    // IsSelected's comparison with the options work on ints, not strings.
                    object converted = TypeDescriptor.GetConverter(Radios.First().Value.GetType()).ConvertFromString(value.ToString());

                    // An equal value, such as a parent passing back what it just got through
                    // ValueChanged, triggers no second round of callbacks.
                    if (!converted.Equals(_value))
                    {
                        _value = converted;
                        ValueChanged.InvokeAsync(_value);
                        ChangeEvent.InvokeAsync(_value);
                        OnChange.InvokeAsync(this);
                        StateHasChanged();
                    }
                }
                else
                {
                    // With no options there is no type to convert to, so the value is stored as
                    // given and no callback fires.
                    _value = value;
                }                
            }
        }
        [Parameter]
        public EventCallback<object> ChangeEvent { get; set; }
        [Parameter]
        public EventCallback<object> ValueChanged { get; set; }
        /// <summary>
        /// Lets code holding a component reference go through the same conversion and notification
        /// as the setter.
        /// </summary>
        public void SetValue(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Spread onto the outer div and rebuilt from scratch by SetAttributes, so direct edits are
        /// lost on its next call.
        /// </summary>
        private Dictionary<string, object> WrapperAttributes { get; set; } = new();
        /// <summary>
        /// Set to RequiredText by Validate when a required list has no selection, and cleared by
        /// ResetState.
        /// </summary>
        private string ErrorMessage { get; set; } = "";

        // METHODS /////////////////////////////////////////////////////////////
        private async Task RadioSelection(ChangeEventArgs args)
        {
            // Value is set first so Validate sees the new selection; a required list that was
            // invalid becomes valid on its first pick.
            Value = args.Value;
            await Validate();
            return;
        }

        public void SetAttributes()
        {
            // Clearing first keeps an "invalid" attribute from lingering after the control becomes
            // valid again.
            WrapperAttributes.Clear();
            WrapperAttributes.Add("class", CssClass);
            if (!Valid)
            {
                WrapperAttributes.Add("invalid", "");
            }
            if (Horizontal)
            {
                WrapperAttributes.Add("cs-horizontal", "");
            }
            return;
        }
        private void ResetState()
        {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
            return;
        }

        /// <summary>
        /// Completes synchronously. The result is false only when Required is set and Value is
        /// null.
        /// </summary>
        public override async Task<bool> Validate()
        {
            // Restores Valid to true before the check, so each call judges only the current value.
            ResetState();

            if (Required && Value == null)
            {
                Valid = false;
                ErrorMessage = RequiredText;
            }

            // Needed again because ResetState built the attributes while Valid was still true.
            SetAttributes();
            StateHasChanged();

            return await Task.FromResult(Valid);
        }

        /// <summary>
        /// Turns a label-column percentage into a two-track template: 30 gives "30fr 70fr". Zero or
        /// a negative width gives an empty string.
        /// </summary>
        private static string ColumnTemplate(double labelWidthPct)
        {
            return labelWidthPct > 0d ? labelWidthPct.ToString() + "fr " + (100d - labelWidthPct).ToString() + "fr" : "";
        }

        /// <summary>
        /// Equals runs on the stored value, so the two values must share a type to match; the
        /// setter's conversion provides that for values from the browser.
        /// </summary>
        private bool IsSelected(object radioValue)
        {
            return Value != null && Value.Equals(radioValue);
        }

        // RENDERING //////////////////////////////////////////////////////////
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are constants tied to source positions, which lets Blazor's diff
            // match frames between renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-radiolist", true);
            builder.AddAttribute(2, "cs-form-control", true);
            builder.AddMultipleAttributes(3, WrapperAttributes);

            builder.OpenComponent<CsGrid>(4);
            // Each breakpoint gets its own column template from the base class's width setting; a
            // width of zero yields an empty template for that breakpoint.
            builder.AddAttribute(5, "Cols", ColumnTemplate(HorizontalLabelColumnWidthPct));
            builder.AddAttribute(6, "PhabCols", ColumnTemplate(PhabHorizontalLabelColumnWidthPct));
            builder.AddAttribute(7, "TabpCols", ColumnTemplate(TabpHorizontalLabelColumnWidthPct));
            builder.AddAttribute(8, "TablCols", ColumnTemplate(TablHorizontalLabelColumnWidthPct));
            builder.AddAttribute(9, "NoteCols", ColumnTemplate(NoteHorizontalLabelColumnWidthPct));
            builder.AddAttribute(10, "DeskCols", ColumnTemplate(DeskHorizontalLabelColumnWidthPct));
            builder.AddAttribute(11, "ElasCols", ColumnTemplate(ElasHorizontalLabelColumnWidthPct));
            builder.AddAttribute(12, "RowGap", HorizontalRowGap);
            builder.AddAttribute(13, "PhabRowGap", PhabHorizontalRowGap);
            builder.AddAttribute(14, "TabpRowGap", TabpHorizontalRowGap);
            builder.AddAttribute(15, "TablRowGap", TablHorizontalRowGap);
            builder.AddAttribute(16, "NoteRowGap", NoteHorizontalRowGap);
            builder.AddAttribute(17, "DeskRowGap", DeskHorizontalRowGap);
            builder.AddAttribute(18, "ElasRowGap", ElasHorizontalRowGap);
            builder.AddAttribute(19, "ColGap", HorizontalColGap);
            builder.AddAttribute(20, "PhabColGap", PhabHorizontalColGap);
            builder.AddAttribute(21, "TabpColGap", TabpHorizontalColGap);
            builder.AddAttribute(22, "TablColGap", TablHorizontalColGap);
            builder.AddAttribute(23, "NoteColGap", NoteHorizontalColGap);
            builder.AddAttribute(24, "DeskColGap", DeskHorizontalColGap);
            builder.AddAttribute(25, "ElasColGap", ElasHorizontalColGap);
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(grid =>
            {
                // The label cell is left out when Label and Help are both empty, so the radios
                // then take the first grid cell.
                if (Strings.HasValue(Label) || Strings.HasValue(Help))
                {
                    grid.OpenComponent<CsGridItem>(27);
                    grid.AddAttribute(28, "VerticalAlignItems", "flex-start");
                    grid.AddAttribute(29, "ChildContent", (RenderFragment)RenderLabels);
                    grid.CloseComponent();
                }

                grid.OpenComponent<CsGridItem>(43);
                grid.AddAttribute(44, "VerticalAlignItems", "flex-start");
                grid.AddAttribute(45, "ChildContent", (RenderFragment)RenderRadios);
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderLabels(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsGrid>(30);
            builder.AddAttribute(31, "RowGap", "0.25rem");
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(grid =>
            {
                if (Strings.HasValue(Label))
                {
                    grid.OpenComponent<CsGridItem>(33);
                    grid.AddAttribute(34, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(35, "label");
                        item.AddAttribute(36, "cs-control-label", true);
                        // Label and Help are inserted as raw HTML through MarkupString, not as
                        // encoded text.
                        item.AddContent(37, (MarkupString)Label);
                        item.CloseElement();
                    }));
                    grid.CloseComponent();
                }

                if (Strings.HasValue(Help))
                {
                    grid.OpenComponent<CsGridItem>(38);
                    grid.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(40, "small");
                        item.AddAttribute(41, "cs-control-label", true);
                        item.AddContent(42, (MarkupString)Help);
                        item.CloseElement();
                    }));
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void RenderRadios(RenderTreeBuilder builder)
        {
            builder.OpenElement(46, "ul");
            builder.AddAttribute(47, "cs-radios", true);

            int index = 0;

            foreach (KeyValuePair<string, object> radio in Radios)
            {
                // A new GUID for every option on every render keeps each label's "for" paired with
                // a unique input id; as a result the ids change each time the list renders.
                string id = Guid.NewGuid().ToString() + index.ToString();
                bool selected = IsSelected(radio.Value);

                builder.OpenElement(48, "li");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "cs-radio", true);
                // The wrapper carries the read-only state for styling. The input below is disabled
                // and gets no change handler.
                builder.AddAttribute(51, "class", ReadOnly ? "readonly" : "");
                builder.OpenElement(52, "label");
                builder.AddAttribute(53, "for", id);
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "cs-wrapper", true);
                builder.AddAttribute(56, "class", selected ? "checked" : "");

                if (ReadOnly)
                {
                    builder.OpenElement(57, "input");
                    builder.AddAttribute(58, "type", "radio");
                    builder.AddAttribute(59, "disabled", true);
                    builder.AddAttribute(60, "id", id);
                    builder.AddAttribute(61, "name", Name);
                    builder.AddAttribute(62, "value", radio.Value);
                    builder.AddAttribute(63, "checked", selected);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(64, "input");
                    builder.AddAttribute(65, "type", "radio");
                    builder.AddAttribute(66, "id", id);
                    builder.AddAttribute(67, "name", Name);
                    builder.AddAttribute(68, "value", radio.Value);
                    // Routes the change through RadioSelection, which sets Value and then
                    // validates.
                    builder.AddAttribute(69, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, RadioSelection));
                    builder.AddAttribute(70, "checked", selected);
                    builder.CloseElement();
                }

                // In read-only mode with CorrectValue set, the correct option gets a check icon
                // and every other option a cross; in all other cases each option gets the plain
                // check icon.
                if (ReadOnly && CorrectValue != null && CorrectValue.Equals(radio.Value))
                {
                    builder.AddMarkupContent(71, "<i class=\"fas fa-check-circle correct\"></i>");
                }
                else if (ReadOnly && CorrectValue != null)
                {
                    builder.AddMarkupContent(72, "<i class=\"fas fa-times-circle incorrect\"></i>");
                }
                else
                {
                    builder.AddMarkupContent(73, "<i class=\"fas fa-check-circle\"></i>");
                }

                builder.CloseElement();
                builder.AddMarkupContent(74, "\r\n ");

                // Adds a check beside the correct option's text only when the chosen value is
                // wrong. With Value 1 and CorrectValue 3, option 3 gets the mark; with Value 3, no
                // extra mark appears.
                bool showCorrectMark = ReadOnly && CorrectValue != null && Value != null && !Value.Equals(CorrectValue) && CorrectValue.Equals(radio.Value);

                builder.OpenElement(75, "span");
                builder.AddContent(76, (MarkupString)(radio.Key + (showCorrectMark ? " <i class=\"fas fa-check correct\"></i>" : "")));
                builder.CloseElement();

                // Closes the label, the div and the li, in that order.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                index++;
            }

            builder.CloseElement();
        }

        // BASE                                                               //
        /////////////////////////////////////////////////////////////////////////
        protected override void OnInitialized()
        {
            // Parameters are already assigned when OnInitialized runs, so Radios is available to
            // convert DefaultValue.
            ResetState();
            SetAttributes();
            if (DefaultValue != null)
            {
                Value = DefaultValue;
            }
        }
    }
}
