/*
 * Renders a clickable div-based button whose label, CSS class and icon class fall back to default
 * values when they are empty. The disabled state lives in a shared attribute dictionary that is
 * spread onto the div as a "disabled" attribute. Parent code can change the label, classes or
 * state through the public methods. Only SetDisabled and SetEnabled request a re-render
 * themselves; the Task-returning setters just assign values, which appear on the next render.
 * Clicks are forwarded to OnClickEvent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Garmerio.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Garmerio.Components.FormInput
{
    public class CsButton : CsFormControl
    {
        [Parameter] public string DefaultLabel { get; set; } = "";
        [Parameter] public string ButtonClass { get; set; } = "";
        [Parameter] public string DefaultButtonClass { get; set; } = "";
        [Parameter] public string IconClass { get; set; } = "";
        [Parameter] public string DefaultIconClass { get; set; } = "";
        [Parameter] public bool Disabled { get; set; } = false;
        [Parameter] public EventCallback<MouseEventArgs> OnClickEvent { get; set; }

        /// <summary>
        /// Extra attributes spread onto the div. It holds the single "disabled" entry while
        /// disabled, and is cleared and refilled by the parameter pass and by the enable/disable
        /// methods.
        /// </summary>
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();


        // Public Tasks

        public async Task ResetToDefaultState()
        {
            // Restores all three defaults at once but calls no StateHasChanged, so the result
            // shows only when something else re-renders the component.
            this.Label = DefaultLabel;
            this.IconClass = DefaultIconClass;
            this.ButtonClass = DefaultButtonClass;
            await Task.FromResult(0);
        }

        public async Task SetLabel(string text)
        {
            this.Label = text;
            await Task.FromResult(0);
        }

        public void SetDisabled()
        {
            this.Disabled = true;
            // Clearing first keeps Add from throwing on a duplicate "disabled" key if SetDisabled
            // is called twice in a row.
            this.WrapperAttributes.Clear();
            this.WrapperAttributes.Add("disabled", true);
            StateHasChanged();
        }

        public void SetEnabled()
        {
            this.Disabled = false;
            this.WrapperAttributes.Clear();
            StateHasChanged();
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

        public async Task OnClickMethod(MouseEventArgs e)
        {
            await this.OnClickEvent.InvokeAsync(e);
        }

        // Protected Tasks

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // Only an exact empty string is replaced, so a null value passes through unchanged.
            // For example, an unset ButtonClass of "" becomes DefaultButtonClass.
            if (Label == "")
                Label = DefaultLabel;
            if (ButtonClass == "")
                ButtonClass = DefaultButtonClass;
            if (IconClass == "")
                IconClass = DefaultIconClass;
            // This runs on every parameter pass, so a later parent re-render re-applies the
            // parent's Disabled value over an earlier SetDisabled or SetEnabled call.
            WrapperAttributes.Clear();
            if (Disabled)
                WrapperAttributes.Add("disabled", true);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // This runs once per component instance; OnParametersSetAsync keeps WrapperAttributes
            // in step with a later change to the Disabled parameter.
            if (Disabled)
                SetDisabled();
            else
                SetEnabled();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-button", true);
            builder.AddAttribute(2, "cs-form-control", true);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickMethod));
            builder.AddAttribute(4, "class", ButtonClass);
            builder.AddMultipleAttributes(5, WrapperAttributes);
            builder.AddMarkupContent(6, "\r\n");
            // The sequence numbers inside the branch stay fixed whether or not the icon is
            // emitted, which lets Blazor's diff match elements across renders.
            if (IconClass != "")
            {
                builder.AddContent(7, "        ");
                builder.OpenElement(8, "i");
                builder.AddAttribute(9, "class", IconClass);
                builder.CloseElement();
                builder.AddMarkupContent(10, "\r\n");
            }
            builder.AddContent(11, "    ");
            // The cast makes Blazor insert Label as raw HTML instead of encoded text.
            builder.AddContent(12, (MarkupString)Label);
            builder.AddMarkupContent(13, "\r\n");
            builder.CloseElement();
        }
    }
}
