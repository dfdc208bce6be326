/*
 * A Blazor form control that holds a list of text tags in a string array and suggests values as
 * the user types. A key other than Enter sets a flag, so the next render looks up matching values
 * from a unique-values endpoint. Enter adds the typed text as a tag. Blur raises the change
 * callbacks, validates and then raises the blur callback. Each add or remove replaces Value with a
 * new array. OnInitializedAsync gives Value an array when it has none, because adding, removing
 * and validating all read from it.
 */
using Garmerio.API.Models;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.FormInput
{
    public partial class CsTagInput : CsFormControl
    {

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Parameter]
        public string CssClass { get; set; } = "";

        [Parameter]
        public string[] DefaultValue { get; set; }

        [Parameter]
        public string Placeholder { get; set; }

        [Parameter]
        public bool Required { get; set; }

        [Parameter]
        public string RequiredText { get; set; } = "";

        [Parameter]
        public bool ShowValid { get; set; }

        [Parameter]
        public string ValidText { get; set; } = "All set!";

        [Parameter]
        public string[] Value { get; set; }

        [Parameter]
        public string Width { get; set; } = "";

        [Parameter]
        public int MaxItems { get; set; }

        [Parameter]
        public Type ContentType { get; set; }

        [Parameter]
        public EventCallback<string[]> PressEnterEvent { get; set; }

        [Parameter]
        public EventCallback<string[]> ChangeEvent { get; set; }

        [Parameter]
        public EventCallback<string[]> BlurEvent { get; set; }

        [Parameter]
        public EventCallback<string[]> ValueChanged { get; set; }

        /// <summary>
        /// Used as the element id that the JavaScript focus helper looks up in SetFocus.
        /// </summary>
        private Guid controlId = Guid.NewGuid();

        private string ValueText { get; set; }

        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();

        private string ErrorMessage = "";

        public bool Valid { get; set; } = true;

        protected List<string> SearchValues { get; set; } = new List<string>();

        /// <summary>
        /// Set by a key press and cleared in OnAfterRenderAsync, so the search runs after the next
        /// render rather than inside the key handler.
        /// </summary>
        private bool ConductSearch = false;

        protected void RemoveTag(string tag)
        {
            // List.Remove drops only the first matching entry, so if a tag appears twice, each
            // call removes one copy.
            var list = Value.ToList();
            list.Remove(tag);
            Value = list.ToArray();
            Dirty = true;
            StateHasChanged();
        }

        public void SetAttributes()
        {
            WrapperAttributes.Clear();
            WrapperAttributes.Add("class", CssClass);
            // The success text is placed in the message slot only when ShowValid is set.
            if (ShowValid && Valid)
            {
                WrapperAttributes.Add("valid", "");
                ErrorMessage = ValidText;
            }
            if (!Valid)
            {
                WrapperAttributes.Add("invalid", "");
            }
        }

        public async Task SetValue(string[] value)
        {
            Value = value;
            Dirty = true;
            StateHasChanged();
            await Task.FromResult(new object());
        }

        private void ResetState()
        {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
        }

        protected async Task BlurHandler()
        {
            await RunChangeEvents();
            await Validate(false);
            await BlurEvent.InvokeAsync(Value);
        }

        protected void AddTag(string tag)
        {

            // A MaxItems of 0 or less means no limit. With MaxItems 3 and three tags, the message
            // reads "Only 3 entries are permitted…" and nothing is added.
            if (MaxItems > 0 && Value.ToList().Count() >= MaxItems)
            {
                ErrorMessage = $"Only {MaxItems} {(MaxItems == 1 ? "entry is" : "entries are")} permitted. Please remove an entry first.";
                StateHasChanged();
                return;
            }

            var list = Value.ToList();

            list.Add(tag);

            // Clears the typed text and the suggestion list once the tag is stored.
            ValueText = "";
            SearchValues.Clear();
            Value = list.ToArray();
            Dirty = true;
            // Passing false validates without raising the change callbacks.
            Validate(false);
            StateHasChanged();
        }

        protected async Task OnKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                // Enter on empty text adds nothing, but PressEnterEvent is still raised with the
                // current tags.
                if (ValueText.HasValue())
                {
                    AddTag(ValueText);
                }
                await PressEnterEvent.InvokeAsync(Value);
            }
            else
            {
                // Any other key clears the previous error or success state before the search runs.
                ConductSearch = true;
                ResetState();
                StateHasChanged();
            }
        }

        protected async Task SearchTags(string value)
        {
            // Without Content no lookup is made, and the suggestion list is left as it is.
            if (Content == null) return;
            // Text shorter than two characters clears the suggestions instead of querying.
            if (value.HasValue() && value.Length >= 2)
            {
                var result = await DataService.GetAsync(APIRouteService.UniqueValuesUrl(ContentType ?? Content.GetType(), FieldName, value));
                // The ValueText check drops a stale reply. For example, if the user typed on from
                // "ab" to "abc" while the "ab" request was pending, the "ab" results are ignored.
                if (result.Status.Code == 200 && ValueText == value)
                {
                    var values = (EntityList<UniqueValue<string>>)result.Result;
                    // Filters out suggestions already present as tags, ignoring case, so an
                    // existing "Red" hides "red".
                    SearchValues = values.Where(v => Value == null || !Value.Any(val => val.ToLower() == v.Value.ToLower())).Select(v => v.Value).ToList();
                    StateHasChanged();
                }
            }
            else
            {
                SearchValues.Clear();
                StateHasChanged();
            }
        }

        protected async Task RunChangeEvents()
        {
            // Two-way binding is raised first, then the change callback, then the form-level
            // OnChange with this control.
            await ValueChanged.InvokeAsync(Value);
            await ChangeEvent.InvokeAsync(Value);
            await OnChange.InvokeAsync(this);
        }

        public async Task SetFocus()
        {
            await JS.InvokeVoidAsync("JsHelpers.setFocusById", controlId);
        }

        /// <summary>
        /// The parameterless override raises the change callbacks before checking.
        /// </summary>
        public override async Task<bool> Validate()
        {
            return await Validate(true);
        }

        public async Task<bool> Validate(bool refreshContent = true)
        {
            // Each validation starts from a valid, message-free state, so earlier errors do not
            // carry over.
            ResetState();
            if (refreshContent)
            {
                await RunChangeEvents();
            }

            // A required control with an empty array fails and shows RequiredText.
            if (Required && Value.Length == 0)
            {
                Valid = false;
                ErrorMessage = RequiredText;
            }
            SetAttributes();
            StateHasChanged();
            return Valid;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (ConductSearch)
            {
                ConductSearch = false;
                await SearchTags(ValueText);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            ResetState();

            // DefaultValue takes precedence over a bound Value.
            if (DefaultValue != null)
            {
                Value = DefaultValue;
            }
            else if (Value == null)
            {
                Value = new string[] { };
            }

            if (!Placeholder.HasValue())
            {
                Placeholder = "Type to add tags (press enter after each tag)...";
            }

            await Task.FromResult(new object());

        }
    }
}
