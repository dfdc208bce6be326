/*
 * Renders a full-width image block as one empty div whose background is the unit's photo. Its
 * height comes from three CSS custom properties picked from the unit's Size value. Nothing renders
 * until both the unit and its photo entity are set.
 */
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
	public class ImageFullWidthComponent : RenderComponent
	{
		#region Parameters

		[Parameter] public ImageFullWidthUnit Content { get; set; }

		#endregion Parameters

		#region Component Logic

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync();
		}

		#endregion Component Logic

		#region Rendering

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (Content == null || Content.Photo.Entity == null)
				return;

			string height;
			string tabpHeight;
			string tablHeight;

			// Size picks the base height plus the tabp and tabl variants that the wrapper's
			// stylesheet can read. Any value not listed, null included, falls to the default of
			// 18rem, 25rem and 30rem.
			switch (Content.Size)
			{
				case "thin":
					height = "2rem";
					tabpHeight = "3rem";
					tablHeight = "3rem";
					break;
				case "small":
					height = "5rem";
					tabpHeight = "10rem";
					tablHeight = "10rem";
					break;
				case "medium":
					height = "10rem";
					tabpHeight = "18rem";
					tablHeight = "20rem";
					break;
				case "fill":
					height = "100vh";
					tabpHeight = "100vh";
					tablHeight = "100vh";
					break;
				default:
					height = "18rem";
					tabpHeight = "25rem";
					tablHeight = "30rem";
					break;
			}

			// For Size "small" with no UnitStyles, the string starts "--height: 5rem;
			// --tabpHeight: 10rem; --tablHeight: 10rem; background-image: url(...?size=large)".
			// UnitStyles is appended last, so its declarations can override the ones before it.
			var style = "--height: " + height
				+ "; --tabpHeight: " + tabpHeight
				+ "; --tablHeight: " + tablHeight
				+ "; background-image: url(" + Content.Photo.Entity.Url + "?size=large); background-repeat: no-repeat; background-size: cover; background-position: center center; "
				+ Content.UnitStyles;

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "units-imagefullwidth-wrapper");
			builder.AddAttribute(2, "style", style);
			builder.CloseElement();
		}

		#endregion Rendering
	}
}
