/*
 * Component that renders one markup block: a script tag that loads BrowserCheck.js from the asset
 * cache path with a fixed query string.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.Dependencies
{
   public class CsBrowserSupported : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        { 
            __builder.AddMarkupContent(0, "<script src=\"/_asset-cache/scripts/BrowserCheck.js?cb=20201109E\"></script>");
        }
    }
}
