/*
 * Renders a quote block as a wrapper with an optional full-size background photo and a quote area.
 * The quote area is a two-column grid holding a quote icon and the quote text. Nothing is rendered
 * while Content is null. The attribution is added only when it has a value, and both the quote and
 * the attribution are inserted as raw HTML.
 */
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Enums;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class QuoteDComponent : RenderComponent
    {
        #region Parameters

        [Parameter] public QuoteDUnit Content { get; set; }

        #endregion

        #region Lifecyle Hooks

        protected override async Task OnInitializedAsync()
            => await base.OnInitializedAsync();

        #endregion

        #region Render Blocks

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Content is not null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "units-quoted-wrapper");

                // Unlike the other quote blocks, the photo URL is used with no size query
                // appended. The photo div sits outside the quote div, as a sibling of it.
                if (Content.Photo.Entity is not null)
                {
                    __builder.OpenElement(2, "div");
                    __builder.AddAttribute(3, "class", "photo");
                    __builder.AddAttribute(4, "style", "background-image: url('" + Content.Photo.Entity.Url + "')");
                    __builder.CloseElement();
                }

                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "quote");

                // The first grid column is a fixed 1.25rem track for the icon, and the text fills
                // the rest (Cols of 1.25rem auto).
                __builder.OpenComponent<Garmerio.Components.UI.SfGridComponent>(7);
                __builder.AddAttribute(8, "Cols", "1.25rem auto");
                __builder.AddAttribute(9, "ColGap", "0.5rem");
                __builder.AddAttribute(10, "RowGap", "1rem");
                __builder.AddAttribute(11, "ChildContent", (RenderFragment)((__builder2) => {
                    __builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(12);
                    __builder2.AddAttribute(13, "ChildContent", (RenderFragment)((__builder3) => {
                        // The icon is static markup marked aria-hidden, so screen readers skip it.
                        __builder3.AddMarkupContent(14, "<i class=\"fa fa-quote-left\" aria-hidden=\"true\"></i>");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(15, "\r\n                ");
                    __builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(16);
                    __builder2.AddAttribute(17, "ChildContent", (RenderFragment)((__builder3) => {
                        // Markup is inserted as raw HTML without encoding.
                        __builder3.AddContent(18, (MarkupString)(Content.Markup));

                        // The attribution div is emitted only when Attribution passes HasValue.
                        // Unlike the other quote blocks, no dash is added before it.
                        if (Content.Attribution.HasValue())
                        {
                            __builder3.OpenElement(19, "div");
                            __builder3.AddAttribute(20, "class", "attribution");
                            __builder3.AddContent(21, (MarkupString)(Content.Attribution));
                            __builder3.CloseElement();
                        }

                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
                // These closes end the quote div and then the units-quoted-wrapper div, after the
                // grid component was closed above.
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        #endregion
    }
}
