/*
 * Renders a quote block as a two-cell grid, with an optional photo in the first cell and the quote
 * text plus attribution in the second. Nothing is rendered while Content is null. Both the quote
 * and the attribution are inserted as raw HTML.
 */
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class QuoteCComponent : RenderComponent
    {
        #region Parameters

        [Parameter] public QuoteCUnit Content { get; set; }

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
                __builder.AddAttribute(1, "class", "units-quotec-wrapper");

                // The grid is given TabpCols of 8rem auto, so the photo cell gets a fixed 8rem
                // track and the quote cell takes the remaining width. The gaps are set through
                // TabpColGap and RowGap.
                __builder.OpenComponent<Garmerio.Components.UI.SfGridComponent>(2);
                __builder.AddAttribute(3, "TabpCols", "8rem auto");
                __builder.AddAttribute(4, "TabpColGap", "2rem");
                __builder.AddAttribute(5, "RowGap", "1rem");
                __builder.AddAttribute(6, "ChildContent", (RenderFragment)((__builder2) => {
                    // The first grid item is emitted even when there is no photo, so the quote
                    // always stays in the second cell.
                    __builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(7);
                    __builder2.AddAttribute(8, "ChildContent", (RenderFragment)((__builder3) => {

                        // With no photo entity, the first grid item is left empty and no photo div
                        // is rendered.
                        if (Content.Photo.Entity is not null)
                        {
                            __builder3.OpenElement(9, "div");
                            __builder3.AddAttribute(10, "class", "photo");
                            // The photo is shown as a CSS background image rather than an img
                            // element, and "?size=small" is appended to the entity URL.
                            __builder3.AddAttribute(11, "style", "background-image: url('" + Content.Photo.Entity.Url + "?size=small')");
                            __builder3.CloseElement();
                        }

                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(12, "\r\n            ");
                    __builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(13);
                    __builder2.AddAttribute(14, "ChildContent", (RenderFragment)((__builder3) => {
                        __builder3.OpenElement(15, "div");
                        __builder3.AddAttribute(16, "class", "quote");
                        // Casting to MarkupString makes Blazor insert Markup as raw HTML without
                        // encoding it.
                        __builder3.AddContent(17, (MarkupString)(Content.Markup));
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(18, "\r\n                ");
                        __builder3.OpenElement(19, "div");
                        __builder3.AddAttribute(20, "class", "attribution");
                        // The em dash is written even when Attribution is empty. It is a separate
                        // text node placed ahead of the raw-HTML attribution.
                        __builder3.AddContent(21, "—");
                        __builder3.AddContent(22, (MarkupString)(Content.Attribution));
                        __builder3.CloseElement();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }

        #endregion
    }
}
