/*
 * Radio-button list control that holds one selected value, converts incoming values to the type of
 * the first radio's value, fires change callbacks when the selection really changes, and checks a
 * required selection. A user change reaches RadioSelection, which sets Value through the
 * converting setter and then runs Validate. Validate clears the old error, sets Valid and
 * ErrorMessage, and rebuilds WrapperAttributes from them. OnInitialized resets that state and
 * applies DefaultValue through the same setter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using Garmerio.Components.UI;

namespace Garmerio.Components.FormInput
{
    public partial class SfRadioListComponent : SfFormControlComponent
    {
        [Inject] protected IJSRuntime JS { get; set; }
        [Parameter] public Dictionary<string, object> Radios { get; set; } = new Dictionary<string, object>();
        [Parameter] public string Name { get; set; } = Guid.NewGuid().ToString();
        [Parameter] public object DefaultValue { get; set; }
        [Parameter] public object CorrectValue { get; set; }
        [Parameter] public bool Horizontal { get; set; }
        [Parameter] public string Label { get; set; } = "";
        [Parameter] public string Help { get; set; } = "";
        [Parameter] public bool Required { get; set; }
        public bool Valid { get; set; } = true;
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public string RequiredText { get; set; } = "";
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();
        private string ErrorMessage = "";

        private object _value;

        [Parameter]
        public object Value
        {
            get { return _value; }
            set
            {
                if (value == null)
                {
                    // True only when a selection existed, so clearing fires the callbacks once and
                    // a second null does nothing.
                    var originalValueIsNull = _value != null;

                    _value = null;

                    if (originalValueIsNull)
                    {
                        ValueChanged.InvokeAsync(_value);
                        ChangeEvent.InvokeAsync(_value);
                        OnChange.InvokeAsync(this);
                        StateHasChanged();
                    }
                }
                else
                {
                    if (Radios.Count > 0)
                    {
                        // The target type comes from the first radio's value. For example, radios
                        // with int values turn the incoming string "3" into int 3, so the
                        // comparison below is between typed values.
                        var converter = System.ComponentModel.TypeDescriptor.GetConverter(Radios.Values.First().GetType());
                        var converted = converter.ConvertFromString(value.ToString());

                        // Only a changed value stores, raises ValueChanged, ChangeEvent and
                        // OnChange, and re-renders. Setting the same option again is silent.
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
                        // With no radios there is no type to convert to, so the value is stored as
                        // given and no callbacks fire.
                        _value = value;
                    }
                }
            }
        }

        [Parameter] public EventCallback<object> ChangeEvent { get; set; }
        [Parameter] public EventCallback<object> ValueChanged { get; set; }

        public void SetValue(object value)
        {
            Value = value;
        }

        private async Task RadioSelection(ChangeEventArgs args)
        {
            // The setter runs first, so Validate checks the newly chosen value.
            Value = args.Value;
            await Validate();
        }

        public void SetAttributes()
        {
            // The attributes are rebuilt from scratch on each call, so they always match the
            // current Valid and Horizontal.
            WrapperAttributes.Clear();
            WrapperAttributes.Remove("invalid");

            if (!Valid)
            {
                WrapperAttributes.Add("invalid", "");
            }

            if (Horizontal)
            {
                WrapperAttributes.Add("sf-horizontal", "");
            }
        }

        private void ResetState()
        {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
        }

        public override async Task<bool> Validate()
        {
            // Starting from a valid, error-free state keeps an earlier failure from sticking after
            // a value has been chosen.
            ResetState();

            if (Required && Value == null)
            {
                Valid = false;
                ErrorMessage = RequiredText;
            }

            SetAttributes();

            StateHasChanged();

            return await Task.FromResult(Valid);
        }

        protected override void OnInitialized()
        {
            ResetState();
            SetAttributes();

            if (DefaultValue != null)
            {
                // The default goes through the setter, so with radios present it is converted and
                // the change callbacks fire during initialisation.
                Value = DefaultValue;
            }
        }
    }
}
