/*
 * Renders a heading unit as a heading element inside a headline div, or renders nothing when the
 * unit or its title is missing.
 */
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;
using Halide;

namespace Garmerio.Components.Client.ContentBlocks
{
    
    public class CsHeadingBlock : CsRenderComponent
    {
        [Parameter] public HeadingUnit Content { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null || !Strings.HasValue(Content.Title))
            {
                return;
            }

            // The tag defaults to h1 and is replaced by HeadlineStyle when that has a value, so
            // HeadlineStyle is used directly as the tag name.
            var headingTag = "h1";

            if (Strings.HasValue(Content.HeadlineStyle))
            {
                headingTag = Content.HeadlineStyle;
            }

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-heading-block", true);
            builder.AddMarkupContent(3, "\r\n        ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "headline");
            // The tag and title are joined into raw markup, so any HTML inside Title renders as
            // elements rather than being escaped. For example, style h3 and title Intro give
            // <h3>Intro</h3>.
            builder.AddContent(6, (MarkupString)("<" + headingTag + ">" + Content.Title + "</" + headingTag + ">"));
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n");
        }
    }
}
