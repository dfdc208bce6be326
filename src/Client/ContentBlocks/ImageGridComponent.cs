/*
 * Renders an image gallery: a wrapper div holding an SfGridComponent whose column template repeats
 * DesktopColumns equal fractions. The grid gets one item for each image that has a photo entity.
 * Each item is an empty div that shows its photo as a background, with heights taken from that
 * image's own Size through a small lookup table.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
	public class ImageGridComponent : RenderComponent
	{
		#region Parameters

		[Parameter] public ImageGridUnit Content { get; set; }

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
			if (Content == null)
				return;

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "units-imagegrid-wrapper");

			builder.OpenComponent<SfGridComponent>(2);
			// With DesktopColumns 3 the template becomes "repeat(3, 1fr)", passed only as the
			// TabpCols parameter.
			builder.AddAttribute(3, "TabpCols", "repeat(" + Content.DesktopColumns + ", 1fr)");
			builder.AddAttribute(4, "ColGap", "1rem");
			builder.AddAttribute(5, "RowGap", "1.5rem");
			builder.AddAttribute(6, "ChildContent", (RenderFragment)(gridBuilder =>
			{
				foreach (var image in Content.Images)
				{
					// Images without a photo entity are skipped instead of leaving an empty cell,
					// so a gallery of four with one missing lays out three items.
					if (image.Photo.Entity == null)
						continue;

					string height;
					string tabpHeight;
					string tablHeight;

					switch (image.Size)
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
							height = "15rem";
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

					// Only the height variables and the background image are written inline here.
					// No sizing or position rules are added, and no unit styles are appended.
					var style = "--height: " + height
						+ "; --tabpHeight: " + tabpHeight
						+ "; --tablHeight: " + tablHeight
						+ "; background-image: url(" + image.Photo.Entity.Url + "?size=large);";

					// Sequence numbers 7 to 11 are fixed positions in code and repeat on every
					// loop pass, as Blazor's diffing expects, so items are matched by order.
					gridBuilder.OpenComponent<SfGridItemComponent>(7);
					gridBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(itemBuilder =>
					{
						itemBuilder.OpenElement(9, "div");
						// Passing true renders image-wrapper as a bare boolean attribute, which a
						// stylesheet can target with an attribute selector.
						itemBuilder.AddAttribute(10, "image-wrapper", true);
						itemBuilder.AddAttribute(11, "style", style);
						itemBuilder.CloseElement();
					}));
					gridBuilder.CloseComponent();
				}
			}));
			builder.CloseComponent();

			builder.CloseElement();
		}

		#endregion Rendering
	}
}
