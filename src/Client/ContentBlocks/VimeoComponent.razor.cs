/*
 * Renders the Vimeo player as an iframe inside two wrapper divs. Nothing is rendered while Content
 * is null, which matches the null check before the script call in OnAfterRenderAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using Newtonsoft.Json;


using Fynydd.Halide;

using Garmerio.API.Models.Content;

namespace Garmerio.Components.Client.ContentBlocks
{
    public partial class VimeoComponent
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            {
                // With no Content there is no iframe, and OnAfterRenderAsync also skips the script
                // call.
                if (Content != null)
                {
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "units-vimeo-wrapper");

                    __builder.OpenElement(2, "div");
                    __builder.AddAttribute(3, "class", "embed-container");

                    __builder.OpenElement(4, "iframe");
                    // The iframe id is the content id plus "-vimeo", tying this element to the id
                    // sent to VimeoHelpers.initVideo.
                    __builder.AddAttribute(5, "id", ((Garmerio.Core.Models.DataEntity)Content).Id.GuidToId() + "-vimeo");
                    // The protocol-relative URL follows the page's scheme, and the query turns off
                    // the title, byline and portrait overlays.
                    __builder.AddAttribute(6, "src", "//player.vimeo.com/video/" + Content.VimeoId + "?title=0&byline=0&portrait=0");
                    __builder.AddAttribute(7, "frameborder", "0");
                    // Full-screen is allowed under each browser's attribute name.
                    __builder.AddAttribute(8, "webkitAllowFullScreen", true);
                    __builder.AddAttribute(9, "mozallowfullscreen", true);
                    __builder.AddAttribute(10, "allowFullScreen", true);
                    __builder.CloseElement();
                    __builder.CloseElement();


                    __builder.CloseElement();
                }
            }
        }
    }
}
