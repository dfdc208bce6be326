/*
 * Renders a note block with an optional icon element and the note's markup rendered as HTML. Its
 * wrapper takes background, text and border colors from CSS custom properties built from one color
 * theme name.
 */
using Garmerio.API.Models.Content;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
	public class NoteComponent : RenderComponent
	{
		#region Parameters

		[Parameter] public NoteUnit Content { get; set; }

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

			var theme = Content.NoteColorTheme;

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "units-note-wrapper");
			// A theme of "red" yields --background-color: var(--sf-color-red-tint), --color:
			// var(--sf-color-red-contrast) and --border-color: var(--sf-color-red).
			builder.AddAttribute(2, "style", "--background-color: var(--sf-color-" + theme + "-tint); --color: var(--sf-color-" + theme + "-contrast); --border-color: var(--sf-color-" + theme + ");");

			// The icon string becomes the i element's whole class list, so it must carry the full
			// class names. With no value the icon div is left out and only the note div follows.
			if (Strings.HasValue(Content.Icon))
			{
				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "icon");
				builder.OpenElement(5, "i");
				builder.AddAttribute(6, "class", Content.Icon);
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "note");
			// Content.Markup is inserted as raw HTML rather than encoded text.
			builder.AddContent(9, new MarkupString(Content.Markup));
			builder.CloseElement();

			builder.CloseElement();
		}

		#endregion Rendering
	}
}
