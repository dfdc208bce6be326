/*
 * Shows a thumbnail for a DataEntity: its thumbnail image when one exists, otherwise an icon whose
 * glyph and colours come from a MetaData attribute on the entity's type, with fallbacks. The look
 * is resolved once, the first time a non-null Content arrives, and is cached in private fields
 * that BuildRenderTree only reads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.API.Models.Attributes;
using System.Reflection;
using System.Threading.Tasks;
using Halide;

namespace Garmerio.Components.UI
{
    public class CsThumbnail : ComponentBase
    { 
        // Params.
        [Parameter]
        public DataEntity Content { get; set; }
        [Parameter]
        public string CssClass { get; set; }
        [Parameter]
        public string Size { get; set; } = "4rem";
        [Parameter]
        public string IconSize { get; set; } = "2rem";
        [Parameter]
        public string CornerRadius { get; set; } = "0.25rem";

        // Vars
        string ThumbnailUrl;
        string Icon;
        string IconColor;
        string IconBackground;
        string IconBorder;
        bool Initialized;

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The base call assigns the incoming parameters first, so the Content checked below is
            // the new value.
            await base.SetParametersAsync(parameters);

            // Only set vars when content exists
            //  and has not been initialized.
            if (Content != null && !Initialized)
            {
                Initialized = true;
                // Reflection reads the attribute from the runtime type, and inherit set to true
                // lets a MetaData on a base class apply to its subclasses.
                var customAttribute = Content.GetType().GetCustomAttribute<MetaData>(true);
                if (customAttribute != null)
                {
                    Icon = customAttribute.Icon;
                    IconColor = customAttribute.IconColor;
                    IconBackground = customAttribute.IconBackground;
                    IconBorder = customAttribute.IconBorder;
                }
                // Each default covers both a missing attribute and an attribute that leaves that
                // field empty.
                if (!Icon.HasValue())
                {
                    Icon = "fal fa-file";
                }
                if (!IconColor.HasValue())
                {
                    IconColor = "var(--cs-color-primary-contrast)";
                }
                if (!IconBackground.HasValue())
                {
                    IconBackground = "var(--cs-color-primary)";
                }
                if (!IconBorder.HasValue())
                {
                    IconBorder = "none";
                }
                ThumbnailUrl = Content.GetThumbnailUrl();
            }
        }

        // Markup.
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Before any Content arrives, the icon fields are null and concatenate as empty
            // strings into the style below.
            var hasThumbnail = ThumbnailUrl.HasValue();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-thumbnail", true);
            builder.AddAttribute(2, "class", CssClass);
            builder.AddAttribute(3, "style",
                "--size: " + Size +
                "; --background-color: " + IconBackground +
                "; --border: " + IconBorder +
                "; --corner-radius: " + CornerRadius +
                "; --color: " + IconColor +
                "; --font-size: " + IconSize + ";" +
                (hasThumbnail ? " background-image: url('" + ThumbnailUrl + "');" : ""));

            // The icon is rendered only when there is no thumbnail, since the thumbnail is already
            // set as the div's background image.
            if (!hasThumbnail)
            {
                builder.OpenElement(4, "i");
                builder.AddAttribute(5, "class", Icon);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
