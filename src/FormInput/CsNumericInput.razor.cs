/*
 * Renders a numeric form field and keeps a nullable double Value in step with the browser input.
 * Typing updates Value through the oninput binder. Blur sends the value to the change callbacks
 * and then validates it. Enter raises PressEnterEvent, and any other key clears the error state.
 * Validate checks the required, minimum and maximum rules, sets ErrorMessage and Valid, and then
 * calls SetAttributes. SetAttributes rebuilds the wrapper's valid and invalid flags, so it must
 * run after Valid changes and before the next render.
 */
using Garmerio.Components.FormInput;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Threading.Tasks;
using Tewr.Blazor.FileReader;

namespace Garmerio.Components.FormInput
{
	public class CsNumericInput : CsFormControl
	{
		[Inject] protected IJSRuntime JS { get; set; }

		[Parameter] public string CssClass { get; set; } = "";
		[Parameter] public string InputType { get; set; } = "";
		[Parameter] public double Scale { get; set; } = 1;
		[Parameter] public string Placeholder { get; set; } = "";
		[Parameter] public string RequiredText { get; set; } = "";
		[Parameter] public string ValidationPattern { get; set; } = "";
		[Parameter] public string ValidationText { get; set; } = "";
		[Parameter] public string ValidText { get; set; } = "All set!";
		[Parameter] public double RemSize { get; set; } = 1;

		[Parameter] public double? DefaultValue { get; set; } = null;
		[Parameter] public bool IntegerOnly { get; set; } = false;
		[Parameter] public bool Disabled { get; set; } = false;
		[Parameter] public double? MaxValue { get; set; } = null;
		[Parameter] public double? MinValue { get; set; } = null;
		[Parameter] public double? Step { get; set; } = null;
		[Parameter] public bool ReadOnly { get; set; } = false;
		[Parameter] public bool Required { get; set; } = false;
		[Parameter] public bool ShowValid { get; set; } = false;
		[Parameter] public bool NoFrame { get; set; } = false;
		[Parameter] public bool NoIcon { get; set; } = false;

		[Parameter] public double? Value { get; set; } = null;

		[Parameter] public EventCallback<double?> PressEnterEvent { get; set; }
		[Parameter] public EventCallback<double?> ChangeEvent { get; set; }
		[Parameter] public EventCallback<double?> BlurEvent { get; set; }
		[Parameter] public EventCallback<double?> ValueChanged { get; set; }


		/// <summary>
		/// Created once per instance and used both as the input's id and as the target of SetFocus,
		/// so several inputs on one page never share a focus target.
		/// </summary>
		private Guid controlId = Guid.NewGuid();

		private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();

		private string ErrorMessage = "";

