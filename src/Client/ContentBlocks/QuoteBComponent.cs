using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    /// <summary>
    /// Quote card whose attribution color comes from a theme color name instead of fixed styling.
    /// </summary>
    public class QuoteBComponent : RenderComponent
    {
        #region Parameters

        [Parameter] public QuoteBUnit Content { get; set; }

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
                __builder.AddAttribute(1, "class", "units-quoteb-wrapper");

                // Photo is optional; a null Entity drops the block, while a null Photo would
                // throw.
                if (Content.Photo.Entity is not null)
                {
                    __builder.OpenElement(2, "div");
                    __builder.AddAttribute(3, "class", "photo");
                    __builder.AddAttribute(4, "style", "background-image: url('" + Content.Photo.Entity.Url + "?size=small')");
                    __builder.CloseElement();
                }

                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "quote");
                __builder.AddContent(7, (MarkupString)(Content.Markup));
                __builder.CloseElement();
                __builder.AddMarkupContent(8, "\r\n        ");
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "attribution");
                // AttributionColor is spliced into a CSS variable name, e.g. "blue" gives
                // var(--sf-color-blue); an empty value yields var(--sf-color-).
                __builder.AddAttribute(11, "style", "--attribution-color: var(--sf-color-" + Content.AttributionColor + ");");
                __builder.AddContent(12, (MarkupString)(Content.Attribution));
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        #endregion
    }
}
