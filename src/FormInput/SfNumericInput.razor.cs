/*
 * Backs a numeric form field that holds a nullable double, checks it against required, minimum and
 * maximum rules, and reports the result as a validity flag, a message and wrapper attributes. On
 * blur, the change callbacks are raised first. A present value is then validated without raising
 * them again, while an empty value just clears the state. Enter raises the enter callback with the
 * current value, and any other key clears earlier validation state. SetAttributes reads Valid and
 * ErrorMessage, so it must run after they are settled.
 */
using Fynydd.Halide;
using Fynydd.Halide.Http;
using Garmerio.Core;
using Garmerio.API;
using Garmerio;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using Microsoft.Extensions.Caching.Memory;


namespace Garmerio.Components.FormInput
{
    public partial class SfNumericInputComponent : SfFormControlComponent
    {
        /// <summary>
        /// A new identifier for each instance, passed to the script focus helper in SetFocus.
        /// </summary>
        Guid controlId = Guid.NewGuid();
        [Inject] protected IJSRuntime JS { get; set; }
        [Parameter] public string Label { get; set; } = "";
        [Parameter] public string Help { get; set; } = "";
        [Parameter] public string Placeholder { get; set; } = "";
        [Parameter] public string RequiredText { get; set; } = "";
        [Parameter] public string ValidationPattern { get; set; } = "";
        [Parameter] public string ValidationText { get; set; } = "";
        [Parameter] public string ValidText { get; set; } = "All set!";
        [Parameter] public double? DefaultValue { get; set; }
        [Parameter] public bool IntegerOnly { get; set; }
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public double? MaxValue { get; set; }
        [Parameter] public double? MinValue { get; set; }
        [Parameter] public double? Step { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public bool Required { get; set; }
        [Parameter] public bool ShowValid { get; set; }
        [Parameter] public bool NoFrame { get; set; }
        [Parameter] public bool NoIcon { get; set; }
        [Parameter] public double? Value { get; set; }
        [Parameter] public EventCallback<double?> PressEnterEvent { get; set; }
        [Parameter] public EventCallback<double?> ChangeEvent { get; set; }
        [Parameter] public EventCallback<double?> BlurEvent { get; set; }
        [Parameter] public EventCallback<double?> ValueChanged { get; set; }
        [Parameter] public double Scale { get; set; } = 1;
        [Parameter] public string RemSize { get; set; } = "";
        /// <summary>
        /// Rebuilt by SetAttributes on every call and holds at most one empty-valued key, either
        /// "valid" or "invalid".
        /// </summary>
        Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();
        string ErrorMessage = "";
        public bool Valid { get; set; } = true;
        /// <summary>
        /// Clearing first lets repeated calls Add without duplicate-key errors. When the success
        /// marker is shown, ErrorMessage is overwritten with ValidText, so the same message slot
        /// carries the success text.
        /// </summary>
        public void SetAttributes()
        {
            WrapperAttributes.Clear();

            if (ShowValid && Valid)
            {
                if (Value.HasValue)
                {
                    WrapperAttributes.Add("valid", "");
                    ErrorMessage = ValidText;
                }
            }
            if (!Valid)
            {
                WrapperAttributes.Add("invalid", "");
            }
        }
        public async Task SetValue(double? value)
        {
            // Assigning the current value again raises no callbacks and no re-render. The value is
            // not validated here.
            if (Value != value)
            {

                Value = value;

                await RunChangeEvents();

                StateHasChanged();

            }
        }
        void ResetState()
        {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
        }
        async Task BlurHandler()
        {
            // Callbacks run before validation, and Validate(false) keeps them from running a
            // second time.
            await RunChangeEvents();

            if (Value.HasValue)
            {
                await Validate(false);
            }
            else
            {
                // An empty field on blur clears any error, so a missing required value is reported
                // only by an explicit Validate call.
                ResetState();
            }

            await BlurEvent.InvokeAsync(Value);
        }
        
        async Task OnKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await PressEnterEvent.InvokeAsync(Value);
            }
            else
            {
                ResetState();
            }
        }
        async Task RunChangeEvents()
        {
            // Binding callback first, then the change callback, then the inherited OnChange with
            // this component.
            await ValueChanged.InvokeAsync(Value);
            await ChangeEvent.InvokeAsync(Value);
            await OnChange.InvokeAsync(this);
        }
        public async Task SetFocus()
        {
            await JS.InvokeVoidAsync("SfHelpers.setFocusById", controlId);
        }
        /// <summary>
        /// The form-level entry point always raises the change callbacks before checking.
        /// </summary>
        public async override Task<bool> Validate()
        {
            return await Validate(true);
        }
        public async Task<bool> Validate(bool refreshContent = true)
        {

            // Earlier errors are dropped first. Later failing checks overwrite ErrorMessage, so
            // the last one wins. For example, with MinValue 5, MaxValue 3 and value 4, both checks
            // fail and the message reads "Must be no more than 3".
            ResetState();

            if (refreshContent)
            {
                await RunChangeEvents();
            }

            if (Required)
            {
                if (!Value.HasValue)
                {
                    Valid = false;
                    ErrorMessage = RequiredText;
                }
            }

            if (MinValue.HasValue)
            {
                if (Value.HasValue)
                {
                    if (Value.Value < MinValue.Value)
                    {
                        Valid = false;
                        ErrorMessage = "Must be at least " + MinValue.ToString();
                    }
                }
            }

            if (MaxValue.HasValue)
            {
                if (Value.HasValue)
                {
                    if (Value.Value > MaxValue.Value)
                    {
                        Valid = false;
                        ErrorMessage = "Must be no more than " + MaxValue.ToString();
                    }
                }
            }

            // Must follow the checks, since SetAttributes derives the markers and success text
            // from the final Valid.
            SetAttributes();
            StateHasChanged();

            return Valid;
        }
        protected async override Task OnInitializedAsync()
        {

            // Runs after parameters are assigned, so a DefaultValue replaces any Value passed in
            // on first initialization.
            ResetState();


            if (DefaultValue.HasValue)
            {
                Value = DefaultValue.Value;
            }

            await Task.FromResult("");
        }
        
    }
}
