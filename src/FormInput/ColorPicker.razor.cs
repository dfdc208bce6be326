using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Fynydd.Halide;
using System.Collections.Generic;
using Microsoft.JSInterop;
using Garmerio.Components.UI;

namespace Garmerio.Components.FormInput
{
    /// <summary>
    /// Creates a Form Control for Color selection
    /// </summary>
    public partial class SfColorPickerComponent : SfFormControlComponent
    {
        /// <summary>
        /// JS Instance
        /// </summary>
        [Inject] protected IJSRuntime JS { get; set; }

        /// <summary>
        /// Required field; defaults to false
        /// </summary>
        [Parameter] public bool Required { get; set; } = false;

        /// <summary>
        /// Primitive Expanded State
        /// </summary>
        [Parameter] public bool Expanded { get; set; } = false;

        /// <summary>
        /// Development Configuration
        /// </summary>
        [Inject] private IConfiguration Configuration { get; set; }

        /// <summary>
        /// List of Options; as key/value pairs
        /// </summary>
        [Parameter] public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Options Label
        /// </summary>
        [Parameter] public string Label { get; set; } = "";

        /// <summary>
        /// Help text (smallertext)
        /// </summary>
        [Parameter] public string Help { get; set; } = "";

        /// <summary>
        /// Field Wrapper Attributes
        /// </summary>
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Selected Value
        /// </summary>
        private string _value = "";
        /// <summary>
        /// Null is stored as an empty string, so a cleared value and the None choice read the same.
        /// The callbacks fire only when the stored value actually changes, so assigning the current
        /// colour again raises nothing.
        /// </summary>
        [Parameter] public string Value { get => _value; set
        {
            if (value == null)
                value = "";

            if (this._value != value)
            {
                this._value = value;
                // These three callbacks are started but not awaited, so the setter returns before
                // any handler finishes. ValueChanged feeds the bound object, ChangeEvent feeds the
                // EditForm, and OnChange passes this control itself.
                ValueChanged.InvokeAsync(this._value);
                ChangeEvent.InvokeAsync(this._value);
                OnChange.InvokeAsync(this);
                StateHasChanged();
            }
        } }

        /// <summary>
        /// OnChange event for the EditForm
        /// </summary>
        [Parameter] public EventCallback<string> ChangeEvent { get; set; }

        /// <summary>
        /// OnChange event for the bound Object
        /// </summary>
        [Parameter] public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// Should the options display None Option
        /// </summary>
        [Parameter] public bool ShowNone { get; set; } = true;

        /// <summary>
        /// Error message if the field is invalid
        /// </summary>
        private string ErrorMessage = "";

        /// <summary>
        /// Field is valid
        /// </summary>
        public bool Valid { get; set; } = true;

        /// <summary>
        /// Form Validity Message
        /// </summary>
        [Parameter] public string RequiredText { get; set; } = "Required";

        /// <summary>
        /// Set the Color Value
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(string value) 
        {
            // This goes through the Value setter, so callers get the same null handling and change
            // callbacks as a click on a chip.
            this.Value = value;
        }

        /// <summary>
        /// Reset the Object State
        /// </summary>
        private void ResetState()
        {
            ErrorMessage = "";
            this.Valid = true;
            SetAttributes();
        }

        /// <summary>
        /// Set the wrapper attributes based on validity
        /// </summary>
        public void SetAttributes()
        {
            // The dictionary is rebuilt from scratch on every call, so the wrapper only carries
            // the marker for the current validity state.
            this.WrapperAttributes.Clear();
            this.WrapperAttributes.Remove("invalid");

            // The attribute has an empty value; its presence alone marks the wrapper invalid.
            if(!this.Valid)
                this.WrapperAttributes.Add("invalid", ""); 
        }

        /// <summary>
        /// Client-Side validation
        /// </summary>
        /// <returns></returns>
        public async override Task<bool> Validate()
        {
            // Reset Validation Error
            ResetState();

            // Required Field
            if (Required && string.IsNullOrEmpty(this.Value))
            {
                // Only an empty Value fails here. When Required is false, any value passes,
                // including empty.
                this.Valid = false;
                this.ErrorMessage = RequiredText;
            }

            // Set Attributes
            SetAttributes();

            // Refresh
            StateHasChanged();

            // Return
            return await Task.FromResult(this.Valid);
        }

        /// <summary>
        /// Parameters Set Event
        /// </summary>
        /// <returns></returns>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Initialization Event
        /// </summary>
        protected override void OnInitialized()
        {
            // The control starts valid with no message, so a required field shows no error until
            // Validate runs.
            ResetState();
        }
    }
}
