/*
 * A Blazor button component that renders a `<button>` with an optional `<i>` icon before a label
 * written as markup, and forwards clicks to `OnClickEvent`. The label, button class and icon class
 * each have a default that fills in when the parameter is empty at parameter-set time;
 * `ResetToDefaultState` and `UseDefaultLabel` restore defaults on demand. The disabled state lives
 * in two places, the `Disabled` flag and `WrapperAttributes`, and `WrapperAttributes` is what
 * actually reaches the markup. `SetDisabled` and `SetEnabled` update both and request a render,
 * while `OnParametersSetAsync` rebuilds the attributes from the `Disabled` parameter.
 */
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garmerio.Components.FormInput
{
    public class SfButtonComponent : SfFormControlComponent
    {

        #region EventCallbacks

        /// <summary>
        /// Inserted as raw markup at render time; an empty value is replaced by `DefaultLabel`
        /// whenever parameters are set.
        /// </summary>
        [Parameter] public string Label { get; set; } = "";

        [Parameter] public string DefaultLabel { get; set; } = "";

        [Parameter] public string ButtonClass { get; set; } = "";
        
        [Parameter] public string DefaultButtonClass { get; set; } = "";

        [Parameter] public string IconClass { get; set; } = "";

        [Parameter] public string DefaultIconClass { get; set; } = "";

        [Parameter] public bool Disabled { get; set; }

        [Parameter] public EventCallback<MouseEventArgs> OnClickEvent { get; set; }

        #endregion EventCallbacks

        #region Properties

        /// <summary>
        /// Splatted onto the button element; it holds a single "disabled" entry while disabled and
        /// is empty otherwise.
        /// </summary>
        private Dictionary<string, Object> WrapperAttributes { get; set; } = new Dictionary<string, object>();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Changes fields without calling `StateHasChanged`, so the result shows on the next
        /// render. A parent re-render that passes these parameters assigns them again and replaces
        /// these values.
        /// </summary>
        public async Task ResetToDefaultState()
		{
            this.Label = this.DefaultLabel;
            this.IconClass = this.DefaultIconClass;
            this.ButtonClass = this.DefaultButtonClass;

            await Task.FromResult(0);
        }

        public async Task SetLabel(string text)
        {
            this.Label = text;

            await Task.FromResult(0);
        }

        /// <summary>
        /// Clearing before `Add` keeps the dictionary at most one entry, so calling this twice does
        /// not throw on a duplicate key.
        /// </summary>
        public void SetDisabled()
        {
            this.Disabled = true;
            this.WrapperAttributes.Clear();
            this.WrapperAttributes.Add("disabled", true);
            this.StateHasChanged();
        }

        public void SetEnabled()
        {
            this.Disabled = false;
            this.WrapperAttributes.Clear();
            this.StateHasChanged();
        }

        public async Task UseDefaultLabel()
        {
            this.Label = this.DefaultLabel;

            await Task.FromResult(0);
        }

        public async Task SetButtonClass(string cssClass)
        {
            this.ButtonClass = cssClass;

            await Task.FromResult(0);
        }

        public async Task SetIconClass(string cssClass)
        {
            this.IconClass = cssClass;

            await Task.FromResult(0);
        }

        /// <summary>
        /// Bound to the button's onclick and passes the mouse arguments through unchanged; an
        /// unassigned `EventCallback` completes without doing anything.
        /// </summary>
        public async Task OnClickMethod(MouseEventArgs e)
        {
            await this.OnClickEvent.InvokeAsync(e);
        }

        #endregion Methods

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "sf-button", true);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OnClickMethod));
            builder.AddAttribute(3, "class", this.ButtonClass);
            builder.AddMultipleAttributes(4, this.WrapperAttributes);

            // The icon element is emitted only for a non-empty class, and it goes before the label
            // inside the button.
            if (this.IconClass != "")
            {
                builder.OpenElement(5, "i");
                builder.AddAttribute(6, "class", this.IconClass);
                builder.CloseElement();
            }

            // Casting to `MarkupString` makes Blazor write the label as HTML rather than encoded
            // text, so "<b>Save</b>" renders as bold text.
            builder.AddContent(7, (MarkupString)this.Label);
            builder.CloseElement();
        }

        #endregion Rendering

        #region LifeCycleMethods

        /// <summary>
        /// Each empty parameter falls back to its default; for example, Label "" with DefaultLabel
        /// "Save" renders "Save". `WrapperAttributes` is rebuilt from the `Disabled` parameter on
        /// every parameter set, which overrides an earlier `SetDisabled` or `SetEnabled` call.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            if(this.Label == "")
            {
                this.Label = this.DefaultLabel;
            }
                
            if (this.ButtonClass == "")
            {
                this.ButtonClass = this.DefaultButtonClass;
            }

            if (this.IconClass == "")
            {
                this.IconClass = this.DefaultIconClass;
            }

            this.WrapperAttributes.Clear();
            if (this.Disabled)
            {
                this.WrapperAttributes.Add("disabled", true);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // This runs once per instance. OnParametersSetAsync applies later changes to the
            // Disabled parameter.
            if (this.Disabled)
            { 
                this.SetDisabled();
            }
            else
            {
                this.SetEnabled();
            }
        }

        #endregion LifeCycleMethods

    }
}
