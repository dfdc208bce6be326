/*
 * Embeds a Vimeo video and reports back to .NET when the browser script says the video was
 * watched. After the first render, and only when Content is set, it hands the script the content's
 * id and a DotNetObjectReference to this component. The script uses that reference to call
 * VideoWatched. VideoWatched raises OnComplete with the same Content, but only if the current user
 * is a Member.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using Fynydd.Halide;

namespace Garmerio.Components.Client.ContentBlocks
{
    public partial class VimeoComponent : RenderComponent
    {
        public const bool ScrollToComplete = false;

        // Dependency Injection(s)
        [Inject] protected Services.IStateService StateService { get; set; }
        [Inject] protected Services.IDataService DataService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }

        // Parameter(s)
        [Parameter] public API.Models.Content.VimeoUnit Content { get; set; }

        #region Callback Methods

        /// <summary>
        /// The name in the attribute is the one the browser script must use to call this method
        /// through the object reference.
        /// </summary>
        [JSInvokable("VideoWatched")]
        public async System.Threading.Tasks.Task VideoWatched()
        {
            // A visitor who is signed out, or signed in as anything other than a Member, does
            // nothing when the video ends; the `is` test alone already fails on null.
            if (StateService.CurrentUser != null && StateService.CurrentUser is API.Models.User.Member)
            {
                // Passes the whole content unit to OnComplete, so the handler knows which video
                // finished.
                await OnComplete.InvokeAsync(Content);
            }
        }

        #endregion

        #region Lifecycle Methods

        protected override async System.Threading.Tasks.Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender && Content != null)
            {
                // Runs only on the first render, after the iframe exists. It passes the same id
                // the iframe's id is built from, without the "-vimeo" suffix.
                await JS.InvokeVoidAsync("VimeoHelpers.initVideo",
                    ((Garmerio.Core.Models.DataEntity)Content).Id.GuidToId(),
                    DotNetObjectReference.Create<VimeoComponent>(this));
            }
        }

        public override async System.Threading.Tasks.Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
        }

        protected override async System.Threading.Tasks.Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        #endregion Lifecycle Methods
    }
}
