/*
 * A Blazor form control for picking one value, shown either as a native select or, when
 * AllowFreeText is set, as a text input with a clickable list of choices. Every change, whether
 * from the select, the text box, a choice click or SetValue, goes through the Value setter. The
 * setter normalizes the value, stores it, and only when it actually differs raises ValueChanged,
 * then ChangeEvent unless triggerChangeEvent is off, then OnChange. Validate and ResetState share
 * the Valid flag and ErrorMessage with SetAttributes, which rebuilds the wrapper attributes that
 * BuildRenderTree puts on the outer element. The label, help text and input are laid out in an
 * SfGridComponent whose columns and gaps come from the responsive width and gap settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Web;
using Fynydd.Halide;
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;

namespace Garmerio.Components.FormInput
{
    /// <summary>
    /// Single list selection
    /// </summary>
    public class SfListboxComponent : SfFormControlComponent
    {
        /// <summary>
        /// Made from a new Guid for each instance. It is the id of the input or select, the prefix
        /// of the "-choices" list id that the JS helpers target, and the base of each option id in
        /// select mode.
        /// </summary>
        public string controlId = Strings.GuidToId(Guid.NewGuid());

        [Inject]
        protected IJSRuntime JS { get; set; }

        /// <summary>
        /// Keys are the text shown to the user and values are what gets selected. In select mode a
        /// value is written with Convert.ToString and compared to Value with Equals; in free-text
        /// mode a click sets FreeTextValue to the value's ToString().
        /// </summary>
        [Parameter]
        public Dictionary<string, object> Options { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Its TypeDescriptor converter is used only when Value is given something that is neither
        /// null nor a string. That value is converted back from its string form.
        /// </summary>
        [Parameter]
        public Type OptionType { get; set; } = typeof(object);

        /// <summary>
        /// Label for input
        /// </summary>
        [Parameter]
        public string Label { get; set; } = "";

        /// <summary>
        /// Help for input
        /// </summary>
        [Parameter]
        public string Help { get; set; } = "";

        [Parameter]
        public string Placeholder { get; set; } = "";

        [Parameter]
        public string RequiredText { get; set; } = "Required";

        /// <summary>
        /// Text of the leading empty option in select mode; it is HTML-encoded before output.
        /// </summary>
        [Parameter]
        public string SelectText { get; set; } = "";

        [Parameter]
        public string CssClass { get; set; } = "";

        /// <summary>
        /// Emitted by SetAttributes as the CSS custom property --initial-width on the wrapper, e.g.
        /// "--initial-width: 15rem;".
        /// </summary>
        [Parameter]
        public string Width { get; set; } = "15rem"; 
        
        /// <summary>
        /// If true, width 100% when on mobile
        /// </summary>
        [Parameter]
        public bool MobileUseFullWidth { get; set; } = true;

        /// <summary>
        /// Cleared and refilled by SetAttributes, then spread onto the sf-listbox element on each
        /// render.
        /// </summary>
        Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// If true, include empty selection at top of list
        /// </summary>
        [Parameter]
        public bool IncludeEmptySelection { get; set; } = true;

        /// <summary>
        /// Checked only by Validate, which fails when Value is null.
        /// </summary>
        [Parameter]
        public bool Required { get; set; }

        /// <summary>
        /// Chooses the render branch: a text input with a custom choices list, or a native select.
        /// </summary>
        [Parameter]
        public bool AllowFreeText { get; set; }

        [Parameter]
        public object DefaultValue { get; set; }

        private string _freeTextValue { get; set; } = "";

        [Parameter]
        public string FreeTextValue
        {
            get => _freeTextValue;
            // Writing this property also writes Value. Typed or picked text therefore goes through
            // Value's string branch and raises its callbacks. An empty value stores "" and clears
            // Value.
            set
            {
                if (Strings.IsEmpty(value))
                    Value = _freeTextValue = "";
                else
                    Value = _freeTextValue = value;

                // Closes the choices list and blurs the input through JS. These calls are not
                // awaited, so rendering continues right away.
                JS.InvokeVoidAsync("CoreHelpers.removeClass", controlId + "-choices", "open");
                JS.InvokeVoidAsync("JsHelpers.setBlurById", controlId);
                base.StateHasChanged();
            }
        }
        
        private object _value;
        
        [Parameter]
        public object Value 
        { 
            get => _value;
            // Three cases follow: non-empty strings are kept as strings, null or "" clears the
            // value, and anything else is converted through OptionType.
            set
            {
                // Values are compared by their string text. If the current value is int 5 and "5"
                // arrives, nothing is stored or raised.
                if(value is string && value.ToString() != string.Empty)
                {
                    if(_value == null || (value.ToString() != _value.ToString()))
                    {
                        _value = value;
                        // Callbacks fire in this order: ValueChanged, then ChangeEvent if
                        // triggerChangeEvent is set, then OnChange with this component. None of
                        // them are awaited.
                        ValueChanged.InvokeAsync(_value);

                        if(triggerChangeEvent)
                            ChangeEvent.InvokeAsync(_value);

                        OnChange.InvokeAsync(this);
                        base.StateHasChanged();
                    }
                }
                else if(value == null || value.ToString() == string.Empty)
                {
                    if(_value != null)
                    {
                        _value = null;
                        ValueChanged.InvokeAsync(_value);

                        if(triggerChangeEvent)
                            ChangeEvent.InvokeAsync(_value);

                        OnChange.InvokeAsync(this);
                        base.StateHasChanged();
                    }
                }
                else
                {
                    // Example: with OptionType typeof(int) and value 7L, the string "7" becomes
                    // int 7. If that equals the stored value, nothing is raised.
                    var val = TypeDescriptor.GetConverter(OptionType).ConvertFromString(value.ToString());

                    if(!val.Equals(_value))
                    {
                        _value = val;
                        ValueChanged.InvokeAsync(_value);

                        if(triggerChangeEvent)
                            ChangeEvent.InvokeAsync(_value);

                        OnChange.InvokeAsync(this);
                        base.StateHasChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Shown in the sf-validation-message span. Validate sets it to RequiredText on failure,
        /// and ResetState clears it.
        /// </summary>
        string ErrorMessage = "";

        [Parameter]
        public EventCallback<object> ChangeEvent { get; set; }

        [Parameter]
        public EventCallback<object> ValueChanged { get; set; }

        async Task KeyHandler(KeyboardEventArgs args)
        {
            // Pressing Enter raises ChangeEvent with the current text and OnChange. This happens
            // even when the text is unchanged and whatever triggerChangeEvent says.
            if(args.Key == "Enter")
            {
                // value change doesn't trigger in freeforme text mode
                await ChangeEvent.InvokeAsync(FreeTextValue);
                await OnChange.InvokeAsync(this);
            }
        }

        /// <summary>
        /// Set value, optionally without triggering change event
        /// </summary>
        public async Task SetValue(object value, bool triggersChangeEvent = true)
        {
            // The Value setter reads this flag. It is set back to true after validation so later
            // user changes raise ChangeEvent again.
            triggerChangeEvent = triggersChangeEvent;
            Value = value;
            await Validate();
            triggerChangeEvent = true;
        }

        async Task MakeSelection(ChangeEventArgs args)
        {
            // The select posts the chosen option's value attribute as a string. The empty option
            // posts "", which clears Value. Validating here updates the required message on every
            // pick.
            Value = args.Value;
            await Validate();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }
        
        /// <summary>
        /// Builds the wrapper attributes before the first render so the width style and class are
        /// present from the start.
        /// </summary>
        protected override void OnInitialized()
        {
            ResetState();
        }

        public override async Task<bool> Validate()
        {
            // Clears any earlier error first, so a control that now has a value shows no stale
            // message.
            ResetState();

            // Only null fails here. An empty string can never be stored, because the setter turns
            // "" into null.
            if(Required && Value == null)
            {
                Valid = false;
                ErrorMessage = RequiredText;
            }

            SetAttributes();
            base.StateHasChanged();

            // The result is already known, so it is wrapped in a completed task.
            return await Task.FromResult<bool>(Valid);
        }

        /// <summary>
        /// Marks the control valid with no message and refreshes the wrapper attributes to match.
        /// </summary>
        void ResetState()
        {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
        }

        /// <summary>
        /// When false, SetAttributes adds an empty "invalid" attribute to the wrapper.
        /// </summary>
        public bool Valid {get; set;} = true;
        /// <summary>
        /// Set to false only for the span of a SetValue call that asked not to raise ChangeEvent.
        /// </summary>
        public bool triggerChangeEvent {get; set;} = true;

        public void SetAttributes()
        {
            string className = "";

            // Every rebuild starts from an empty set, so attributes such as "invalid" do not stay
            // after the state changes.
            WrapperAttributes.Clear();
            WrapperAttributes.Remove("invalid");
            WrapperAttributes.Add("style", "--initial-width: " + Width + ";");
            
            // Example: MobileUseFullWidth true and CssClass "wide" give class
            // "mobile-use-full-width wide". If both are off, no class attribute is added.
            if(MobileUseFullWidth)
                className = "mobile-use-full-width ";

            if(!Valid)
                WrapperAttributes.Add("invalid", "");

            if(Strings.HasValue(CssClass))
                className += CssClass;

            if(Strings.HasValue(className))
                WrapperAttributes.Add("class", className.Trim());
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Turns a label percentage into a two-column template, e.g. 30 gives "30fr 70fr". Zero
            // or less gives "", so the grid gets no column value.
            string columns(double labelPct) => labelPct > 0d ? labelPct.ToString() + "fr " + (100d - labelPct).ToString() + "fr" : "";

            // Each sequence number is a fixed constant for its place in the code, because Blazor's
            // diffing matches output by these numbers.
            builder.OpenElement(0, "sf-listbox");
            builder.AddMultipleAttributes(1, WrapperAttributes);
            builder.OpenComponent<SfGridComponent>(2);
            builder.AddAttribute(3, "Cols", columns(HorizontalLabelColumnWidthPct));
            builder.AddAttribute(4, "PhabCols", columns(PhabHorizontalLabelColumnWidthPct));
            builder.AddAttribute(5, "TabpCols", columns(TabpHorizontalLabelColumnWidthPct));
            builder.AddAttribute(6, "TablCols", columns(TablHorizontalLabelColumnWidthPct));
            builder.AddAttribute(7, "NoteCols", columns(NoteHorizontalLabelColumnWidthPct));
            builder.AddAttribute(8, "DeskCols", columns(DeskHorizontalLabelColumnWidthPct));
            builder.AddAttribute(9, "ElasCols", columns(ElasHorizontalLabelColumnWidthPct));
            builder.AddAttribute(10, "RowGap", HorizontalRowGap);
            builder.AddAttribute(11, "PhabRowGap", PhabHorizontalRowGap);
            builder.AddAttribute(12, "TabpRowGap", TabpHorizontalRowGap);
            builder.AddAttribute(13, "TablRowGap", TablHorizontalRowGap);
            builder.AddAttribute(14, "NoteRowGap", NoteHorizontalRowGap);
            builder.AddAttribute(15, "DeskRowGap", DeskHorizontalRowGap);
            builder.AddAttribute(16, "ElasRowGap", ElasHorizontalRowGap);
            builder.AddAttribute(17, "ColGap", HorizontalColGap);
            builder.AddAttribute(18, "PhabColGap", PhabHorizontalColGap);
            builder.AddAttribute(19, "TabpColGap", TabpHorizontalColGap);
            builder.AddAttribute(20, "TablColGap", TablHorizontalColGap);
            builder.AddAttribute(21, "NoteColGap", NoteHorizontalColGap);
            builder.AddAttribute(22, "DeskColGap", DeskHorizontalColGap);
            builder.AddAttribute(23, "ElasColGap", ElasHorizontalColGap);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(grid =>
            {
                // The label column is rendered only when there is a label or help text. Otherwise
                // the grid holds just the input item.
                if (Strings.HasValue(Label) || Strings.HasValue(Help))
                {
                    grid.OpenComponent<SfGridItemComponent>(25);
                    grid.AddAttribute(26, "VerticalAlignItems", "flex-start");
                    grid.AddAttribute(27, "ChildContent", (RenderFragment)(labelItem =>
                    {
                        labelItem.OpenComponent<SfGridComponent>(28);
                        labelItem.AddAttribute(29, "RowGap", "0.25rem");
                        labelItem.AddAttribute(30, "ChildContent", (RenderFragment)(labelGrid =>
                        {
                            if (Strings.HasValue(Label))
                            {
                                labelGrid.OpenComponent<SfGridItemComponent>(31);
                                labelGrid.AddAttribute(32, "ChildContent", (RenderFragment)(content =>
                                {
                                    content.OpenElement(33, "label");
                                    content.AddAttribute(34, "sf-control-label", true);
                                    // Label and Help are inserted as raw markup, so any HTML in
                                    // them renders as elements. Option text, by contrast, is
                                    // encoded.
                                    content.AddContent(35, new MarkupString(Label));
                                    content.CloseElement();
                                }));
                                labelGrid.CloseComponent();
                            }

                            if (Strings.HasValue(Help))
                            {
                                labelGrid.OpenComponent<SfGridItemComponent>(36);
                                labelGrid.AddAttribute(37, "ChildContent", (RenderFragment)(content =>
                                {
                                    content.OpenElement(38, "small");
                                    content.AddAttribute(39, "sf-control-label", true);
                                    content.AddContent(40, new MarkupString(Help));
                                    content.CloseElement();
                                }));
                                labelGrid.CloseComponent();
                            }
                        }));
                        labelItem.CloseComponent();
                    }));
                    grid.CloseComponent();
                }

                grid.OpenComponent<SfGridItemComponent>(41);
                grid.AddAttribute(42, "VerticalAlignItems", "flex-start");
                grid.AddAttribute(43, "ChildContent", (RenderFragment)(inputItem =>
                {
                    inputItem.OpenElement(44, "div");
                    inputItem.AddAttribute(45, "sf-wrapper", true);

                    if (AllowFreeText)
                    {
                        // Free-text mode: a search icon, a bound text input, a clear or toggle
                        // widget, and a hidden-by-CSS choices list.
                        inputItem.AddMarkupContent(46, "<span class=\"search-widget\"><i class=\"fal fa-search\"></i></span>\r\n                    ");
                        inputItem.OpenElement(47, "input");
                        inputItem.AddAttribute(48, "id", controlId);
                        inputItem.AddAttribute(49, "type", "text");
                        inputItem.AddAttribute(50, "placeholder", Placeholder);
                        inputItem.AddAttribute(51, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandler));
                        // This is the usual binding triple: the value is formatted, onchange
                        // assigns FreeTextValue, and SetUpdatesAttributeName tells the renderer
                        // the browser changes "value" itself.
                        inputItem.AddAttribute(52, "value", BindConverter.FormatValue(FreeTextValue));
                        inputItem.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, newValue => FreeTextValue = newValue, FreeTextValue));
                        inputItem.SetUpdatesAttributeName("value");
                        inputItem.CloseElement();

                        // With text present the widget clears it, which goes through the
                        // FreeTextValue setter. Without text, it runs inline JS that toggles the
                        // list's "open" class and focuses the input.
                        if (Strings.HasValue(FreeTextValue))
                        {
                            inputItem.OpenElement(54, "span");
                            inputItem.AddAttribute(55, "class", "widget");
                            inputItem.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FreeTextValue = ""));
                            inputItem.AddMarkupContent(57, "<i class=\"fal fa-times-circle\"></i>");
                            inputItem.CloseElement();
                        }
                        else
                        {
                            inputItem.OpenElement(58, "span");
                            inputItem.AddAttribute(59, "class", "widget");
                            inputItem.AddAttribute(60, "onclick", "CoreHelpers.toggleClass('" + controlId + "-choices', 'open'); JsHelpers.setFocusById('" + controlId + "');");
                            inputItem.AddMarkupContent(61, "<i class=\"fas fa-caret-down\"></i>");
                            inputItem.CloseElement();
                        }

                        inputItem.OpenElement(62, "div");
                        inputItem.AddAttribute(63, "class", "choices");
                        inputItem.AddAttribute(64, "id", controlId + "-choices");

                        // One menu-item per option. A click stores the option's value, not its
                        // key, as the text. In this branch AllowFreeText is always true, so
                        // onmouseup always gets the toggle script.
                        foreach (var option in Options)
                        {
                            inputItem.OpenElement(65, "div");
                            inputItem.AddAttribute(66, "class", "menu-item");
                            inputItem.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FreeTextValue = option.Value.ToString()));
                            inputItem.AddAttribute(68, "onmouseup", AllowFreeText ? "CoreHelpers.toggleClass('" + controlId + "-choices', 'open');" : "");
                            inputItem.AddContent(69, option.Key);
                            inputItem.CloseElement();
                        }

                        inputItem.CloseElement();
                    }
                    else
                    {
                        // Select mode: a caret icon and a native select whose change goes to
                        // MakeSelection.
                        inputItem.AddMarkupContent(70, "<span class=\"select-widget\"><i class=\"fas fa-caret-down\"></i></span>\r\n                    ");
                        inputItem.OpenElement(71, "select");
                        inputItem.AddAttribute(72, "id", controlId);
                        inputItem.AddAttribute(73, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, MakeSelection));

                        // The empty option is marked selected whenever Value is null.
                        if (IncludeEmptySelection)
                            inputItem.AddContent(74, new MarkupString("<option value=\"\" " + (Value == null ? "selected" : "") + ">" + HttpUtility.HtmlEncode(SelectText) + "</option>"));

                        int index = 0;

                        foreach (var option in Options)
                        {
                            // Each option is written as encoded raw markup with the id controlId
                            // plus its index, e.g. "abc0", "abc1". It is marked selected when
                            // Value.Equals the option value.
                            inputItem.AddContent(75, new MarkupString(string.Format("<option id=\"{0}\" value=\"{1}\" {2}>{3}</option>", HttpUtility.HtmlEncode(controlId + index.ToString()), HttpUtility.HtmlEncode(Convert.ToString(option.Value)), Value != null && Value.Equals(option.Value) ? "selected" : "", HttpUtility.HtmlEncode(option.Key))));
                            index++;
                        }

                        inputItem.CloseElement();
                    }

                    inputItem.CloseElement();
                    inputItem.AddMarkupContent(76, "\r\n            ");
                    // Holds ErrorMessage, and is empty while the control is valid.
                    inputItem.OpenElement(77, "span");
                    inputItem.AddAttribute(78, "sf-validation-message", true);
                    inputItem.AddContent(79, ErrorMessage);
                    inputItem.CloseElement();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
