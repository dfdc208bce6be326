/*
 * Renders a list block as a two-column SfGridComponent, where each bullet gets a narrow marker
 * cell followed by a cell with the bullet's markup. The list type picks the marker: a running
 * number, a check-circle icon, or nothing. It is also added as a CSS class on the wrapper and on
 * each marker. The bullet color theme feeds two custom properties on the wrapper, and the unit
 * styles are appended after them.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
	public class ListComponent : RenderComponent
	{
		#region Properties

		[Inject] protected IJSRuntime JS { get; set; }

		#endregion Properties

		#region Parameters

		[Parameter] public ListUnit Content { get; set; }

		#endregion Parameters

		#region Component Logic

		protected override async Task OnAfterRenderAsync(bool isFirstRender)
		{
			await Task.FromResult<object>(null);
		}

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

			// Shared by every marker fragment below and incremented as each one renders, so
			// numbers follow bullet order and start again at 1 on each BuildRenderTree call.
			var counter = 0;
			var bulletContrast = "var(--sf-color-" + Content.BulletColorTheme + "-contrast)";

			// The contrast normally comes from the theme's own contrast variable. For white
			// bullets on a unit whose UnitColor is set and not white, the unit color is used
			// instead, so UnitColor "blue" gives var(--sf-color-blue).
			if (Strings.HasValue(UnitColor) && UnitColor != "white" && Content.BulletColorTheme == "white")
				bulletContrast = "var(--sf-color-" + UnitColor + ")";

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "units-list-wrapper " + Content.ListType);
			builder.AddAttribute(2, "style", "--bullet-color: var(--sf-color-" + Content.BulletColorTheme + "); --bullet-color-contrast: " + bulletContrast + "; " + Content.UnitStyles);

			builder.OpenComponent<SfGridComponent>(3);
			// min-content keeps the marker column as narrow as its widest marker, while auto gives
			// the text cells the remaining width.
			builder.AddAttribute(4, "Cols", "min-content auto");
			builder.AddAttribute(5, "ColGap", "0.75rem");
			builder.AddAttribute(6, "RowGap", "1.5rem");
			builder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder =>
			{
				foreach (var bullet in Content.Bullets)
				{
					gridBuilder.OpenComponent<SfGridItemComponent>(8);
					gridBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemBuilder =>
					{
						MarkupString marker;

						// Any list type other than number or checkbox gets an empty marker, but
						// its cell is still emitted so the two-column pairing holds.
						if (Content.ListType == "number")
						{
							counter++;
							marker = new MarkupString(counter.ToString());
						}
						else if (Content.ListType == "checkbox")
						{
							marker = new MarkupString("<i class=\"far fa-check-circle\"></i>");
						}
						else
						{
							marker = new MarkupString("");
						}

						itemBuilder.OpenElement(10, "div");
						itemBuilder.AddAttribute(11, "class", Content.ListType);
						itemBuilder.AddContent(12, marker);
						itemBuilder.CloseElement();
					}));
					gridBuilder.CloseComponent();

					gridBuilder.AddMarkupContent(13, "\r\n                ");

					gridBuilder.OpenComponent<SfGridItemComponent>(14);
					gridBuilder.AddAttribute(15, "CssClass", "text-item");
					gridBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(textBuilder =>
					{
						// bullet.Markup is emitted as raw HTML rather than encoded text, so its
						// tags become elements.
						textBuilder.AddContent(17, new MarkupString(bullet.Markup));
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
