/*
 * Renders a labelled list of options as radio buttons or, when Multiselect is set, as
 * checkbox-style toggles, and keeps the chosen option values in an object array. A user click goes
 * through RadioSelection, which builds a new array and assigns it to Value. The Value setter
 * filters that array against Radios, raises the change callbacks only when the selection changes,
 * and asks for a re-render, after which Validate refreshes the validity state. Validate,
 * ResetState and SetAttributes share the Valid flag and the WrapperAttributes dictionary, which
 * BuildRenderTree reads to decorate the outer div. In read-only mode the inputs are disabled, and
 * when CorrectValues is given every option gets a correct or incorrect mark.
 */
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.Services;
using System.ComponentModel;

namespace Garmerio.Components.FormInput
{
    /// <summary>
    /// Dirty, OnChange and the label and layout values passed on to CsInputLabel are not declared
    /// here, so they come from CsFormControl; Validate overrides the base member.
    /// </summary>
    public class CsListInput : CsFormControl
    {
        /// <summary>
        /// Backing store for Value, where null means nothing is selected. While Radios has entries,
        /// the setter never leaves an empty array here but stores null instead, and the elements
        /// follow the order of Radios rather than the order they were given in.
        /// </summary>
        private object[] _value;
        [Inject] protected IJSRuntime JS { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Parameter] public string CssClass { get; set; } = "";
        /// <summary>
        /// Maps each option's label key to the value it stands for. Enumeration order sets the
        /// order of the rendered list and of the stored selection, and the first entry's runtime
        /// type chooses the converter used by the Value setter.
        /// </summary>
        [Parameter] public Dictionary<string, object> Radios { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// Shared name attribute for every input in this list. The default is a fresh GUID per
        /// component instance, so two lists on one page do not join the same browser radio group.
        /// </summary>
        [Parameter] public string Name { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Applied once in OnInitialized directly to the backing field, so it skips the setter's
        /// filtering, the Dirty flag and the callbacks.
        /// </summary>
        [Parameter] public object[] DefaultValues { get; set; }
        /// <summary>
        /// Read only in read-only mode, to draw correct and incorrect marks; each entry is compared
        /// with Equals against an option's value.
        /// </summary>
        [Parameter] public object[] CorrectValues { get; set; }
        [Parameter] public bool Horizontal { get; set; }
        [Parameter] public bool Required { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public bool Multiselect { get; set; }
        /// <summary>
        /// Every assignment runs the logic below, whether it comes from parameter binding, SetValue
        /// or RadioSelection.
        /// </summary>
        [Parameter] public object[] Value
        {
            get { return _value; }
            set
            {
                if (value != null)
                {
                    // With options present, the incoming array is reduced to the values that match
                    // an option, so unknown values are dropped. Example: with Radios A→1, B→2,
                    // C→3, the value [3, 9, 1] gives [1, 3], because the loop walks Radios in
                    // order, keeps 1 and 3, and 9 has no option.
                    if (Radios.Count > 0)
                    {
                        Dirty = true;
                        // Each kept value is rebuilt by converting the option value's string form
                        // with the converter for the first option's runtime type. For int options,
                        // 1 becomes "1" and is parsed back to 1.
                        var converter = TypeDescriptor.GetConverter(Radios.First().Value.GetType());
                        // Kept so the change check after the loop can compare the old and new
                        // selections.
                        var previous = _value;
                        // Starts empty and grows one match at a time; each Append followed by
                        // ToArray produces a new array.
                        _value = new object[]{};
                        foreach (var radio in Radios)
                        {
                            // Matching calls Equals on the incoming elements, so a boxed 1 matches
                            // an int option 1 but the string "1" does not.
                            if (value.Any(v => v.Equals(radio.Value)))
                            {
                                _value = _value.Append(converter.ConvertFromString(radio.Value.ToString())).ToArray();
                            }
                        }
                        // Input that is empty, or in which nothing matches, ends as null, so null
                        // is the only form of "no selection" this branch stores.
                        if (!_value.Any())
                        {
                            _value = null;
                        }
                        // While options exist, the events fire only when the filtered selection
                        // differs from the previous one. They are started but not awaited,
                        // because a setter cannot await.
                        var changed = previous == null ? _value != null : _value == null || !previous.SequenceEqual(_value);
                        // Because the result follows Radios order, assigning [3, 1] over a stored
                        // [1, 3] filters back to [1, 3] and fires nothing.
                        if (RaiseEvents && changed)
                        {
                            ValueChanged.InvokeAsync(_value);
                            ChangeEvent.InvokeAsync(_value);
                            OnChange.InvokeAsync(this);
                        }
                        // Runs even when nothing changed, so every non-null assignment with
                        // options present asks for a re-render.
                        StateHasChanged();
                    }
                    else
                    {
                        // Without options there is nothing to filter against. The array is stored
                        // as given, even an empty one, and no callbacks fire and no re-render is
                        // requested.
                        Dirty = true;
                        _value = value;
                    }
                } 
                else
                {
                    // Clearing a value that is already null does nothing: Dirty keeps its value
                    // and no callbacks fire. Going from a selection to null needs no comparison,
                    // since it is always a change.
                    if (_value != null)
                    {
                        Dirty = true;
                        _value = value;
                        if (RaiseEvents)
                        {
                            ValueChanged.InvokeAsync(_value);
                            ChangeEvent.InvokeAsync(_value);
                            OnChange.InvokeAsync(this);
                        }
                        StateHasChanged();
                    }
                }
            }
        }
        [Parameter] public EventCallback<object> ChangeEvent { get; set; }
        [Parameter] public EventCallback<object> ValueChanged { get; set; }
        /// <summary>
        /// SetValue clears this for the length of one assignment, so the setter skips ValueChanged,
        /// ChangeEvent and OnChange; Dirty is still set.
        /// </summary>
        private bool RaiseEvents = true;
        /// <summary>
        /// Attributes spread onto the outer div by BuildRenderTree. SetAttributes rebuilds them
        /// from scratch.
        /// </summary>
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// Result of the last validation; while it is false, SetAttributes adds the invalid
        /// attribute.
        /// </summary>
        public bool Valid { get; set; } = true;
        [Parameter] public string RequiredText { get; set; } = "";
        [Parameter] public bool ShowChecks { get; set; } = true;
        /// <summary>
        /// Set to RequiredText when a required list has no selection, and reset to empty by
        /// ResetState.
        /// </summary>
        protected string ErrorMessage = "";
        /// <summary>
        /// Sets RaiseEvents before the assignment and restores it to true right after, so only this
        /// one assignment is silent. Example: SetValue(new object[] { 2 }, false) updates the
        /// selection and re-renders without notifying the parent.
        /// </summary>
        public void SetValue(object[] value, bool raiseEvents = true)
        {
            RaiseEvents = raiseEvents;
            Value = value;
            RaiseEvents = true;
        }
        /// <summary>
        /// Handles onchange for every enabled input. In multiselect mode args.Value is cast to bool
        /// as the new checked state. Any new array is assigned through Value, so filtering and
        /// notification happen in the setter.
        /// </summary>
        private async Task RadioSelection(KeyValuePair<string, object> sender, ChangeEventArgs args)
        {
            if (Multiselect)
            {
                // The first check on an empty multiselect starts a one-element array; an uncheck
                // while Value is null changes nothing.
                if (Value == null && (bool)args.Value)
                {
                    Value = new object[] { sender.Value };
                }
                else if (Value != null)
                {
                    if ((bool)args.Value)
                    {
                        // Adds the toggled option. Example: with Value [1], checking option 3
                        // gives [1, 3].
                        Value = Value.Append(sender.Value).ToArray();
                    }
                    else
                    {
                        // Removes every element equal to the option. Unchecking the last one
                        // leaves an empty array, which the setter turns into null when options
                        // exist.
                        Value = Value.Where(v => !v.Equals(sender.Value)).ToArray();
                    }
                }
            }
            else
            {
                // In radio mode the clicked option replaces the whole selection.
                Value = new object[] { sender.Value };
            }
            StateHasChanged();
            // Validation runs after each user change, so a required list reports invalid as soon
            // as its last checkbox is cleared.
            await Validate();
        }
        /// <summary>
        /// Rebuilds WrapperAttributes from CssClass, Valid and Horizontal. It must run after Valid
        /// changes, because BuildRenderTree only reads the dictionary. Clear comes first because
        /// Dictionary.Add throws on a key that is already present.
        /// </summary>
        public void SetAttributes()
        {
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
        }
        /// <summary>
        /// Returns to the valid state with no message and refreshes the attributes so the invalid
        /// marker is dropped.
        /// </summary>
        private void ResetState()
        {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
        }
        /// <summary>
        /// Starts from a clean state on each call, so an error from an earlier run goes away once a
        /// value is present. Only Required is checked: a null Value fails, and so does a
        /// zero-length one, which can come from DefaultValues or from an assignment while Radios is
        /// empty.
        /// </summary>
        public override async Task<bool> Validate()
        {
            ResetState();
            if (Required)
            {
                if (Value == null || Value.Length == 0)
                {
                    Valid = false;
                    ErrorMessage = RequiredText;
                }
            }
            // Refreshes the attributes again so the invalid marker matches the Valid just
            // computed.
            SetAttributes();
            StateHasChanged();
            // Completes synchronously and returns the Valid flag set above.
            return await Task.FromResult(Valid);
        }
        /// <summary>
        /// Blazor assigns parameters before OnInitialized, so a non-null DefaultValues replaces any
        /// Value passed in when the component is first set up. Later parameter updates go through
        /// the setter.
        /// </summary>
        protected override void OnInitialized()
        {
            ResetState();
            SetAttributes();
            if (DefaultValues != null)
            {
                _value = DefaultValues;
            }
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Selection is tested with Equals, so a boxed value matches an option of the same type
            // and value.
            bool IsSelected(object item) => Value != null && Value.Any(v => v.Equals(item));
            // An option counts as correct only in read-only mode with CorrectValues given.
            bool IsCorrect(object item) => ReadOnly && CorrectValues != null && CorrectValues.Any(v => v.Equals(item));
            // Adds an extra check mark after the label text only in read-only mode, only when the
            // current selection contains none of the correct values, and only on the correct
            // options. Example: with CorrectValues [2] and Value [1], option 2 gets the mark; with
            // Value [2] or Value null, no option does.
            string CorrectMark(object item) => ReadOnly && CorrectValues != null && Value != null && !Value.Any(v => CorrectValues.Contains(v)) && CorrectValues.Any(v => v.Equals(item)) ? " <i class=\"fas fa-check correct\"></i>" : "";

            // The outer div carries the marker attributes plus whatever SetAttributes put in
            // WrapperAttributes. Sequence numbers are fixed per source position, and each loop
            // iteration reuses the same set.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-radiolist", true);
            builder.AddAttribute(2, "cs-form-control", true);
            builder.AddMultipleAttributes(3, WrapperAttributes);
            builder.AddMarkupContent(4, "\r\n    ");
            // The list is rendered through CsInputLabel: label, help and layout values come from
            // the base class, and the option list is passed as the InputTemplate fragment below.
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
            builder.AddAttribute(32, "InputTemplate", (RenderFragment)(inner =>
            {
                inner.AddMarkupContent(33, "\r\n            ");
                inner.OpenElement(34, "ul");
                inner.AddAttribute(35, "cs-radios", true);
                inner.AddMarkupContent(36, "\r\n");
                var index = 0;
                // One li per entry in Radios, in dictionary order.
                foreach (var radio in Radios)
                {
                    // A new GUID on every render ties each label's for attribute to its input's
                    // id, so the ids change on each render.
                    var inputId = Guid.NewGuid().ToString() + index.ToString();
                    inner.AddContent(37, "                        ");
                    inner.OpenElement(38, "li");
                    inner.AddMarkupContent(39, "\r\n");
                    // Radio mode draws a native radio input with an icon; multiselect draws a
                    // checkbox with an SVG toggle.
                    if (!Multiselect)
                    {
                        inner.AddContent(40, "                                ");
                        inner.OpenElement(41, "div");
                        inner.AddAttribute(42, "cs-radio", true);
                        inner.AddAttribute(43, "class", ReadOnly ? "readonly" : "");
                        inner.AddMarkupContent(44, "\r\n                                    ");
                        inner.OpenElement(45, "label");
                        inner.AddAttribute(46, "for", inputId);
                        inner.AddMarkupContent(47, "\r\n                                        ");
                        inner.OpenElement(48, "span");
                        inner.AddAttribute(49, "cs-wrapper", true);
                        inner.AddAttribute(50, "class", IsSelected(radio.Value) ? "checked" : "");
                        inner.AddMarkupContent(51, "\r\n");
                        // Read-only inputs are disabled and have no onchange, so RadioSelection
                        // cannot be reached from them; checked still follows IsSelected.
                        if (ReadOnly)
                        {
                            inner.AddContent(52, "                                                ");
                            inner.OpenElement(53, "input");
                            inner.AddAttribute(54, "type", "radio");
                            inner.AddAttribute(55, "disabled", true);
                            inner.AddAttribute(56, "id", inputId);
                            inner.AddAttribute(57, "name", Name);
                            inner.AddAttribute(58, "value", radio.Value);
                            inner.AddAttribute(59, "checked", IsSelected(radio.Value));
                            inner.CloseElement();
                            inner.AddMarkupContent(60, "\r\n");
                        }
                        else
                        {
                            inner.AddContent(61, "                                                ");
                            inner.OpenElement(62, "input");
                            inner.AddAttribute(63, "type", "radio");
                            inner.AddAttribute(64, "id", inputId);
                            inner.AddAttribute(65, "name", Name);
                            inner.AddAttribute(66, "value", radio.Value);
                            // The foreach variable is fresh on each iteration, so each handler
                            // passes its own option to RadioSelection. Creating the callback with
                            // this as receiver lets Blazor re-render this component after the
                            // handler finishes.
                            inner.AddAttribute(67, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async args => await RadioSelection(radio, args)));
                            // checked is set from Value on every render, so the input follows the
                            // stored selection rather than its own browser state.
                            inner.AddAttribute(68, "checked", IsSelected(radio.Value));
                            inner.CloseElement();
                            inner.AddMarkupContent(69, "\r\n");
                        }
                        inner.AddMarkupContent(70, "                                        \r\n");
                        // Icon priority: a correct option gets the correct mark. In read-only mode
                        // with CorrectValues, every other option gets the incorrect mark whether
                        // or not it is selected. Otherwise a selected option gets a plain check
                        // and the rest get an empty circle stack.
                        if (IsCorrect(radio.Value))
                        {
                            inner.AddMarkupContent(71, "                                                <i class=\"fas fa-check-circle correct\"></i>\r\n");
                        }
                        else if (ReadOnly && CorrectValues != null)
                        {
                            inner.AddMarkupContent(72, "                                                <i class=\"fas fa-times-circle incorrect\"></i>\r\n");
                        }
                        else if (IsSelected(radio.Value))
                        {
                            inner.AddMarkupContent(73, "                                                <i class=\"fas fa-check-circle\"></i>\r\n");
                        }
                        else
                        {
                            inner.AddContent(74, "                                                ");
                            inner.AddMarkupContent(75, "<span class=\"fa-stack\">\r\n                                                    <i class=\"fas fa-circle\"></i>\r\n                                                    <i class=\"fal fa-circle\"></i>\r\n                                                </span>\r\n");
                        }
                        inner.AddMarkupContent(76, "                                                    \r\n                                        ");
                        inner.CloseElement();
                        inner.AddMarkupContent(77, "\r\n                                        ");
                        inner.OpenElement(78, "span");
                        // The label text from ParseContentField on the option's key, followed by
                        // any CorrectMark, is inserted as raw markup rather than encoded text.
                        inner.AddContent(79, (MarkupString)(StateService.ParseContentField(radio.Key) + CorrectMark(radio.Value)));
                        inner.CloseElement();
                        inner.AddMarkupContent(80, "\r\n                                    ");
                        inner.CloseElement();
                        inner.AddMarkupContent(81, "\r\n                                ");
                        inner.CloseElement();
                        inner.AddMarkupContent(82, "\r\n");
                    }
                    else
                    {
                        inner.AddContent(83, "                                ");
                        inner.OpenElement(84, "div");
                        inner.AddAttribute(85, "cs-checkbox", true);
                        inner.AddAttribute(86, "cs-form-control", true);
                        // In multiselect mode the checked class sits on the outer checkbox div
                        // instead of an inner wrapper span.
                        inner.AddAttribute(87, "class", IsSelected(radio.Value) ? "checked" : "");
                        inner.AddAttribute(88, "style", "--scale: 1;");
                        inner.AddMarkupContent(89, "\r\n\t                                ");
                        inner.OpenElement(90, "div");
                        inner.AddAttribute(91, "cs-wrapper", true);
                        inner.AddMarkupContent(92, "\r\n                                        ");
                        inner.OpenElement(93, "label");
                        inner.AddAttribute(94, "cs-checkbox-label", true);
                        inner.AddAttribute(95, "for", inputId);
                        inner.AddMarkupContent(96, "\r\n");
                        // A selected option shows one of two checked SVGs, chosen by ShowChecks;
                        // an unselected option shows the unchecked SVG.
                        if (IsSelected(radio.Value))
                        {
                            if (ShowChecks)
                            {
                                inner.AddContent(97, "                                                    ");
                                inner.AddMarkupContent(98, "<svg width=\"400px\" height=\"225px\" viewBox=\"0 0 400 225\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\">\r\n                                                        <g id=\"Page-1\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\">\r\n                                                            <g class=\"Checked\">\r\n                                                                <path d=\"M284.89,14 L115.5,14 C61.0999521,14 17,58.0999521 17,112.5 L17,112.5 C17,166.900048 61.0999521,211 115.5,211 L284.89,211 C339.290048,211 383.39,166.900048 383.39,112.5 L383.39,112.5 C383.39,58.0999521 339.290048,14 284.89,14 Z\" fill=\"#FFFFFF\"></path>\r\n                                                                <path d=\"M287.226919,0 L112.773081,0 C51.1844117,0 1.01182785,49.2929393 0.0147076783,110.643285 L0,112.408446 C0,174.632034 50.4900229,225 112.773081,225 L287.226919,225 C348.815588,225 398.988172,175.707061 399.985292,114.356715 L400,112.591554 C400,50.3679656 349.509977,0 287.226919,0 Z M283.217883,20 C336.134657,20 379.132371,60.8089316 379.987034,111.462075 L380,113 L379.987034,114.537925 C379.140918,164.684537 336.990397,205.182837 284.802378,205.987788 L283.217883,206 L116.782117,206 C63.8653427,206 20.8676286,165.191068 20.012966,114.537925 L20,113 L20.012966,111.462075 C20.859082,61.315463 63.0096028,20.8171631 115.197622,20.0122117 L116.782117,20 L283.217883,20 Z\" class=\"border\" fill=\"#000000\" fill-rule=\"nonzero\"></path>\r\n                                                                <path d=\"M284.89,14 L115.5,14 C61.0999521,14 17,58.0999521 17,112.5 L17,112.5 C17,166.900048 61.0999521,211 115.5,211 L284.89,211 C339.290048,211 383.39,166.900048 383.39,112.5 L383.39,112.5 C383.39,58.0999521 339.290048,14 284.89,14 Z M312.223329,44.9357336 C339.551365,56.254282 357.37,82.9207661 357.37,112.5 C357.37,152.884679 324.634678,185.624478 284.25,185.630002 C254.670766,185.634045 228.001846,167.819057 216.67956,140.492569 C205.357275,113.166082 211.611499,81.7099246 232.525745,60.7928177 C253.439992,39.8757107 284.895293,33.6171853 312.223329,44.9357336 Z M156.464689,77.4644057 L163.535594,84.5355064 C165.488135,86.4880474 165.488135,89.6538708 163.535594,91.606607 L106.035538,149.106859 C104.082802,151.059399 100.916978,151.059399 98.9644375,149.106663 L66.4644057,116.606631 C64.5118648,114.65409 64.5118648,111.488267 66.4644057,109.535531 L73.5353111,102.46443 C75.487852,100.511694 78.6538708,100.511694 80.6064117,102.46443 L102.499988,124.357811 L149.393588,77.4644057 C151.346129,75.5118648 154.512148,75.5118648 156.464689,77.4644057 Z\" class=\"recolor\" fill=\"#000000\" fill-rule=\"nonzero\"></path>\r\n                                                            </g>\r\n                                                        </g>\r\n                                                    </svg>\r\n");
                            }
                            else
                            {
                                inner.AddContent(99, "                                                    ");
                                inner.AddMarkupContent(100, "<svg width=\"400px\" height=\"225px\" viewBox=\"0 0 400 225\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\">\r\n                                                        <g id=\"Page-1\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\">\r\n                                                            <g class=\"Checked\">\r\n                                                                <path d=\"M284.89,14 L115.5,14 C61.0999521,14 17,58.0999521 17,112.5 L17,112.5 C17,166.900048 61.0999521,211 115.5,211 L284.89,211 C339.290048,211 383.39,166.900048 383.39,112.5 L383.39,112.5 C383.39,58.0999521 339.290048,14 284.89,14 Z\" id=\"Path\" fill=\"#FFFFFF\"></path>\r\n                                                                <path d=\"M287.226919,0 L112.773081,0 C51.1844117,0 1.01182785,49.2929393 0.0147076783,110.643285 L0,112.408446 C0,174.632034 50.4900229,225 112.773081,225 L287.226919,225 C348.815588,225 398.988172,175.707061 399.985292,114.356715 L400,112.591554 C400,50.3679656 349.509977,0 287.226919,0 Z M283.217883,20 C336.134657,20 379.132371,60.8089316 379.987034,111.462075 L380,113 L379.987034,114.537925 C379.140918,164.684537 336.990397,205.182837 284.802378,205.987788 L283.217883,206 L116.782117,206 C63.8653427,206 20.8676286,165.191068 20.012966,114.537925 L20,113 L20.012966,111.462075 C20.859082,61.315463 63.0096028,20.8171631 115.197622,20.0122117 L116.782117,20 L283.217883,20 Z\" id=\"Shape\" fill=\"#000000\"></path>\r\n                                                                <path d=\"M284.89,14 L115.5,14 C61.0999521,14 17,58.0999521 17,112.5 L17,112.5 C17,166.900048 61.0999521,211 115.5,211 L284.89,211 C339.290048,211 383.39,166.900048 383.39,112.5 L383.39,112.5 C383.39,58.0999521 339.290048,14 284.89,14 Z M312.223329,44.9357336 C339.551365,56.254282 357.37,82.9207661 357.37,112.5 C357.37,152.884679 324.634678,185.624478 284.25,185.630003 C254.670766,185.634045 228.001846,167.819057 216.67956,140.492569 C205.357275,113.166082 211.611499,81.7099246 232.525745,60.7928177 C253.439992,39.8757107 284.895293,33.6171853 312.223329,44.9357336 Z\" id=\"Shape\" fill=\"#000000\"></path>\r\n                                                            </g>\r\n                                                        </g>\r\n                                                    </svg>\r\n");
                            }
                        }
                        else
                        {
                            inner.AddContent(101, "                                                ");
                            inner.AddMarkupContent(102, "<svg width=\"400px\" height=\"225px\" viewBox=\"0 0 400 225\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\">\r\n                                                    <title>Check-False</title>\r\n                                                    <g id=\"Page-1\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\">\r\n                                                        <g class=\"Unchecked\">\r\n                                                            <path d=\"M287.226919,0 L112.773081,0 C51.1844117,0 1.01182785,49.2929393 0.0147076783,110.643285 L0,112.408446 C0,174.632034 50.4900229,225 112.773081,225 L287.226919,225 C348.815588,225 398.988172,175.707061 399.985292,114.356715 L400,112.591554 C400,50.3679656 349.509977,0 287.226919,0 Z M283.217883,20 C336.134657,20 379.132371,60.8089316 379.987034,111.462075 L380,113 L379.987034,114.537925 C379.140918,164.684537 336.990397,205.182837 284.802378,205.987788 L283.217883,206 L116.782117,206 C63.8653427,206 20.8676286,165.191068 20.012966,114.537925 L20,113 L20.012966,111.462075 C20.859082,61.315463 63.0096028,20.8171631 115.197622,20.0122117 L116.782117,20 L283.217883,20 Z\" class=\"border\" fill=\"#000000\"></path>\r\n                                                            <path d=\"M284.89,14 L115.5,14 C61.0999521,14 17,58.0999521 17,112.5 L17,112.5 C17,166.900048 61.0999521,211 115.5,211 L284.89,211 C339.290048,211 383.39,166.900048 383.39,112.5 L383.39,112.5 C383.39,58.0999521 339.290048,14 284.89,14 Z\" class=\"background\" fill=\"#F8F8F8\"></path>\r\n                                                            <path d=\"M144.223329,44.9357336 C171.551365,56.254282 189.37,82.9207661 189.37,112.5 C189.37,152.884679 156.634678,185.624478 116.25,185.630002 C86.6707664,185.634045 60.0018457,167.819057 48.6795603,140.492569 C37.3572749,113.166082 43.6114987,81.7099246 64.5257454,60.7928177 C85.4399921,39.8757107 116.895293,33.6171853 144.223329,44.9357336 Z\" class=\"knob\" fill=\"#000000\"></path>\r\n                                                        </g>\r\n                                                    </g>\r\n                                                </svg>\r\n");
                        }
                        inner.AddMarkupContent(103, "\r\n");
                        // Unlike radio mode, plain selection adds no icon here because the SVG
                        // already shows it; only the correct and incorrect marks apply.
                        if (IsCorrect(radio.Value))
                        {
                            inner.AddMarkupContent(104, "                                                <i class=\"fas fa-check-circle correct\"></i>\r\n");
                        }
                        else if (ReadOnly && CorrectValues != null)
                        {
                            inner.AddMarkupContent(105, "                                                <i class=\"fas fa-times-circle incorrect\"></i>\r\n");
                        }
                        inner.AddMarkupContent(106, "\r\n                                            ");
                        inner.OpenElement(107, "span");
                        inner.AddContent(108, (MarkupString)(StateService.ParseContentField(radio.Key) + CorrectMark(radio.Value)));
                        inner.CloseElement();
                        inner.AddMarkupContent(109, "\r\n");
                        // Same split as radio mode: the input is disabled without a handler when
                        // read-only, and wired to RadioSelection otherwise.
                        if (ReadOnly)
                        {
                            inner.AddContent(110, "                                                ");
                            inner.OpenElement(111, "input");
                            inner.AddAttribute(112, "type", "checkbox");
                            inner.AddAttribute(113, "disabled", true);
                            inner.AddAttribute(114, "id", inputId);
                            inner.AddAttribute(115, "name", Name);
                            inner.AddAttribute(116, "value", radio.Value);
                            inner.AddAttribute(117, "checked", IsSelected(radio.Value));
                            inner.CloseElement();
                            inner.AddMarkupContent(118, "\r\n");
                        }
                        else
                        {
                            inner.AddContent(119, "                                                ");
                            inner.OpenElement(120, "input");
                            inner.AddAttribute(121, "type", "checkbox");
                            inner.AddAttribute(122, "id", inputId);
                            inner.AddAttribute(123, "name", Name);
                            inner.AddAttribute(124, "value", radio.Value);
                            // For a checkbox, Blazor delivers the checked state as args.Value,
                            // which RadioSelection casts to bool.
                            inner.AddAttribute(125, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async args => await RadioSelection(radio, args)));
                            inner.AddAttribute(126, "checked", IsSelected(radio.Value));
                            inner.CloseElement();
                            inner.AddMarkupContent(127, "\r\n");
                        }
                        inner.AddContent(128, "                                        ");
                        inner.CloseElement();
                        inner.AddMarkupContent(129, "\r\n\t                                ");
                        inner.CloseElement();
                        inner.AddMarkupContent(130, "\r\n                                ");
                        inner.CloseElement();
                        inner.AddMarkupContent(131, "\r\n");
                    }
                    inner.AddContent(132, "                        ");
                    inner.CloseElement();
                    inner.AddMarkupContent(133, "\r\n");
                    // The index only feeds the id suffix.
                    index++;
                }
                inner.AddContent(134, "            ");
                inner.CloseElement();
                inner.AddMarkupContent(135, "\r\n        ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(136, "\r\n");
            builder.CloseElement();
        }
    }
}