		/// <summary>
		/// Starts true and is reset to true by ResetState before each validation, so only a rule
		/// failing during the current Validate call can make it false.
		/// </summary>
		public bool Valid { get; set; } = true;

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "cs-numeric-input", true);
			__builder.AddAttribute(2, "cs-form-control", true);
			__builder.AddAttribute(3, "appearance", Strings.HasValue(InputType) ? InputType : "");
			__builder.AddMultipleAttributes(4, RuntimeHelpers.TypeCheck<IEnumerable<KeyValuePair<string, object>>>(WrapperAttributes));
			// With RemSize 1.5 and Scale 1 this gives "--font-size: 1.5rem; --scale: 1"; a RemSize
			// of 0 or less drops the font size and leaves only " --scale: 1".
			__builder.AddAttribute(5, "style", (RemSize > 0 ? $"--font-size: {RemSize}rem;" : "") + $" --scale: {Scale};");
			__builder.AddMarkupContent(6, "\r\n    ");
			__builder.OpenComponent<Garmerio.Components.FormInput.CsInputLabel>(7);
			__builder.AddAttribute(8, "Content", RuntimeHelpers.TypeCheck<Garmerio.Core.Models.DataEntity>(Content));
			__builder.AddAttribute(9, "FieldName", RuntimeHelpers.TypeCheck<string>(FieldName));
			__builder.AddAttribute(10, "Label", RuntimeHelpers.TypeCheck<string>(Label));
			__builder.AddAttribute(11, "Help", RuntimeHelpers.TypeCheck<string>(Help));
			__builder.AddAttribute(12, "SetFocus", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, SetFocus)));
			__builder.AddAttribute(13, "Required", RuntimeHelpers.TypeCheck<bool>(Required));
			__builder.AddAttribute(14, "HorizontalLabelColumnWidthRem", RuntimeHelpers.TypeCheck<double>(HorizontalLabelColumnWidthRem));
			__builder.AddAttribute(15, "PhabHorizontalLabelColumnWidthRem", RuntimeHelpers.TypeCheck<double>(PhabHorizontalLabelColumnWidthRem));
			__builder.AddAttribute(16, "TabpHorizontalLabelColumnWidthRem", RuntimeHelpers.TypeCheck<double>(TabpHorizontalLabelColumnWidthRem));
			__builder.AddAttribute(17, "TablHorizontalLabelColumnWidthRem", RuntimeHelpers.TypeCheck<double>(TablHorizontalLabelColumnWidthRem));
			__builder.AddAttribute(18, "NoteHorizontalLabelColumnWidthRem", RuntimeHelpers.TypeCheck<double>(NoteHorizontalLabelColumnWidthRem));
			__builder.AddAttribute(19, "DeskHorizontalLabelColumnWidthRem", RuntimeHelpers.TypeCheck<double>(DeskHorizontalLabelColumnWidthRem));
			__builder.AddAttribute(20, "ElasHorizontalLabelColumnWidthRem", RuntimeHelpers.TypeCheck<double>(ElasHorizontalLabelColumnWidthRem));
			__builder.AddAttribute(21, "HorizontalColGap", RuntimeHelpers.TypeCheck<string>(HorizontalColGap));
			__builder.AddAttribute(22, "PhabHorizontalColGap", RuntimeHelpers.TypeCheck<string>(PhabHorizontalColGap));
			__builder.AddAttribute(23, "TabpHorizontalColGap", RuntimeHelpers.TypeCheck<string>(TabpHorizontalColGap));
			__builder.AddAttribute(24, "TablHorizontalColGap", RuntimeHelpers.TypeCheck<string>(TablHorizontalColGap));
			__builder.AddAttribute(25, "NoteHorizontalColGap", RuntimeHelpers.TypeCheck<string>(NoteHorizontalColGap));
			__builder.AddAttribute(26, "DeskHorizontalColGap", RuntimeHelpers.TypeCheck<string>(DeskHorizontalColGap));
			__builder.AddAttribute(27, "ElasHorizontalColGap", RuntimeHelpers.TypeCheck<string>(ElasHorizontalColGap));
			__builder.AddAttribute(28, "HorizontalRowGap", RuntimeHelpers.TypeCheck<string>(HorizontalRowGap));
			__builder.AddAttribute(29, "PhabHorizontalRowGap", RuntimeHelpers.TypeCheck<string>(PhabHorizontalRowGap));
			__builder.AddAttribute(30, "TabpHorizontalRowGap", RuntimeHelpers.TypeCheck<string>(TabpHorizontalRowGap));
			__builder.AddAttribute(31, "TablHorizontalRowGap", RuntimeHelpers.TypeCheck<string>(TablHorizontalRowGap));
			__builder.AddAttribute(32, "NoteHorizontalRowGap", RuntimeHelpers.TypeCheck<string>(NoteHorizontalRowGap));
			__builder.AddAttribute(33, "DeskHorizontalRowGap", RuntimeHelpers.TypeCheck<string>(DeskHorizontalRowGap));
			__builder.AddAttribute(34, "ElasHorizontalRowGap", RuntimeHelpers.TypeCheck<string>(ElasHorizontalRowGap));
			__builder.AddAttribute(35, "InputTemplate", (RenderFragment)((__builder2) => {
				__builder2.AddMarkupContent(36, "\r\n            ");
				__builder2.OpenElement(37, "div");
				__builder2.AddAttribute(38, "cs-wrapper", true);
				__builder2.AddAttribute(39, "class", (NoFrame ? "no-frame" : "") + " " + (NoIcon ? "no-icon" : ""));
				__builder2.AddMarkupContent(40, "\r\n                ");
				__builder2.OpenElement(41, "input");
				__builder2.AddAttribute(42, "cs-textbox-input", true);
				__builder2.AddAttribute(43, "type", "number");
				__builder2.AddAttribute(44, "id", controlId);
				// When no bound is set, min and max fall back to the 32-bit int range (-2147483648
				// to 2147483647).
				__builder2.AddAttribute(45, "min", MinValue.HasValue ? MinValue.Value : -2147483648d);
				__builder2.AddAttribute(46, "max", MaxValue.HasValue ? MaxValue.Value : 2147483647d);
				__builder2.AddAttribute(47, "step", Step);
				__builder2.AddAttribute(48, "placeholder", Placeholder);
				__builder2.AddAttribute<FocusEventArgs>(49, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, BlurHandler));
				__builder2.AddAttribute<KeyboardEventArgs>(50, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
				__builder2.AddAttribute(51, "value", BindConverter.FormatValue(Value, CultureInfo.InvariantCulture));
				// The binder parses the text with the invariant culture and only assigns Value; it
				// raises no callbacks. Parents therefore hear about typed values on blur, on
				// Validate() or through SetValue.
				__builder2.AddAttribute<ChangeEventArgs>(52, "oninput", EventCallback.Factory.CreateBinder(this, __value => Value = __value, Value, CultureInfo.InvariantCulture));
				__builder2.SetUpdatesAttributeName("value");
				__builder2.CloseElement();
				__builder2.AddMarkupContent(53, "\r\n");
				if (!NoIcon)
				{
					__builder2.AddContent(54, "                    ");
					__builder2.OpenElement(55, "label");
					__builder2.AddAttribute<MouseEventArgs>(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetFocus));
					__builder2.AddMarkupContent(57, "\r\n                        <i class=\"fal fa-pen-alt\"></i>\r\n                    ");
					__builder2.CloseElement();
					__builder2.AddMarkupContent(58, "\r\n");
				}
				// The extra span is emitted only when InputType is "percentage", compared
				// case-insensitively through ToLower.
				if (InputType.ToLower() == "percentage")
				{
					__builder2.AddMarkupContent(59, "                <span></span>\r\n");
				}
				__builder2.AddContent(60, "            ");
				__builder2.CloseElement();
				__builder2.AddMarkupContent(61, "\r\n            ");
				__builder2.OpenElement(62, "span");
				__builder2.AddAttribute(63, "cs-validation-message", true);
				__builder2.AddContent(64, ErrorMessage);
				__builder2.CloseElement();
				__builder2.AddMarkupContent(65, "\r\n        ");
			}));
			__builder.CloseComponent();
			__builder.AddMarkupContent(66, "\r\n");
			__builder.CloseElement();
		}

		/// <summary>
		/// Clears the dictionary first so valid and invalid flags from earlier calls never pile up.
		/// ErrorMessage becomes ValidText only when ShowValid is set, the field is valid and a
		/// value is present. Otherwise the message set by the caller is left as it is.
		/// </summary>
		public void SetAttributes()
		{
			WrapperAttributes.Clear();
			WrapperAttributes.Add("class", CssClass);

			if (ShowValid && Valid)
			{
				if (Value.HasValue)
				{
					WrapperAttributes.Add("valid", "");
					ErrorMessage = ValidText;						
				}
			}
			if (!Valid)
			{
				WrapperAttributes.Add("invalid", "");				
			}
		}

		/// <summary>
		/// Does nothing when the new value equals the current one (null equals null). Otherwise it
		/// marks the control Dirty, notifies the parent and re-renders.
		/// </summary>
		public async Task SetValue(double? value)
		{
			if (Value != value)
			{
				Dirty = true;
				Value = value;
				await RunChangeEvents();
				StateHasChanged();
			}
		}

		/// <summary>
		/// Clears the message and validity and then reapplies the wrapper attributes, which removes
		/// any valid or invalid flag.
		/// </summary>
		private void ResetState() {
			ErrorMessage = "";
			Valid = true;
			SetAttributes();
		}

		/// <summary>
		/// Change callbacks run first so the parent sees the typed value before validation.
		/// Validation is then called with false so those callbacks do not fire twice. An empty
		/// field is only reset, not validated, so leaving it blank on blur never shows
		/// RequiredText.
		/// </summary>
		private async Task BlurHandler()
		{
			await RunChangeEvents();

			if (Value.HasValue) {
				await Validate(false);
			}
			else {
				ResetState();
			}

			await BlurEvent.InvokeAsync(Value);
		}

		/// <summary>
		/// Bound to keyup. Any key other than Enter clears the shown error while the user is still
		/// typing.
		/// </summary>
		private async Task OnKeyPress(KeyboardEventArgs e)
		{
			if (e.Key == "Enter") {
				await PressEnterEvent.InvokeAsync(Value);
			}
			else {
				ResetState();
			}
		}

		/// <summary>
		/// The order is ValueChanged for two-way binding, then ChangeEvent with the value, then the
		/// inherited OnChange with the component itself.
		/// </summary>
		private async Task RunChangeEvents() {
			await ValueChanged.InvokeAsync(this.Value);
			await ChangeEvent.InvokeAsync(this.Value);
			await OnChange.InvokeAsync(this);
		}

		/// <summary>
		/// Also wired to the pen icon's label and passed to the label component, so clicking either
		/// one moves focus to the input by its controlId.
		/// </summary>
		public async Task SetFocus()
		{
			await JS.InvokeVoidAsync("JsHelpers.setFocusById", controlId);
		}

		/// <summary>
		/// Validation requested from outside always refreshes the parent first by running the
		/// change callbacks.
		/// </summary>
		public async override Task<bool> Validate()
		{
			return await Validate(true);
		}

		/// <summary>
		/// Later rules overwrite ErrorMessage. With MinValue 5 and Value 3 the message is "Must be
		/// at least 5". A null Value skips both range checks, so a required empty field shows only
		/// RequiredText.
		/// </summary>
		public async Task<bool> Validate(bool refreshContent = true)
		{
			ResetState();

			if (refreshContent) {
				await RunChangeEvents();
			}

			if (Required)
			{
				if (!Value.HasValue)
				{
					Valid = false;
					ErrorMessage = RequiredText;					
				}
			}

			if (MinValue.HasValue)
			{
				if (Value.HasValue)
				{
					if (Value.Value < MinValue.Value)
					{
						Valid = false;
						ErrorMessage = $"Must be at least {MinValue.ToString()}";	
					}
				}
			}

			if (MaxValue.HasValue)
			{
				// The maximum check runs only when MaxValue is above zero. With MaxValue 0 and
				// Value 10 the field still passes.
				if (MaxValue.Value > 0)
				{
					if (Value.HasValue)
					{
						if (Value.Value > MaxValue.Value)
						{
							Valid = false;
							ErrorMessage = $"Must be no more than {MaxValue.ToString()}";
						}
					}
				}
			}

			// Attributes are rebuilt before the re-render so the wrapper's valid or invalid flag
			// matches the returned result.
			SetAttributes();
			StateHasChanged();
			return Valid;
		}

		protected async override Task OnInitializedAsync()
		{
			ResetState();

			// Parameters are already assigned when this runs, so on first initialization a
			// DefaultValue replaces any Value passed in.
			if (DefaultValue.HasValue)
			{
				Value = DefaultValue.Value;
			}

			await Task.FromResult<object>(null);
		}
	}
}
