/*
 * Renders ChildContent inside a pre element nested in three marker divs, followed by a fixed hint
 * line with an arrow icon and the word "scrollable".
 */
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Garmerio.Components.UI
{
    public class CsCode: ComponentBase
    {

        [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
{
    __builder.OpenElement(0, "div");
    __builder.AddAttribute(1, "cs-code", true);
    __builder.AddMarkupContent(2, "\r\n    ");
    __builder.OpenElement(3, "div");
    __builder.AddAttribute(4, "cs-code-inner", true);
    __builder.AddMarkupContent(5, "\r\n        ");
    __builder.OpenElement(6, "div");
    __builder.AddAttribute(7, "cs-code-content", true);
    __builder.AddMarkupContent(8, "\r\n            ");
    // The pre element keeps the whitespace and line breaks of the child content.
    __builder.OpenElement(9, "pre");
    __builder.AddContent(10, ChildContent);
    __builder.CloseElement();
    __builder.AddMarkupContent(11, "\r\n        ");
    __builder.CloseElement();
    __builder.AddMarkupContent(12, "\r\n    ");
    __builder.CloseElement();
    __builder.AddMarkupContent(13, "\r\n    ");
    // The hint is static markup and is rendered for every instance, whether or not the content
    // overflows.
    __builder.AddMarkupContent(14, "<div><i class=\"fal fa-long-arrow-left\"></i>scrollable</div>\r\n");
    __builder.CloseElement();
}
    }
}
