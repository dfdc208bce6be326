/*
 * Renders the color picker: an outer sf-colorpicker element, a two-column grid whose layout comes
 * from the base-class breakpoint parameters, an optional label and help cell, a cell of color
 * chips, and a validation message. The outer element receives WrapperAttributes, which
 * SetAttributes fills with an "invalid" entry when Valid is false, so validation can mark the
 * whole control. Each chip assigns Value on mousedown. The Value setter then raises ValueChanged,
 * ChangeEvent and OnChange and calls StateHasChanged, and this method runs again to move the
 * "selected" classes. ErrorMessage, written by Validate, is shown below the chips.
 */
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Fynydd.Halide;
using System;
using System.Collections.Generic;

namespace Garmerio.Components.FormInput
{
	/// <summary>
    /// Creates a Form Control for Color selection
    /// </summary>
	public partial class SfColorPickerComponent
	{
		/// <summary>
        /// Component's Rendering Logic
        /// </summary>
        /// <param name="__builder"></param>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "sf-colorpicker");
			// The dictionary is rebuilt by SetAttributes during OnInitialized and Validate, so its
			// contents follow the last validation result.
			__builder.AddMultipleAttributes(1, RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>((System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>)WrapperAttributes));
			__builder.OpenComponent<Garmerio.Components.UI.SfGridComponent>(2);
			// A positive percentage becomes two fr tracks that add up to 100, so 30 gives "30fr
			// 70fr". Zero, the default, or a negative value gives an empty string.
			__builder.AddAttribute(3, "Cols", RuntimeHelpers.TypeCheck<string>(HorizontalLabelColumnWidthPct > 0d ? $"{(object) HorizontalLabelColumnWidthPct}fr {(object) (100.0 - HorizontalLabelColumnWidthPct)}fr" : ""));
			// Each breakpoint-prefixed percentage follows the same rule, so an unset breakpoint
			// sends an empty string instead of a track list.
			__builder.AddAttribute(4, "PhabCols", RuntimeHelpers.TypeCheck<string>((PhabHorizontalLabelColumnWidthPct > 0d ? $"{(object) PhabHorizontalLabelColumnWidthPct}fr {(object) (100.0 - PhabHorizontalLabelColumnWidthPct)}fr" : "")));
			__builder.AddAttribute(5, "TabpCols", RuntimeHelpers.TypeCheck<string>((TabpHorizontalLabelColumnWidthPct > 0d ? $"{(object) TabpHorizontalLabelColumnWidthPct}fr {(object) (100.0 - TabpHorizontalLabelColumnWidthPct)}fr" : "")));
			__builder.AddAttribute(6, "TablCols", RuntimeHelpers.TypeCheck<string>((TablHorizontalLabelColumnWidthPct > 0d ? $"{(object) TablHorizontalLabelColumnWidthPct}fr {(object) (100.0 - TablHorizontalLabelColumnWidthPct)}fr" : "")));
			__builder.AddAttribute(7, "NoteCols", RuntimeHelpers.TypeCheck<string>((NoteHorizontalLabelColumnWidthPct > 0d ? $"{(object) NoteHorizontalLabelColumnWidthPct}fr {(object) (100.0 - NoteHorizontalLabelColumnWidthPct)}fr" : "")));
			__builder.AddAttribute(8, "DeskCols", RuntimeHelpers.TypeCheck<string>((DeskHorizontalLabelColumnWidthPct > 0d ? $"{(object) DeskHorizontalLabelColumnWidthPct}fr {(object) (100.0 - DeskHorizontalLabelColumnWidthPct)}fr" : "")));
			__builder.AddAttribute(9, "ElasCols", RuntimeHelpers.TypeCheck<string>((ElasHorizontalLabelColumnWidthPct > 0d ? $"{(object) ElasHorizontalLabelColumnWidthPct}fr {(object) (100.0 - ElasHorizontalLabelColumnWidthPct)}fr" : "")));
			// Gap strings pass through unchanged; the breakpoint-prefixed gaps default to an empty
			// string in the base class.
			__builder.AddAttribute(10, "RowGap", RuntimeHelpers.TypeCheck<string>(HorizontalRowGap));
			__builder.AddAttribute(11, "PhabRowGap", RuntimeHelpers.TypeCheck<string>(PhabHorizontalRowGap));
			__builder.AddAttribute(12, "TabpRowGap", RuntimeHelpers.TypeCheck<string>(TabpHorizontalRowGap));
			__builder.AddAttribute(13, "TablRowGap", RuntimeHelpers.TypeCheck<string>(TablHorizontalRowGap));
			__builder.AddAttribute(14, "NoteRowGap", RuntimeHelpers.TypeCheck<string>(NoteHorizontalRowGap));
			__builder.AddAttribute(15, "DeskRowGap", RuntimeHelpers.TypeCheck<string>(DeskHorizontalRowGap));
			__builder.AddAttribute(16, "ElasRowGap", RuntimeHelpers.TypeCheck<string>(ElasHorizontalRowGap));
			__builder.AddAttribute(17, "ColGap", RuntimeHelpers.TypeCheck<string>(HorizontalColGap));
			__builder.AddAttribute(18, "PhabColGap", RuntimeHelpers.TypeCheck<string>(PhabHorizontalColGap));
			__builder.AddAttribute(19, "TabpColGap", RuntimeHelpers.TypeCheck<string>(TabpHorizontalColGap));
			__builder.AddAttribute(20, "TablColGap", RuntimeHelpers.TypeCheck<string>(TablHorizontalColGap));
			__builder.AddAttribute(21, "NoteColGap", RuntimeHelpers.TypeCheck<string>(NoteHorizontalColGap));
			__builder.AddAttribute(22, "DeskColGap", RuntimeHelpers.TypeCheck<string>(DeskHorizontalColGap));
			__builder.AddAttribute(23, "ElasColGap", RuntimeHelpers.TypeCheck<string>(ElasHorizontalColGap));
			__builder.AddAttribute(24, "ChildContent", (RenderFragment)(__builder2 =>
			{
				// The label and help cell is emitted only when at least one of the two has a
				// value; otherwise the chip cell is the grid's only item.
				if (Strings.HasValue(Label) || Strings.HasValue(Help))
				{
					__builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(25);
					__builder2.AddAttribute(26, "VerticalAlignItems", "flex-start");
					__builder2.AddAttribute(27, "ChildContent", (RenderFragment)(__builder3 =>
					{
						__builder3.OpenComponent<Garmerio.Components.UI.SfGridComponent>(28);
						// A fixed gap of 0.25rem keeps the label and help lines close together,
						// whatever gaps the outer grid uses.
						__builder3.AddAttribute(29, "RowGap", "0.25rem");
						__builder3.AddAttribute(30, "ChildContent", (RenderFragment)(__builder4 =>
						{
							if (Strings.HasValue(Label))
							{
								__builder4.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(31);
								__builder4.AddAttribute(32, "ChildContent", (RenderFragment)(__builder5 =>
								{
									__builder5.OpenElement(33, "label");
									__builder5.AddAttribute(34, "sf-control-label", true);
									// The cast to MarkupString makes Label render as HTML markup
									// rather than as encoded text.
									__builder5.AddContent(35, (MarkupString)Label);
									__builder5.CloseElement();
								}));
								__builder4.CloseComponent();
							}
			
							if (Strings.HasValue(Help))
							{
								__builder4.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(36);
								__builder4.AddAttribute(37, "ChildContent", (RenderFragment)(__builder5 =>
								{
									__builder5.OpenElement(38, "small");
									__builder5.AddAttribute(39, "sf-control-label", true);
									// Help is also cast to MarkupString, so it renders as markup
									// in the same way as Label.
									__builder5.AddContent(40, (MarkupString)Help);
									__builder5.CloseElement();
								}));
								__builder4.CloseComponent();
							}
						}));
						__builder3.CloseComponent();
					}));
					__builder2.CloseComponent();
				}
			
				__builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(41);
				__builder2.AddAttribute(42, "VerticalAlignItems", "flex-start");
				__builder2.AddAttribute(43, "ChildContent", (RenderFragment)(__builder3 =>
				{
					__builder3.OpenElement(44, "div");
					__builder3.AddAttribute(45, "sf-wrapper", true);
					__builder3.OpenComponent<Garmerio.Components.UI.SfGridComponent>(46);
					// Auto-fit 2rem columns let the chips wrap onto as many rows as the container
					// width needs.
					__builder3.AddAttribute(47, "Cols", "repeat(auto-fit, 2rem)");
					__builder3.AddAttribute(48, "ColGap", "0.25rem");
					__builder3.AddAttribute(49, "RowGap", "0.25rem");
					__builder3.AddAttribute(50, "ChildContent", (RenderFragment)(__builder4 =>
					{
						// ShowNone defaults to true, so the "None" chip appears unless the parent
						// turns it off.
						if (ShowNone)
						{
							__builder4.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(51);
							__builder4.AddAttribute(52, "ChildContent", (RenderFragment)(__builder5 =>
							{
								__builder5.OpenElement(53, "div");
								__builder5.AddAttribute(54, "chip-wrapper", true);
								// Mousedown sets Value to an empty string. The setter does nothing
								// when the value has not changed, so clicking an already empty
								// picker raises no callbacks.
								__builder5.AddAttribute(55, "onmousedown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object) this, (Action) (() =>
								{
									Value = "";
								})));
								// The setter turns null into an empty string, and the backing
								// field starts as one. The None chip is therefore selected
								// initially and after SetValue(null).
								__builder5.AddAttribute(56, "class", "none" + (Value != null && Value.ToString() == "" ? " selected" : ""));
								__builder5.OpenElement(57, "div");
								__builder5.AddAttribute(58, "title", "None");
								__builder5.AddAttribute(59, "class", "choice");
								__builder5.AddAttribute(60, "style", "background-color: transparent; color: var(--sf-color-white-contrast); --border-color: var(--sf-color-supermedium);");
								__builder5.OpenElement(61, "span");
								__builder5.AddAttribute(62, "class", "chip" + (Value != null && Value.ToString() == "" ? " selected" : ""));
								__builder5.AddMarkupContent(63, "<i class=\"fas fa-check\"></i>");
								__builder5.CloseElement();
								__builder5.CloseElement();
								__builder5.CloseElement();
							}));
							__builder4.CloseComponent();
						}
			
						// Each option's Key is used as the chip's tooltip, and its Value is both
						// the stored selection and the name of a CSS variable. For example, the
						// value "primary" uses var(--sf-color-primary) as the background and
						// var(--sf-color-primary-contrast) as the text color.
						foreach (var color in Options)
						{
							var _color = "var(--sf-color-" + color.Value + ")";
							var _colorContrast = "var(--sf-color-" + color.Value + "-contrast)";
			
							__builder4.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(64);
							__builder4.AddAttribute(65, "ChildContent", (RenderFragment)(__builder5 =>
							{
								__builder5.OpenElement(66, "div");
								__builder5.AddAttribute(67, "chip-wrapper", true);
								// Each foreach iteration has its own color variable, so every
								// chip's handler stores that chip's option value rather than the
								// last one in the loop.
								__builder5.AddAttribute(68, "onmousedown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object) this, (Action) (() =>
								{
									Value = color.Value.ToString();
								})));
								// "white" and "light" are matched case-insensitively and add the
								// white class. TrimStart applies to the whole value, so a
								// selected "light" chip yields "white selected", while any other
								// selected chip yields "selected".
								__builder5.AddAttribute(69, "class", ((color.Value.ToString().ToLower() == "white" || color.Value.ToString().ToLower() == "light" ? " white" : "") + (Value != null && Value.ToString() == color.Value.ToString() ? " selected" : "")).TrimStart());
								__builder5.OpenElement(70, "div");
								__builder5.AddAttribute(71, "title", color.Key);
								__builder5.AddAttribute(72, "class", "choice");
								__builder5.AddAttribute(73, "style", "background-color: " + _color + "; color: " + _colorContrast + ";");
								__builder5.OpenElement(74, "span");
								// Selection is an exact, case-sensitive string comparison, unlike
								// the lowercased white and light test above. So "Primary" does not
								// match a stored value of "primary".
								__builder5.AddAttribute(75, "class", "chip" + (Value != null && color.Value.ToString() ==  Value.ToString() ? " selected" : ""));
								__builder5.AddMarkupContent(76, "<i class=\"fas fa-check\"></i>");
								__builder5.CloseElement();
								__builder5.CloseElement();
								__builder5.CloseElement();
							}));
							__builder4.CloseComponent();
						}
					}));
					__builder3.CloseComponent();
					__builder3.CloseElement();
					// This literal only inserts whitespace between the chip wrapper and the
					// validation message.
					__builder3.AddMarkupContent(77, "\r\n            ");
					__builder3.OpenElement(78, "span");
					__builder3.AddAttribute(79, "sf-validation-message", true);
					// ErrorMessage becomes RequiredText when Validate finds a required picker with
					// an empty value, and ResetState clears it. AddContent writes it as text, not
					// markup.
					__builder3.AddContent(80, ErrorMessage);
					__builder3.CloseElement();
				}));
				__builder2.CloseComponent();
			}));
			__builder.CloseComponent();
			// The outer element is closed last, after the grid component, so the grid and
			// everything in it stay inside sf-colorpicker.
			__builder.CloseElement();
		}

	}
}
