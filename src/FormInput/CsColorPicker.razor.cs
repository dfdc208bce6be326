/*
 * A form control for picking a color, which holds its selection as a string and validates it.
 * Assigning Value, either through parameter binding or through SetValue, raises the change
 * callbacks and re-renders. Validate() flags an empty value when Required is set, and
 * SetAttributes() turns the result into the wrapper's attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Halide;

namespace Garmerio.Components.FormInput
{
    public partial class CsColorPicker : CsFormControl
    {
        [Inject] protected IJSRuntime JS { get; set; }
        [Inject] private IConfiguration Configuration { get; set; }

        [Parameter] public string CssClass { get; set; } = "";
        [Parameter] public bool Required { get; set; } = false;
        [Parameter] public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
        [Parameter] public bool Expanded { get; set; } = false;
        [Parameter] public bool ShowNone { get; set; } = true;
        [Parameter]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Null is stored as "", so the Required check in Validate treats null and empty
                // the same.
                if (value == null) { value = ""; }
                // Callbacks fire only when the value really changes; assigning the same value
                // again does nothing. The callbacks are not awaited.
                if (_value != value)
                {
                    Dirty = true;
                    _value = value;
                    ValueChanged.InvokeAsync(_value);
                    ChangeEvent.InvokeAsync(_value);
                    OnChange.InvokeAsync(this);
                    StateHasChanged();
                }
            }
        }
        [Parameter] public EventCallback<string> ChangeEvent { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public string RequiredText { get; set; } = "Required";

        string _value = "";
        /// <summary>
        /// This goes through the Value setter, so a call from code raises the same callbacks as a
        /// user change.
        /// </summary>
        public void SetValue(string value)
        {
            Value = value;
        }


        Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();

        private void ResetState()
        {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
        }

        string ErrorMessage = "";
        public bool Valid { get; set; } = true;

        public void SetAttributes()
        {
            // The dictionary is rebuilt from scratch on each call, because Add throws when a key
            // is already present.
            WrapperAttributes.Clear();

            WrapperAttributes.Add("class", CssClass);

            if (!Valid)
            {
                WrapperAttributes.Add("invalid", "");
            }
        }

        public override async Task<bool> Validate()
        {
            ResetState();

            // For example, a Required picker with Value set to null holds "" here, so it is marked
            // invalid and shows RequiredText.
            if (Required && string.IsNullOrEmpty(Value))
            {
                Valid = false;
                ErrorMessage = RequiredText;
            }

            SetAttributes();

            StateHasChanged();
            return await Task.FromResult(Valid);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }
        protected override void OnInitialized()
        {
            // Running this here fills WrapperAttributes with the class before the first render.
            ResetState();
        }
    }
}
