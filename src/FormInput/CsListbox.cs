/*
 * Renders a dropdown form control that either lets the user pick from Options or, when
 * AllowFreeText is set, lets them type a value or pick one from a list below a search field.
 * Selections, typed entries and parent assignments flow into the Value setter. It converts text to
 * OptionType, marks the control Dirty and raises ValueChanged, ChangeEvent and OnChange unless
 * triggerChangeEvent is off. Validate then recomputes Valid and ErrorMessage and rebuilds
 * WrapperAttributes, whose "invalid" entry drives the error styling on the next render. The
 * choices list opens and closes in the browser: an "open" class is toggled on elements whose ids
 * derive from controlId, through inline script strings and JS interop calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Components.UI;
using Halide;

namespace Garmerio.Components.FormInput {
    /// <summary>
    /// Listbox built on CsFormControl. It renders its own markup in BuildRenderTree instead of a
    /// Razor template, and it reuses Dirty, OnChange and the label layout parameters from that
    /// base.
    /// </summary>
    public class CsListbox : CsFormControl {
        #region Injected DI
        /// <summary>
        /// Interop runtime, used here only by the FreeTextValue setter to close the choices list
        /// and blur the input after a value is taken.
        /// </summary>
        [Inject]
        protected IJSRuntime JS { get; set;}
        #endregion
        
        #region Parameters
        /* Array of ListboxOption */
        [Parameter]
        public List<ListboxOption> Options { get; set; } = new List<ListboxOption> {};
        /* Type of Option.Value. When no Options are defined Type is set to default string */
        [Parameter]
        public Type OptionType { get; set; } = typeof(string);
        /* whether the field is required */
        [Parameter]
        public bool Required { get; set;}
        /* separate placeholder text */
        [Parameter]
        public string Placeholder { get; set; } = "";
        /* separate required text (default: Required) */
        [Parameter]
        public string RequiredText { get; set; } = "Required";
        /* Text in select menu when nothing is selected */
        [Parameter]
        public string SelectText { get; set; } = "";
        /* set css classes */
        [Parameter]
        public string CssClass { get; set;} = "";
        /* set width of the custom dropdown */
        [Parameter]
        public string Width { get; set;} = "15rem";
        /* Whether to use full width on small devices, default is true */
        [Parameter]
        public bool MobileUseFullWidth { get; set;} = true;
        /* Whether to include empty placeholer type selection at the top of the options list */
        [Parameter]
        public bool IncludeEmptySelection { get; set;} = true;
        /* Allow users to enter their own value */
        [Parameter]
        public bool AllowFreeText { get; set;}
        /* Initial / default value for the componenet */
        [Parameter]
        public object DefaultValue { get; set;}
        /* Value of the Free Text input */
        private string _freeTextValue { get; set;} = "";
        /*
         * Gets or sets the value of the listbox
         */
        [Parameter]
        public string FreeTextValue {
            // Returns only the cached text. Value may hold a converted copy of it, such as an int,
            // or null when conversion failed.
            get { return _freeTextValue; }
            // Every assignment runs this code, whether it comes from the input binder, the clear
            // widget, an option click or a parent parameter. Each one pushes the text into the
            // Value setter.
            set {
                // Empty text is stored as "". With OptionType string the Value setter keeps "",
                // but with other types it turns "" into null. Validate treats both as missing for
                // Required.
                if (Strings.IsEmpty(value)) {
                    Value = _freeTextValue = "";
                }
                else {
                    Value = _freeTextValue = value;
                }
                // These interop calls close the list and drop focus once a value is taken. Their
                // tasks are not awaited, so StateHasChanged below can run before the browser
                // applies them.
                JS.InvokeVoidAsync("CoreHelpers.removeClass", controlId + "-wrapper", "open");
                JS.InvokeVoidAsync("CoreHelpers.removeClass", controlId + "-choices", "open");
                JS.InvokeVoidAsync("JsHelpers.setBlurById", controlId);
                StateHasChanged();
            }
        }
        /// <summary>
        /// Backing field for Value. DirectSetValue and OnAfterRenderAsync write it directly, which
        /// skips conversion, Dirty and the change events.
        /// </summary>
        private object _value;
        /*
         * Gets or sets the value of the listbox
         */
        [Parameter]
        public object Value {
            get { return _value; }
            // All three branches only act when the stored value actually changes. Assigning the
            // same value again, including from a parent re-render, raises no events and leaves
            // Dirty untouched.
            set {
                // Text with a string OptionType is stored as given, compared by its text. Here ""
                // stays "" and does not become null, because this branch is checked before the
                // empty case below.
                if (value is string && OptionType == typeof(string)) {
                    // For example, if _value is "red" and value is "red", nothing happens. If
                    // value is "blue", the store, the events and the re-render all follow.
                    if (_value == null || (value.ToString() != _value.ToString()))
                    {
                        Dirty = true;
                        _value = value;     
                        if (triggerChangeEvent) {       
                            // The callbacks are started but not awaited. Handlers in the parent
                            // can still be running when this setter returns.
                            ValueChanged.InvokeAsync(_value);
                            ChangeEvent.InvokeAsync(_value);
                            OnChange.InvokeAsync(this);
                        }
                        StateHasChanged();
                    }
                }
                else if (value == null || value.ToString() == string.Empty) {
                    // The value is already null, so no events fire. Clearing an empty listbox
                    // twice raises nothing.
                    if (_value != null) {
                        Dirty = true;
                        _value = null;     
                        if (triggerChangeEvent) {       
                            ValueChanged.InvokeAsync(_value);
                            ChangeEvent.InvokeAsync(_value);
                            OnChange.InvokeAsync(this);
                        }
                        StateHasChanged();
                    }
                }
                else {
                    // Non-string values go through their text form and back. With OptionType int,
                    // the option value 7 becomes "7" and then 7 again, and "42" from free text
                    // becomes the int 42. Text the converter cannot parse gives null, and
                    // Validate then reports the free text as invalid.
                    TypeConverter conv = TypeDescriptor.GetConverter(OptionType);
                    // value2 stays null when the converter throws. The comparison below then
                    // treats a failed parse as a change to null.
                    object value2 = null;
                    try { value2 = conv.ConvertFromString(value.ToString()); } catch (Exception) { }
                    // The static Equals compares boxed values by content. So selecting the int 7
                    // when _value already holds 7 is not a change.
                    if (!Equals(value2, _value))
                    {
                        Dirty = true;
                        _value = value2;
                        if (triggerChangeEvent) {       
                            ValueChanged.InvokeAsync(_value);
                            ChangeEvent.InvokeAsync(_value);
                            OnChange.InvokeAsync(this);
                        }
                        StateHasChanged();
                    }
                }
            }
        }
        /*
         * onChange event
         */
        [Parameter]
        public EventCallback<object> ChangeEvent { get; set; }
        /*
         * onChange event
         */
        [Parameter]
        public EventCallback<object> ValueChanged { get; set; }
        #endregion
        
        // Control-level Variables
        /* Listbox ID */
        public string controlId = Strings.GuidToId(Guid.NewGuid());
        /* attributes for cs-listbox wrapper */
        private Dictionary<string, object> WrapperAttributes { get; set;} = new Dictionary<string, object> {};
        /* exact error message from screen validation */
        private string ErrorMessage = "";
        /* control-level validation */
        public bool Valid { get; set; } = true;
        /* whether to trigger change event or not on Validate() */
        public bool triggerChangeEvent { get; set; } = true;
        
        /* returns the currently selected option */
        public ListboxOption SelectedOption {
            // The option whose Value equals the current Value, using Equals. Option values must
            // therefore be the same type that OptionType conversion produces. An option holding
            // the string "7" never matches an int 7.
            get {
                ListboxOption option = Options.FirstOrDefault(o => 
                    (o.Value == null && Value == null) || 
                    (o.Value != null && o.Value.Equals(Value))
                );
                // Without an empty entry, the display falls back to the first option when nothing
                // matches. Value itself is not changed by this.
                if (option == null && !IncludeEmptySelection && Options.Count > 0) {
                    option = Options.First();
                }
                return option;
            }
        }
        
        /*
         * keyboard event handler
         */
        private async Task KeyHandler(KeyboardEventArgs args) {
            // Enter pushes the current free text through the Value setter again, so conversion
            // runs, and then validates. No other key is handled.
            if(args.Key == "Enter")
            {
                Value = FreeTextValue;
                await Validate();
            }
        }
        
        /*
         * set value without triggering change event
         */
        public void DirectSetValue(object value) {
            // Stores the object as given, with no conversion, no Dirty flag, no events and no
            // validation. A caller must pass a value already of OptionType for SelectedOption to
            // match it.
            _value = value;
            StateHasChanged();
        }
        
        /*
         * set value and optionally trigger change event
         */
        public async Task SetValue(object value, bool triggersChangeEvent = true) {
            // triggerChangeEvent is shared state read by the Value setter. It is switched off only
            // for the duration of this call and set back to true afterwards, whatever was passed
            // in.
            triggerChangeEvent = triggersChangeEvent;
            Value = value;
            await Validate();
            triggerChangeEvent = true;
        }

        /*
         * Select Event Handler
         */
        private async Task MakeSelection(ChangeEventArgs args) {
            // args.Value comes from the DOM, typically as text. It goes through the Value setter's
            // conversion before validation.
            Value = args.Value;
            await Validate();
        }
        
        /*
         * Resets Control state
         */
        private void ResetState() {
            // This clears any previous error so that Validate starts from a valid state.
            // SetAttributes then removes the "invalid" attribute.
            ErrorMessage = "";
            Valid = true;
            // OnInitialized calls this too, so the wrapper already has its width style and classes
            // on the first render.
            SetAttributes();
        }
        
        /*
         * Sets root level dictionary of attributes to support clean scaleable code 
         */
        public void SetAttributes() {
            // The dictionary is rebuilt from scratch each call. Dictionary.Add throws on a
            // duplicate key, so the entries must be cleared before they are added again.
            string classList = "";
            // clear all attributes
            WrapperAttributes.Clear();
            WrapperAttributes.Remove("invalid");
            // default wrapper attributes
            WrapperAttributes.Add("style", "--initial-width: " + Width + ";");
            // +classes
            if (MobileUseFullWidth) {
                // For example, with MobileUseFullWidth true and CssClass "wide", the class becomes
                // "mobile-use-full-width wide". With CssClass empty, Trim removes the trailing
                // space and leaves "mobile-use-full-width".
                classList = "mobile-use-full-width ";
            }
            // setting "invalid" attribute causes page style to change to red border, show error message, etc.
            if (!Valid) {
                // The value is empty on purpose. Only the attribute's presence matters to the
                // styling.
                WrapperAttributes.Add("invalid", "");
            }
            // set class 
            if (Strings.HasValue(CssClass)) {
                classList += CssClass;
            }
            // dump into our dictionary if anything
            if (Strings.HasValue(classList)) {
                WrapperAttributes.Add("class", classList.Trim());
            }
        }
        
        /*
         * Validation step of the control
         * validate may be asynchronous
         * handler allows the parent to trigger validation of this control
         */
        public override async Task<bool> Validate() {
            // reset state before control-level validation
            ResetState();
            
            // free text that OptionType cannot take leaves Value null
            if (AllowFreeText && Value == null && Strings.HasValue(FreeTextValue)) {
                // This check comes before the Required one. So with OptionType int, typing "abc"
                // reports "Not a valid value" and not RequiredText, even on a required field.
                Valid = false;
                ErrorMessage = "Not a valid value";
            }
            // required validation
            else if (Required && (Value == null || Value.ToString() == string.Empty)) {
                // A null Value and an empty string both count as missing. The clear widget
                // produces either one, depending on OptionType.
                Valid = false;
                ErrorMessage = RequiredText;
            }
            // The attributes are rebuilt after the checks because ResetState cleared them while
            // Valid was still true. This is what adds "invalid".
            SetAttributes();
            StateHasChanged();
            // The result is Valid as it stands after the checks. Callers such as a parent form can
            // use it without reading the property.
            return await Task.FromResult(Valid);
        }
        /* override callback function for after control is rendered with default validation */
        protected override async Task OnAfterRenderAsync(bool isFirstRender) {
            // DefaultValue is applied only after the first render and is written straight to
            // _value. It raises no change events, does not set Dirty and skips conversion, so it
            // should already be of OptionType. Validate's StateHasChanged then renders it.
            if (isFirstRender && DefaultValue != null) {
                _value = DefaultValue;
                await Validate();
            }
        }
        
        
        protected override async Task OnParametersSetAsync() 
        {
            // Adds nothing to the base parameter handling.
            await base.OnParametersSetAsync();
        }
        
        /*
         * Executed on load
         */
        protected override void OnInitialized() {
            // Runs once before the first render, so WrapperAttributes holds the style and class
            // entries when BuildRenderTree first reads it.
            ResetState();
        }

        /*
         * Renders the listbox markup
         */
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // Sequence numbers are fixed per code location and increase through this method and
            // the two Render methods, from 0 to 152. Blazor's diffing matches frames by these
            // numbers, so each one must stay unique and stable.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-listbox", true);
            builder.AddAttribute(2, "cs-form-control", true);
            // The style, class and optional "invalid" entries from SetAttributes are spread onto
            // the root div.
            builder.AddMultipleAttributes(3, WrapperAttributes);
            builder.AddMarkupContent(4, "\r\n    ");
            // The label component owns the label, help and responsive layout. The listbox passes
            // its inherited layout parameters through unchanged and supplies its own markup as
            // InputTemplate.
            builder.OpenComponent<CsInputLabel>(5);
            builder.AddAttribute(6, "Content", Content);
            builder.AddAttribute(7, "FieldName", FieldName);
            builder.AddAttribute(8, "Label", Label);
            builder.AddAttribute(9, "Help", Help);
            builder.AddAttribute(10, "Required", Required);
            builder.AddAttribute(11, "HorizontalLabelColumnWidthRem", HorizontalLabelColumnWidthRem);
            builder.AddAttribute(12, "PhabHorizontalLabelColumnWidthRem", PhabHorizontalLabelColumnWidthRem);
            builder.AddAttribute(13, "TabpHorizontalLabelColumnWidthRem", TabpHorizontalLabelColumnWidthRem);
            builder.AddAttribute(14, "TablHorizontalLabelColumnWidthRem", TablHorizontalLabelColumnWidthRem);
            builder.AddAttribute(15, "NoteHorizontalLabelColumnWidthRem", NoteHorizontalLabelColumnWidthRem);
            builder.AddAttribute(16, "DeskHorizontalLabelColumnWidthRem", DeskHorizontalLabelColumnWidthRem);
            builder.AddAttribute(17, "ElasHorizontalLabelColumnWidthRem", ElasHorizontalLabelColumnWidthRem);
            builder.AddAttribute(18, "HorizontalColGap", HorizontalColGap);
            builder.AddAttribute(19, "PhabHorizontalColGap", PhabHorizontalColGap);
            builder.AddAttribute(20, "TabpHorizontalColGap", TabpHorizontalColGap);
            builder.AddAttribute(21, "TablHorizontalColGap", TablHorizontalColGap);
            builder.AddAttribute(22, "NoteHorizontalColGap", NoteHorizontalColGap);
            builder.AddAttribute(23, "DeskHorizontalColGap", DeskHorizontalColGap);
            builder.AddAttribute(24, "ElasHorizontalColGap", ElasHorizontalColGap);
            builder.AddAttribute(25, "HorizontalRowGap", HorizontalRowGap);
            builder.AddAttribute(26, "PhabHorizontalRowGap", PhabHorizontalRowGap);
            builder.AddAttribute(27, "TabpHorizontalRowGap", TabpHorizontalRowGap);
            builder.AddAttribute(28, "TablHorizontalRowGap", TablHorizontalRowGap);
            builder.AddAttribute(29, "NoteHorizontalRowGap", NoteHorizontalRowGap);
            builder.AddAttribute(30, "DeskHorizontalRowGap", DeskHorizontalRowGap);
            builder.AddAttribute(31, "ElasHorizontalRowGap", ElasHorizontalRowGap);
            builder.AddAttribute(32, "InputTemplate", (RenderFragment)(inputBuilder => {
                inputBuilder.AddMarkupContent(33, "\r\n            <div class=\"cs-listbox-placeholder\"></div>\r\n            ");
                inputBuilder.OpenElement(34, "div");
                inputBuilder.AddAttribute(35, "cs-wrapper", true);
                // Its id is controlId plus "-wrapper". The toggle scripts and the FreeTextValue
                // setter add and remove "open" on this element by that id.
                inputBuilder.AddAttribute(36, "id", controlId + "-wrapper");
                inputBuilder.AddMarkupContent(37, "\r\n");
                // Free text mode needs three columns: search icon, input and widget. Select mode
                // needs two: input and chevron. The choices row spans all of them either way.
                string cols = "auto min-content";
                if (AllowFreeText) {
                    cols = "min-content auto min-content";
                }
                inputBuilder.AddContent(38, "                ");
                inputBuilder.OpenComponent<CsGrid>(39);
                inputBuilder.AddAttribute(40, "Cols", cols);
                inputBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(gridBuilder => {
                    gridBuilder.AddMarkupContent(42, "\r\n");
                    // Exactly one of the two layouts is rendered. Their sequence ranges do not
                    // overlap, so switching AllowFreeText gives the diff distinct frames.
                    if (AllowFreeText) {
                        RenderFreeTextChoices(gridBuilder);
                    }
                    else {
                        RenderSelectChoices(gridBuilder);
                    }
                    gridBuilder.AddContent(145, "                ");
                }));
                inputBuilder.CloseComponent();
                inputBuilder.AddMarkupContent(146, "\r\n            ");
                inputBuilder.CloseElement();
                inputBuilder.AddMarkupContent(147, "\r\n            ");
                inputBuilder.OpenElement(148, "span");
                inputBuilder.AddAttribute(149, "cs-validation-message", true);
                // This shows the text set by Validate, which is empty while the control is valid.
                inputBuilder.AddContent(150, ErrorMessage);
                inputBuilder.CloseElement();
                inputBuilder.AddMarkupContent(151, "\r\n        ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(152, "\r\n");
            builder.CloseElement();
        }

        /* script that opens or closes the choices */
        private string ToggleScript() {
            // The returned string becomes an inline DOM handler when set as an event attribute. It
            // runs in the browser without a round trip to .NET, and it toggles "open" on the
            // wrapper and on the choices list together.
            return "CoreHelpers.toggleClass('" + controlId + "-wrapper', 'open'); CoreHelpers.toggleClass('" + controlId + "-choices', 'open');";
        }

        /* script that opens or closes the choices and focuses the input */
        private string ToggleFocusScript() {
            // This adds focusing the input whose id is controlId, so opening the list by its
            // widget also puts the caret or focus on the input.
            return ToggleScript() + " JsHelpers.setFocusById('" + controlId + "');";
        }

        /*
         * Renders the search input and choices when free text is allowed
         */
        private void RenderFreeTextChoices(RenderTreeBuilder gridBuilder) {
            gridBuilder.AddContent(43, "                        ");
            gridBuilder.OpenComponent<CsGridItem>(44);
            gridBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(itemBuilder => {
                itemBuilder.AddMarkupContent(46, "<span class=\"search-widget\"><i class=\"fal fa-search\"></i></span>");
            }));
            gridBuilder.CloseComponent();
            gridBuilder.AddMarkupContent(47, "\r\n                        ");
            gridBuilder.OpenComponent<CsGridItem>(48);
            gridBuilder.AddAttribute(49, "ChildContent", (RenderFragment)(itemBuilder => {
                itemBuilder.OpenElement(50, "input");
                // The input takes controlId as its id, which lets setFocusById and setBlurById
                // target it.
                itemBuilder.AddAttribute(51, "id", controlId);
                itemBuilder.AddAttribute(52, "type", "text");
                itemBuilder.AddAttribute(53, "placeholder", Placeholder);
                itemBuilder.AddAttribute(54, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandler));
                // Together with the binder and SetUpdatesAttributeName below, this is a
                // hand-written two-way bind. The DOM change event writes the new text into
                // FreeTextValue, and that text flows on into Value.
                itemBuilder.AddAttribute(55, "value", BindConverter.FormatValue(FreeTextValue));
                itemBuilder.AddAttribute(56, "onchange", EventCallback.Factory.CreateBinder(this, newValue => { FreeTextValue = newValue; }, FreeTextValue));
                itemBuilder.SetUpdatesAttributeName("value");
                itemBuilder.CloseElement();
            }));
            gridBuilder.CloseComponent();
            gridBuilder.AddMarkupContent(57, "\r\n                        ");
            gridBuilder.OpenComponent<CsGridItem>(58);
            gridBuilder.AddAttribute(59, "ChildContent", (RenderFragment)(itemBuilder => {
                itemBuilder.AddMarkupContent(60, "\r\n");
                // With text present, the widget is a clear button. Clicking it sets FreeTextValue
                // to "", which closes the list and clears Value. Without text, it is a chevron
                // that opens the list and focuses the input.
                if (Strings.HasValue(FreeTextValue)) {
                    itemBuilder.AddContent(61, "                            ");
                    itemBuilder.OpenElement(62, "span");
                    itemBuilder.AddAttribute(63, "class", "widget");
                    itemBuilder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { FreeTextValue = ""; }));
                    itemBuilder.AddMarkupContent(65, "<i class=\"fal fa-times-circle\"></i>");
                    itemBuilder.CloseElement();
                    itemBuilder.AddMarkupContent(66, "\r\n");
                }
                else {
                    itemBuilder.AddContent(67, "                            ");
                    itemBuilder.OpenElement(68, "span");
                    itemBuilder.AddAttribute(69, "class", "widget");
                    itemBuilder.AddAttribute(70, "onclick", ToggleFocusScript());
                    itemBuilder.AddMarkupContent(71, "<i class=\"fal fa-chevron-down\"></i>");
                    itemBuilder.CloseElement();
                    itemBuilder.AddMarkupContent(72, "\r\n");
                }
                itemBuilder.AddContent(73, "                        ");
            }));
            gridBuilder.CloseComponent();
            gridBuilder.AddMarkupContent(74, "\r\n                        ");
            gridBuilder.OpenComponent<CsGridItem>(75);
            gridBuilder.AddAttribute(76, "ColStart", "1");
            // A grid end of -1 means the last grid line, so the choices list spans every column
            // whatever cols holds.
            gridBuilder.AddAttribute(77, "ColEnd", "-1");
            gridBuilder.AddAttribute(78, "ChildContent", (RenderFragment)(itemBuilder => {
                itemBuilder.AddMarkupContent(79, "\r\n                            ");
                itemBuilder.OpenElement(80, "div");
                itemBuilder.AddAttribute(81, "class", "choices");
                itemBuilder.AddAttribute(82, "id", controlId + "-choices");
                itemBuilder.AddMarkupContent(83, "\r\n");
                // Each C# foreach iteration has its own option variable, so each click handler
                // captures the option it was rendered for.
                foreach (ListboxOption option in Options) {
                    itemBuilder.AddContent(84, "                                    ");
                    itemBuilder.OpenElement(85, "div");
                    itemBuilder.AddAttribute(86, "class", "menu-item");
                    // A click writes the option's text form into FreeTextValue. The Value setter
                    // then converts it back to OptionType, so the option int 7 becomes "7" and
                    // then 7 again.
                    itemBuilder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { FreeTextValue = option.Value.ToString(); }));
                    itemBuilder.AddAttribute(88, "onmouseup", AllowFreeText ? ToggleScript() : "");
                    // Nesting is shown by two dashes per Level. Level 2 renders "----" before the
                    // label.
                    itemBuilder.AddContent(89, new string('-', option.Level * 2));
                    itemBuilder.AddContent(90, option.Label);
                    itemBuilder.CloseElement();
                    itemBuilder.AddMarkupContent(91, "\r\n");
                }
                itemBuilder.AddContent(92, "                            ");
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(93, "\r\n                        ");
            }));
            gridBuilder.CloseComponent();
            gridBuilder.AddMarkupContent(94, "\r\n");
        }

        /*
         * Renders the read-only input and choices when only listed options may be picked
         */
        private void RenderSelectChoices(RenderTreeBuilder gridBuilder) {
            gridBuilder.AddContent(95, "                        ");
            gridBuilder.OpenComponent<CsGridItem>(96);
            gridBuilder.AddAttribute(97, "ChildContent", (RenderFragment)(itemBuilder => {
                itemBuilder.AddMarkupContent(98, "\r\n                            ");
                itemBuilder.OpenElement(99, "input");
                itemBuilder.AddAttribute(100, "id", controlId);
                itemBuilder.AddAttribute(101, "type", "text");
                itemBuilder.AddAttribute(102, "placeholder", Placeholder);
                // The input is read-only here. It only shows the selected label, or SelectText
                // when SelectedOption is null, and it opens the list when clicked.
                itemBuilder.AddAttribute(103, "readonly", "readonly");
                itemBuilder.AddAttribute(104, "value", SelectedOption != null ? SelectedOption.Label : SelectText);
                itemBuilder.AddAttribute(105, "style", "cursor: pointer;");
                itemBuilder.AddAttribute(106, "class", SelectedOption != null ? "" : "placeholder");
                itemBuilder.AddAttribute(107, "onclick", ToggleFocusScript());
                // Leaving the input closes the list. This inline script removes "open" from the
                // wrapper and the choices list in the browser.
                itemBuilder.AddAttribute(108, "onblur", "CoreHelpers.removeClass('" + controlId + "-wrapper', 'open'); CoreHelpers.removeClass('" + controlId + "-choices', 'open');");
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(109, "\r\n                        ");
            }));
            gridBuilder.CloseComponent();
            gridBuilder.AddMarkupContent(110, "\r\n                        ");
            gridBuilder.OpenComponent<CsGridItem>(111);
            gridBuilder.AddAttribute(112, "ChildContent", (RenderFragment)(itemBuilder => {
                itemBuilder.OpenElement(113, "span");
                itemBuilder.AddAttribute(114, "class", "widget");
                itemBuilder.AddAttribute(115, "onclick", ToggleFocusScript());
                itemBuilder.AddMarkupContent(116, "<i class=\"fal fa-chevron-down\"></i>");
                itemBuilder.CloseElement();
            }));
            gridBuilder.CloseComponent();
            gridBuilder.AddMarkupContent(117, "\r\n                        ");
            gridBuilder.OpenComponent<CsGridItem>(118);
            gridBuilder.AddAttribute(119, "ColStart", "1");
            gridBuilder.AddAttribute(120, "ColEnd", "-1");
            gridBuilder.AddAttribute(121, "ChildContent", (RenderFragment)(itemBuilder => {
                itemBuilder.AddMarkupContent(122, "\r\n                            ");
                itemBuilder.OpenElement(123, "div");
                itemBuilder.AddAttribute(124, "class", "choices");
                itemBuilder.AddAttribute(125, "id", controlId + "-choices");
                itemBuilder.AddMarkupContent(126, "\r\n");
                // The optional first entry shows SelectText and sets Value to null. Selecting it
                // raises the change events if a value was set before.
                if (IncludeEmptySelection) {
                    itemBuilder.AddContent(127, "                                    ");
                    itemBuilder.OpenElement(128, "div");
                    itemBuilder.AddAttribute(129, "class", "menu-item placeholder");
                    // The selection is made on mousedown because the browser fires mousedown
                    // before the input's blur. So the choice is recorded before the blur handler
                    // hides the list.
                    itemBuilder.AddAttribute(130, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Value = null; }));
                    itemBuilder.AddAttribute(131, "onmouseup", ToggleScript());
                    itemBuilder.AddContent(132, SelectText);
                    itemBuilder.CloseElement();
                    itemBuilder.AddMarkupContent(133, "\r\n");
                }
                foreach (ListboxOption option in Options) {
                    itemBuilder.AddContent(134, "                                    ");
                    itemBuilder.OpenElement(135, "div");
                    itemBuilder.AddAttribute(136, "class", "menu-item");
                    // The option's own Value goes into the setter, so a non-string value is
                    // compared by content and not through text.
                    itemBuilder.AddAttribute(137, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Value = option.Value; }));
                    itemBuilder.AddAttribute(138, "onmouseup", ToggleScript());
                    itemBuilder.AddContent(139, new string('-', option.Level * 2));
                    itemBuilder.AddContent(140, option.Label);
                    itemBuilder.CloseElement();
                    itemBuilder.AddMarkupContent(141, "\r\n");
                }
                itemBuilder.AddContent(142, "                            ");
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(143, "\r\n                        ");
            }));
            gridBuilder.CloseComponent();
            gridBuilder.AddMarkupContent(144, "\r\n");
        }
    }
}
