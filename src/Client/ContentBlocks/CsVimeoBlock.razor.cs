/*
 * Embeds a Vimeo video for a content unit and reports when it has been watched. After the first
 * render, the component passes the video's element id and a .NET object reference to the
 * JavaScript helper. The script then calls VideoWatched, which raises OnComplete for member users.
 */
using System;
using System.Threading.Tasks;
using Garmerio.Core.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using static Halide.Strings;

namespace Garmerio.Components.Client.ContentBlocks {
    public class CsVimeoBlock: CsRenderComponent {
        public const bool ScrollToComplete = false;

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Parameter]
        public VimeoUnit Content { get; set; }


        /// <summary>
        /// The script calls this through the object reference created in OnAfterRenderAsync, so the
        /// script must use this exact name.
        /// </summary>
        [JSInvokable("VideoWatched")]
        public async Task VideoWatched() {
            // Completion is reported only when the current user is a Member. For anyone else, and
            // when no one is signed in, the call does nothing.
            if (StateService.CurrentUser is not null &&
                StateService.CurrentUser is Member) {
                await OnComplete.InvokeAsync((UnitBase) Content);
            }
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender) {
            // Running only on the first render means the iframe is already in the DOM and the
            // script is initialised once per component instance.
            if (isFirstRender && Content is not null) {
                // The script receives the bare id. The iframe's own id is that same value with
                // "-vimeo" appended, so both sides must keep that suffix.
                await JS.InvokeVoidAsync(
                    "VimeoHelpers.initVideo",
                    GuidToId(Content.Id),
                    DotNetObjectReference.Create(this));
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters) {
            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync() {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync() {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // With no content, nothing is rendered, and OnAfterRenderAsync skips initialisation
            // too.
            if (Content is null) {
                return;
            }

            var elementId = GuidToId(Content.Id);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-vimeo-block", true);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "cs-vimeo-block-wrapper", true);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "embed-container");

            builder.OpenElement(6, "iframe");
            builder.AddAttribute(7, "id", elementId + "-vimeo");
            // The protocol-relative URL takes the page's scheme. The query hides the title, byline
            // and portrait overlays.
            builder.AddAttribute(8, "src", $"//player.vimeo.com/video/{Content.VimeoId}?title=0&byline=0&portrait=0");
            builder.AddAttribute(9, "frameborder", "0");
            builder.AddAttribute(10, "webkitAllowFullScreen", true);
            builder.AddAttribute(11, "mozallowfullscreen", true);
            builder.AddAttribute(12, "allowFullScreen", true);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
