/*
 * Implements a Blazor form text field that renders as a multi-line textarea, a single input of the
 * requested type, or plain text in label mode, inside a CsInputLabel wrapper. Typed text flows
 * through the Value setter, which normalises it and raises the change callbacks. Validate turns
 * the length, pattern and match rules into the Valid flag and ErrorMessage, and SetAttributes
 * copies that state into the attribute dictionaries spread onto the rendered elements. Browser
 * work such as auto-height, focus and reading the live text goes through IJSRuntime calls keyed by
 * the per-instance controlId.
 */
using Halide;
using Microsoft.AspNetCore.Components;
using Garmerio.Components.UI;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Garmerio.Components.FormInput
{
    /// <summary>
    /// Only Validate() is overridden here; Dirty, Label, Help, Content, FieldName and the gap and
    /// column-width values passed to CsInputLabel come from CsFormControl.
    /// </summary>
    public class CsTextbox : CsFormControl
    {
        /// <summary>
        /// Extra rules passed only to Validate(CsTextboxOptions); the parameterless Validate passes
        /// null, so these checks are skipped there.
        /// </summary>
        public class CsTextboxOptions
        {
            /// <summary>
            /// Validate compares this against Value only when it is non-empty, so leaving it ""
            /// turns the match check off.
            /// </summary>
            public string MustMatchValue = "";
            public string MustMatchText = "";
        }


        /// <summary>
        /// Used for every browser call. It is needed from initialization onward, because the Value
        /// setter can call it when DefaultValue is applied.
        /// </summary>
        [Inject]
        protected IJSRuntime JS { get; set; }

        [Parameter]
        public bool Autocomplete { get; set; } = true;
        [Parameter]
        public bool Autocorrect { get; set; } = true;
        [Parameter]
        public bool Spellcheck { get; set; } = true;
        /// <summary>
        /// Given to the textarea's rows attribute, so it only has an effect when InputType is
        /// "text".
        /// </summary>
        [Parameter]
        public int Rows { get; set; } = 1;
        /// <summary>
        /// When false, the Value setter removes CR and LF and the rendered onkeypress script
        /// cancels the Enter key.
        /// </summary>
        [Parameter]
        public bool AllowEnter { get; set; }
        [Parameter]
        public bool AutoHeight { get; set; } = true;
        [Parameter]
        public bool Disabled { get; set; }
        [Parameter]
        public bool ReadOnly { get; set; }
        [Parameter]
        public bool Required { get; set; }
        [Parameter]
        public bool NoFrame { get; set; }
        [Parameter]
        public bool LabelMode { get; set; }
        [Parameter]
        public bool NoIcon { get; set; }
        [Parameter]
        public string DefaultValue { get; set; } = "";
        [Parameter]
        public string Id { get; set; } = "";
        /// <summary>
        /// Shown under the field with a slug of Value appended, and only when both this and Value
        /// are non-empty.
        /// </summary>
        [Parameter]
        public string SlugRootUrl { get; set; }
        /// <summary>
        /// The getter turns null into an empty string, so validation and rendering can read Length
        /// and compare without null checks.
        /// </summary>
        [Parameter]
        public string Value
        {
            get
            {
                return _Value ?? String.Empty;
            }
            set
            {
                // Nothing runs unless the incoming text differs from the stored one, so handing
                // over the same text again does not re-raise the callbacks.
                if (_Value != value)
                {
                    _Value = value;
                    // Example: with AllowEnter false, "a\r\nb" is stored as "ab", and every
                    // callback below receives "ab".
                    if (!AllowEnter) _Value = _Value?.Replace("\r", "").Replace("\n", "");
                    Dirty = true;
                    // Three callbacks follow: the bound ValueChanged, ChangeEvent with the text,
                    // and OnChange with this component.
                    ValueChanged.InvokeAsync(_Value);
                    ChangeEvent.InvokeAsync(_Value);
                    OnChange.InvokeAsync(this);
                    if (AutoHeight) JS.InvokeVoidAsync("CsTextbox.textareaAutoHeight", controlId);
                }
            }
        }
        [Parameter]
        public double Scale { get; set; } = 1;
        [Parameter]
        public string MaxLength { get; set; } = "";
        [Parameter]
        public string MinLength { get; set; } = "";
        [Parameter]
        public string Width { get; set; } = "";
        [Parameter]
        public string Placeholder { get; set; } = "";
        [Parameter]
        public string RequiredText { get; set; } = "";
        [Parameter]
        public string InputType { get; set; } = "text";
        [Parameter]
        public string ValidationPattern { get; set; } = "";
        [Parameter]
        public string ValidationText { get; set; } = "";
        [Parameter]
        public double RemSize { get; set; } = 1;

        [Parameter]
        public EventCallback<string> PressEnterEvent { get; set; }
        [Parameter]
        public EventCallback<string> ChangeEvent { get; set; }
        [Parameter]
        public EventCallback<string> BlurEvent { get; set; }
        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// SetAttributes reads this flag, so it must run after every change to Valid for the
        /// wrapper's "invalid" attribute to follow.
        /// </summary>
        public bool Valid { get; set; } = true;


        /// <summary>
        /// A new Guid per instance, used as the DOM id of the inner textarea or input and as the
        /// key for every JS call. The Id parameter goes on the outer div instead.
        /// </summary>
        Guid controlId = Guid.NewGuid();
        /// <summary>
        /// Both dictionaries are rebuilt by SetAttributes and spread onto the outer div and the
        /// inner element on each render.
        /// </summary>
        Dictionary<string, Object> WrapperAttributes { get; set; } = new Dictionary<string, Object>();
        Dictionary<string, Object> InputAttributes { get; set; } = new Dictionary<string, Object>();
        private string ErrorMessage = "";
        private string _Value;

        /// <summary>
        /// Turns the current parameters and Valid into HTML attributes. Boolean attributes such as
        /// readonly, required and invalid are added with an empty value, so being present is what
        /// counts.
        /// </summary>
        public void SetAttributes()
        {
            // Clearing first is required because Dictionary.Add throws on a duplicate key, and
            // this method runs again on every reset and validation.
            WrapperAttributes.Clear();
            InputAttributes.Clear();
            InputAttributes.Add("spellcheck", Spellcheck ? "true" : "false");
            InputAttributes.Add("autocomplete", Autocomplete ? "on" : "off");
            InputAttributes.Add("autocorrect", Autocorrect ? "on" : "off");
            // maxlength is emitted only when MaxLength passes Identify.IsPureNumeric; any other
            // text leaves the browser limit off.
            if (Identify.IsPureNumeric(MaxLength)) InputAttributes.Add("maxlength", MaxLength);

            if (ReadOnly)
            {
                InputAttributes.Add("readonly", "");
                WrapperAttributes.Add("readonly", "");
            }
            if (Required) InputAttributes.Add("required", "");
            // The "invalid" marker goes on the wrapper, not the inner element, so it can style the
            // whole field.
            if (!Valid) WrapperAttributes.Add("invalid", "");
        }

        /// <summary>
        /// Sets Value only when it differs, then re-runs auto-height either way, so the height is
        /// refreshed even when the text is unchanged.
        /// </summary>
        public async Task SetValue(string value)
        {
            if (Value != value) Value = value;
            if (AutoHeight) await JS.InvokeVoidAsync("CsTextbox.textareaAutoHeight", controlId);
        }

        /// <summary>
        /// Reads the live text from the browser by controlId and pushes it through SetValue. The
        /// return value is the normalised Value, so with AllowEnter false any line breaks read from
        /// the box are gone.
        /// </summary>
        public async Task<string> GetValue()
        {
            var value = await JS.InvokeAsync<string>("CsTextbox.getValue", controlId);
            await SetValue(value);
            return Value;
        }

        /// <summary>
        /// Clears the error and marks the field valid, then rebuilds the attributes so the
        /// "invalid" marker is dropped.
        /// </summary>
        private void ResetState()
        {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
        }

        /// <summary>
        /// On leaving the field, a non-empty value is fully validated, while an empty one only
        /// resets state. An empty Required field is therefore not flagged on blur; that happens
        /// only when Validate is called. BlurEvent gets the stored text after this.
        /// </summary>
        private async Task BlurHandler()
        {
            // if there is a value, validate
            if (Strings.HasValue(Value)) await Validate();
            else ResetState();
            await BlurEvent.InvokeAsync(_Value);
        }


        /// <summary>
        /// Runs on every key down: it clears any shown error and resizes the box as the user types.
        /// </summary>
        private async Task KeyHandler(KeyboardEventArgs args)
        {
            ResetState();
            if (AutoHeight) await JS.InvokeVoidAsync("CsTextbox.textareaAutoHeight", controlId);
            // Enter does not commit the text (the keypress is cancelled), so the text is read
            // from the box.
            if (args.Key == "Enter") await PressEnterEvent.InvokeAsync(await GetValue());
        }

        /// <summary>
        /// Used by the pen icon's label and passed to CsInputLabel as its SetFocus callback.
        /// </summary>
        public async Task SetFocus()
        {
            await JS.InvokeVoidAsync("JsHelpers.setFocusById", controlId);
        }

        public override async Task<bool> Validate()
        {
            return await Validate(null);
        }

        /// <summary>
        /// Starts from a clean state, then checks the rules. A Required empty value stops there;
        /// otherwise every rule runs, and each failure overwrites ErrorMessage.
        /// </summary>
        public async Task<bool> Validate(CsTextboxOptions options)
        {
            ResetState();
            if (Required && Strings.IsEmpty(Value))
            {
                Valid = false;
                ErrorMessage = RequiredText;
            }
            else
            {
                // Rules run in this order: min length, max length, pattern, then match. Example:
                // "ab" with MinLength "3" that also fails ValidationPattern ends with ErrorMessage
                // = ValidationText, because the last failing rule wins.
                if (Identify.IsPureNumeric(MinLength) && Value.Length < int.Parse(MinLength))
                {
                    Valid = false;
                    ErrorMessage = "Must be at least " + MinLength + " characters";
                }
                if (Identify.IsPureNumeric(MaxLength) && Value.Length > int.Parse(MaxLength))
                {
                    Valid = false;
                    ErrorMessage = "Must be fewer than " + MaxLength + " characters";
                }
                // The pattern check runs only when ValidationPattern is non-empty. For "email" and
                // "password" it is set in OnInitializedAsync.
                if (Strings.HasValue(ValidationPattern) && !Identify.MatchesPattern(Value, ValidationPattern))
                {
                    Valid = false;
                    ErrorMessage = ValidationText;
                }
                // Example: MustMatchValue "Abc1!xyz" with Value "Abc1!xy" fails and shows
                // MustMatchText; an empty MustMatchValue skips this check.
                if (options != null && Strings.HasValue(options.MustMatchValue) && options.MustMatchValue != Value)
                {
                    Valid = false;
                    ErrorMessage = options.MustMatchText;
                }
            }
            // The attributes must be rebuilt after Valid is decided, and StateHasChanged
            // re-renders the "invalid" marker and the message span.
            SetAttributes();
            StateHasChanged();
            await Task.FromResult<Object>(null);
            return Valid;
        }

        /// <summary>
        /// The auto-height script needs the element in the DOM, so it runs once after the first
        /// render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender && AutoHeight) await JS.InvokeVoidAsync("CsTextbox.textareaAutoHeight", controlId);
        }

        /// <summary>
        /// Label mode is applied after the base assigns the parameters, so these values win over
        /// anything the parent passes, each time parameters are set.
        /// </summary>
        public async override Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
            if (LabelMode)
            {
                ReadOnly = false;
                NoFrame = false;
                NoIcon = true;
                AutoHeight = false;
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Input-type defaults are applied once, before the first render, and then the initial
        /// attributes are built.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // For email and password, ValidationPattern and ValidationText are overwritten
            // whatever the parent passed. Placeholder is filled only when it is empty.
            if (InputType == "email")
            {
                if (Strings.IsEmpty(Placeholder)) Placeholder = "name@example.com";
                ValidationPattern = @"^(?!^.{254})([a-zA-Z0-9_'+*$%\^&!\.\-])+\@(([a-zA-Z0-9\-])+\.)+([a-zA-Z0-9:]{2,4})+$";
                ValidationText = "Invalid email address format";
            }
            else if (InputType == "search")
            {
                if (Strings.IsEmpty(Placeholder)) Placeholder = "search";
            }
            else if (InputType == "password")
            {
                if (Strings.IsEmpty(Placeholder)) Placeholder = "use at least one capital, 0-9, and symbol";
                // The lookaheads require at least one lowercase letter, one capital, one digit and
                // one symbol from the listed set, and the body allows 8 to 64 characters with no
                // whitespace.
                ValidationPattern = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[~!@#$%^&*\(\)_+=\[{\]};:<>|./?,-])\S{8,64}$";
                ValidationText = "Must be 8-64 characters with at least one capital, one number, and one: ~!@#$%^&*()_+=[]{};:<>|./?,-";
            }
            ResetState();
            // DefaultValue goes through the setter, so it sets Dirty and raises the change
            // callbacks just as typed text does.
            if (Strings.HasValue(DefaultValue)) Value = DefaultValue;
            await Task.FromResult<Object>(null);
        }


        /// <summary>
        /// The sequence numbers are fixed per source position, so Blazor's diffing can match frames
        /// between renders. Each branch below uses its own range.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", Id);
            __builder.AddAttribute(2, "type", InputType);
            __builder.AddAttribute(3, "role", "textbox");
            __builder.AddAttribute(4, "cs-textbox", true);
            __builder.AddAttribute(5, "cs-form-control", true);
            __builder.AddMultipleAttributes(6, WrapperAttributes);
            // Example: RemSize 1, empty Width and Scale 1 give "--font-size: 1rem;--display:
            // block; --scale: 1;". A RemSize of 0 or less drops the font-size part.
            __builder.AddAttribute(7, "style", (RemSize > 0 ? "--font-size: " + RemSize  + "rem;" : "") + (Strings.IsEmpty(Width) ? "--display: block;" : "") + " --scale: " + Scale + ";");
            // The label component lays out the caption and help, and it renders the field itself
            // through the InputTemplate fragment below.
            __builder.OpenComponent<CsInputLabel>(8);
            __builder.AddAttribute(9, "Content", Content);
            __builder.AddAttribute(10, "FieldName", FieldName);
            __builder.AddAttribute(11, "Label", Label);
            __builder.AddAttribute(12, "Help", Help);
            __builder.AddAttribute(13, "SetFocus", EventCallback.Factory.Create(this, SetFocus));
            __builder.AddAttribute(14, "Required", Required);
            __builder.AddAttribute(15, "HorizontalLabelColumnWidthRem", HorizontalLabelColumnWidthRem);
            __builder.AddAttribute(16, "PhabHorizontalLabelColumnWidthRem", PhabHorizontalLabelColumnWidthRem);
            __builder.AddAttribute(17, "TabpHorizontalLabelColumnWidthRem", TabpHorizontalLabelColumnWidthRem);
            __builder.AddAttribute(18, "TablHorizontalLabelColumnWidthRem", TablHorizontalLabelColumnWidthRem);
            __builder.AddAttribute(19, "NoteHorizontalLabelColumnWidthRem", NoteHorizontalLabelColumnWidthRem);
            __builder.AddAttribute(20, "DeskHorizontalLabelColumnWidthRem", DeskHorizontalLabelColumnWidthRem);
            __builder.AddAttribute(21, "ElasHorizontalLabelColumnWidthRem", ElasHorizontalLabelColumnWidthRem);
            __builder.AddAttribute(22, "HorizontalColGap", HorizontalColGap);
            __builder.AddAttribute(23, "PhabHorizontalColGap", PhabHorizontalColGap);
            __builder.AddAttribute(24, "TabpHorizontalColGap", TabpHorizontalColGap);
            __builder.AddAttribute(25, "TablHorizontalColGap", TablHorizontalColGap);
            __builder.AddAttribute(26, "NoteHorizontalColGap", NoteHorizontalColGap);
            __builder.AddAttribute(27, "DeskHorizontalColGap", DeskHorizontalColGap);
            __builder.AddAttribute(28, "ElasHorizontalColGap", ElasHorizontalColGap);
            __builder.AddAttribute(29, "HorizontalRowGap", HorizontalRowGap);
            __builder.AddAttribute(30, "PhabHorizontalRowGap", PhabHorizontalRowGap);
            __builder.AddAttribute(31, "TabpHorizontalRowGap", TabpHorizontalRowGap);
            __builder.AddAttribute(32, "TablHorizontalRowGap", TablHorizontalRowGap);
            __builder.AddAttribute(33, "NoteHorizontalRowGap", NoteHorizontalRowGap);
            __builder.AddAttribute(34, "DeskHorizontalRowGap", DeskHorizontalRowGap);
            __builder.AddAttribute(35, "ElasHorizontalRowGap", ElasHorizontalRowGap);
            // The fragment captures this component, so it reads the current Value, ErrorMessage
            // and attributes each time CsInputLabel renders it.
            __builder.AddAttribute(48, "InputTemplate", (RenderFragment)((__builder3) => {
                    __builder3.OpenElement(49, "div");
                    __builder3.AddAttribute(50, "cs-wrapper", true);
                    __builder3.AddAttribute(51, "class", ((NoFrame ? "no-frame " : "") + (NoIcon ? "no-icon " : "") + (LabelMode ? "label-mode " : "")).Trim());
                    __builder3.AddAttribute(52, "style", Strings.HasValue(Width) ? "--tabp-width: " + Width + ";" : "");
                    // Label mode shows Value as plain text with no editable element, so no key,
                    // blur or change handlers are attached.
                    if (LabelMode)
                    {
                        __builder3.OpenElement(53, "div");
                        __builder3.AddContent(54, Value);
                        __builder3.CloseElement();
                    }
                    else if (InputType.ToLower() == "text")
                    {
                        // InputType "text" (any case) becomes a textarea, so the field can show
                        // several rows and grow with auto-height.
                        __builder3.OpenElement(55, "textarea");
                        __builder3.AddAttribute(56, "id", controlId);
                        __builder3.AddAttribute(57, "rows", Rows);
                        __builder3.AddMultipleAttributes(58, InputAttributes);
                        __builder3.AddAttribute(59, "placeholder", Placeholder);
                        __builder3.AddAttribute(60, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandler));
                        // When Enter is not allowed, this inline script returns false for key code
                        // 13, which cancels the keypress. That is why KeyHandler reads the text
                        // back from the box on Enter.
                        __builder3.AddAttribute(61, "onkeypress", (!AllowEnter ? "return event.keyCode != 13;" : ""));
                        __builder3.AddAttribute(62, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, BlurHandler));
                        __builder3.AddAttribute(63, "value", BindConverter.FormatValue(Value));
                        // Changes come back through the Value setter, so typed text is normalised
                        // and raises the same callbacks as code that sets Value.
                        // SetUpdatesAttributeName tells Blazor that this event updates "value".
                        __builder3.AddAttribute(64, "onchange", EventCallback.Factory.CreateBinder<String>(this, __value => Value = __value, Value));
                        __builder3.SetUpdatesAttributeName("value");
                        __builder3.CloseElement();
                    }
                    else if (InputType.ToLower() == "currency")
                    {
                        // The currency input has an empty span placed before it; the percentage
                        // branch below places its span after the input.
                        __builder3.AddMarkupContent(65, "<span></span>\r\n                    ");
                        __builder3.OpenElement(66, "input");
                        __builder3.AddAttribute(67, "type", InputType);
                        __builder3.AddAttribute(68, "cs-textbox-input", true);
                        __builder3.AddAttribute(69, "id", controlId);
                        __builder3.AddMultipleAttributes(70, InputAttributes);
                        __builder3.AddAttribute(71, "placeholder", Placeholder);
                        __builder3.AddAttribute(72, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandler));
                        __builder3.AddAttribute(73, "onkeypress", (!AllowEnter ? "return event.keyCode != 13;" : ""));
                        __builder3.AddAttribute(74, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, BlurHandler));
                        __builder3.AddAttribute(75, "value", BindConverter.FormatValue(Value));
                        __builder3.AddAttribute(76, "onchange", EventCallback.Factory.CreateBinder<String>(this, __value => Value = __value, Value));
                        __builder3.SetUpdatesAttributeName("value");
                        __builder3.CloseElement();
                    }
                    else if (InputType.ToLower() == "percentage")
                    {
                        // Apart from the trailing span, this branch matches the default one: an
                        // input whose type attribute is the InputType given.
                        __builder3.OpenElement(77, "input");
                        __builder3.AddAttribute(78, "type", InputType);
                        __builder3.AddAttribute(79, "cs-textbox-input", true);
                        __builder3.AddAttribute(80, "id", controlId);
                        __builder3.AddMultipleAttributes(81, InputAttributes);
                        __builder3.AddAttribute(82, "placeholder", Placeholder);
                        __builder3.AddAttribute(83, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandler));
                        __builder3.AddAttribute(84, "onkeypress", (!AllowEnter ? "return event.keyCode != 13;" : ""));
                        __builder3.AddAttribute(85, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, BlurHandler));
                        __builder3.AddAttribute(86, "value", BindConverter.FormatValue(Value));
                        __builder3.AddAttribute(87, "onchange", EventCallback.Factory.CreateBinder<String>(this, __value => Value = __value, Value));
                        __builder3.SetUpdatesAttributeName("value");
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(88, "\r\n                    <span></span>");
                    }
                    else
                    {
                        __builder3.OpenElement(89, "input");
                        __builder3.AddAttribute(90, "type", InputType);
                        __builder3.AddAttribute(91, "cs-textbox-input", true);
                        __builder3.AddAttribute(92, "id", controlId);
                        __builder3.AddMultipleAttributes(93, InputAttributes);
                        __builder3.AddAttribute(94, "placeholder", Placeholder);
                        __builder3.AddAttribute(95, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyHandler));
                        __builder3.AddAttribute(96, "onkeypress", (!AllowEnter ? "return event.keyCode != 13;" : ""));
                        __builder3.AddAttribute(97, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, BlurHandler));
                        __builder3.AddAttribute(98, "value", BindConverter.FormatValue(Value));
                        __builder3.AddAttribute(99, "onchange", EventCallback.Factory.CreateBinder<String>(this, __value => Value = __value, Value));
                        __builder3.SetUpdatesAttributeName("value");
                        __builder3.CloseElement();
                    }
                    // The pen icon is wrapped in a label that focuses the field when clicked.
                    // Label mode forces NoIcon, so the icon is hidden there.
                    if (!NoIcon)
                    {
                        __builder3.OpenElement(100, "label");
                        __builder3.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetFocus));
                        __builder3.AddMarkupContent(102, "<i class=\"fal fa-pen-alt\"></i>");
                        __builder3.CloseElement();
                    }
                    __builder3.CloseElement();
                    // The subtext appears only when both SlugRootUrl and Value are non-empty.
                    if (Strings.HasValue(SlugRootUrl) && Strings.HasValue(Value))
                    {
                        __builder3.OpenElement(103, "div");
                        __builder3.AddAttribute(104, "class", "subtext");
                        // Example: SlugRootUrl "/blog" gives "/blog/" followed by the slug, but a
                        // root of "/" (length 1) is used without an added slash, so no double
                        // slash appears.
                        __builder3.AddContent(105, SlugRootUrl + (SlugRootUrl.Length > 1 ? "/" : "") + Strings.MakeSlug(Value));
                        __builder3.CloseElement();
                    }
                    // The message span is always rendered, and it is empty while the field is
                    // valid.
                    __builder3.OpenElement(106, "span");
                    __builder3.AddAttribute(107, "cs-validation-message", true);
                    __builder3.AddContent(108, ErrorMessage);
                    __builder3.CloseElement();
                }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
