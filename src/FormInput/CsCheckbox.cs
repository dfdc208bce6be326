/*
 * Renders a boolean form control as a clickable SVG switch, with a checkbox input and a text label
 * inside the shared CsInputLabel layout. BuildRenderTree wraps everything in the label component
 * and hands it BuildInputTemplate as its InputTemplate; that template picks one of three SVG
 * markups from Value and ShowCheck and draws it through RenderSwitch. Clicks on the SVG and change
 * events on the input both write to the Value setter. Once OnInitializedAsync has run, the setter
 * marks the control Dirty, raises the change callbacks and re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Garmerio.Components.FormInput
{
    public class CsCheckbox : CsFormControl
    {
        private const string PillPath = "M284.89,14 L115.5,14 C61.0999521,14 17,58.0999521 17,112.5 L17,112.5 C17,166.900048 61.0999521,211 115.5,211 L284.89,211 C339.290048,211 383.39,166.900048 383.39,112.5 L383.39,112.5 C383.39,58.0999521 339.290048,14 284.89,14 Z";

        private const string BorderPath = "M287.226919,0 L112.773081,0 C51.1844117,0 1.01182785,49.2929393 0.0147076783,110.643285 L0,112.408446 C0,174.632034 50.4900229,225 112.773081,225 L287.226919,225 C348.815588,225 398.988172,175.707061 399.985292,114.356715 L400,112.591554 C400,50.3679656 349.509977,0 287.226919,0 Z M283.217883,20 C336.134657,20 379.132371,60.8089316 379.987034,111.462075 L380,113 L379.987034,114.537925 C379.140918,164.684537 336.990397,205.182837 284.802378,205.987788 L283.217883,206 L116.782117,206 C63.8653427,206 20.8676286,165.191068 20.012966,114.537925 L20,113 L20.012966,111.462075 C20.859082,61.315463 63.0096028,20.8171631 115.197622,20.0122117 L116.782117,20 L283.217883,20 Z";

        /// <summary>
        /// The three SVG strings are built from the shared PillPath and BorderPath constants. They
        /// are only inserted as raw markup inside an svg element whose viewBox is 0 0 400 225.
        /// </summary>
        private const string CheckedWithMarkSvg =
            "<g id=\"Page-1\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\">" +
            "<g class=\"Checked\">" +
            "<path d=\"" + PillPath + "\" fill=\"#FFFFFF\"></path>" +
            "<path d=\"" + BorderPath + "\" class=\"border\" fill=\"#000000\" fill-rule=\"nonzero\"></path>" +
            "<path d=\"" + PillPath + " M312.223329,44.9357336 C339.551365,56.254282 357.37,82.9207661 357.37,112.5 C357.37,152.884679 324.634678,185.624478 284.25,185.630002 C254.670766,185.634045 228.001846,167.819057 216.67956,140.492569 C205.357275,113.166082 211.611499,81.7099246 232.525745,60.7928177 C253.439992,39.8757107 284.895293,33.6171853 312.223329,44.9357336 Z M156.464689,77.4644057 L163.535594,84.5355064 C165.488135,86.4880474 165.488135,89.6538708 163.535594,91.606607 L106.035538,149.106859 C104.082802,151.059399 100.916978,151.059399 98.9644375,149.106663 L66.4644057,116.606631 C64.5118648,114.65409 64.5118648,111.488267 66.4644057,109.535531 L73.5353111,102.46443 C75.487852,100.511694 78.6538708,100.511694 80.6064117,102.46443 L102.499988,124.357811 L149.393588,77.4644057 C151.346129,75.5118648 154.512148,75.5118648 156.464689,77.4644057 Z\" class=\"recolor\" fill=\"#000000\" fill-rule=\"nonzero\"></path>" +
            "</g>" +
            "</g>";

        private const string CheckedSvg =
            "<g id=\"Page-1\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\">" +
            "<g class=\"Checked\">" +
            "<path d=\"" + PillPath + "\" id=\"Path\" fill=\"#FFFFFF\"></path>" +
            "<path d=\"" + BorderPath + "\" id=\"Shape\" fill=\"#000000\"></path>" +
            "<path d=\"" + PillPath + " M312.223329,44.9357336 C339.551365,56.254282 357.37,82.9207661 357.37,112.5 C357.37,152.884679 324.634678,185.624478 284.25,185.630003 C254.670766,185.634045 228.001846,167.819057 216.67956,140.492569 C205.357275,113.166082 211.611499,81.7099246 232.525745,60.7928177 C253.439992,39.8757107 284.895293,33.6171853 312.223329,44.9357336 Z\" id=\"Shape\" fill=\"#000000\"></path>" +
            "</g>" +
            "</g>";

        private const string UncheckedSvg =
            "<title>Check-False</title>" +
            "<g id=\"Page-1\" stroke=\"none\" stroke-width=\"1\" fill=\"none\" fill-rule=\"evenodd\">" +
            "<g class=\"Unchecked\">" +
            "<path d=\"" + BorderPath + "\" class=\"border\" fill=\"#000000\"></path>" +
            "<path d=\"" + PillPath + "\" class=\"background\" fill=\"#F8F8F8\"></path>" +
            "<path d=\"M144.223329,44.9357336 C171.551365,56.254282 189.37,82.9207661 189.37,112.5 C189.37,152.884679 156.634678,185.624478 116.25,185.630002 C86.6707664,185.634045 60.0018457,167.819057 48.6795603,140.492569 C37.3572749,113.166082 43.6114987,81.7099246 64.5257454,60.7928177 C85.4399921,39.8757107 116.895293,33.6171853 144.223329,44.9357336 Z\" class=\"knob\" fill=\"#000000\"></path>" +
            "</g>" +
            "</g>";

        /// <summary>
        /// A new Guid is created for each instance, so the label's for attribute and the input's id
        /// match each other and differ from every other checkbox on the page.
        /// </summary>
        private Guid controlId = Guid.NewGuid();
        private bool _value;
        /// <summary>
        /// This stays false while parameters are first applied, so the initial Value is stored
        /// quietly and raises no change callbacks.
        /// </summary>
        private bool _valueInitialized;

        [Parameter] public string Id { get; set; } = "";
        [Parameter] public bool DefaultValue { get; set; } = false;
	    [Parameter] public string Name { get; set; } = "";
        [Parameter] 
        public bool Value
        {
            get => _value;
            set 
            {
                // Before initialization the value is just stored. After it, only an actual change
                // does anything, so assigning the current value again raises no events and does
                // not set Dirty.
                if(!_valueInitialized)
                {
                    _value = value;
                }
                else if(_value != value)
                {
                    Dirty = true;
                    _value = value;
                    ValueChanged.InvokeAsync(_value);
                    ChangeEvent.InvokeAsync(_value);
                    OnChange.InvokeAsync(this);
                    StateHasChanged();
                }
            }
        }
	    [Parameter] public double Scale { get; set; } = 1.0;

	
	    [Parameter] public EventCallback<bool> ChangeEvent { get; set; }
	    [Parameter] public EventCallback<bool> ValueChanged { get; set; }

	    [Parameter] public string TrueLabel { get; set; } = "";
	    [Parameter] public string FalseLabel { get; set; } = "";



        [Parameter] public bool ShowCheck { get; set; } = true;
	    ///<summary>The custom CSS class of this component</summary>
	    [Parameter] public string CssClass { get; set; } = "";

        /// <summary>
        /// This goes through the Value setter, so a call from code behaves like a user click: if
        /// the value differs after initialization, it sets Dirty and raises all three callbacks.
        /// </summary>
        public void SetValue(bool value)
        {
            Value = value;
        }

	    protected override async Task OnInitializedAsync()
	    {
		    // The flag is set first, so any Value assignment from here on counts as a change.
		    _valueInitialized = true;
		    await base.OnInitializedAsync();
		    // This writes _value directly and bypasses the setter, so no callbacks fire and Dirty
		    // is not set. It can only turn the box on: with Value=false and DefaultValue=true the
		    // first render is checked, while DefaultValue=false leaves the incoming Value as it
		    // is.
		    if(DefaultValue)
		    {
			    _value = true;
		    }
	    }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-checkbox", true);
            builder.AddAttribute(2, "cs-form-control", true);
            // For example, Value=true with CssClass "" gives "checked", and Value=false with
            // CssClass "wide" gives " wide", which Trim reduces to "wide".
            builder.AddAttribute(3, "class", ((Value ? "checked" : "") + " " + CssClass).Trim());
            // The invariant culture keeps the decimal point stable. A Scale of 1.5 always becomes
            // "--scale: 1.5;", never "1,5" under a comma-decimal culture.
            builder.AddAttribute(4, "style", "--scale: " + Scale.ToString(CultureInfo.InvariantCulture) + ";");

            // Label, help text and the layout values inherited from CsFormControl pass straight
            // through to CsInputLabel, which owns the layout. This component only supplies the
            // input itself through InputTemplate.
            builder.OpenComponent<CsInputLabel>(5);
            builder.AddAttribute(6, "Content", Content);
            builder.AddAttribute(7, "FieldName", FieldName);
            builder.AddAttribute(8, "Label", Label);
            builder.AddAttribute(9, "Help", Help);
            builder.AddAttribute(10, "HorizontalLabelColumnWidthRem", HorizontalLabelColumnWidthRem);
            builder.AddAttribute(11, "PhabHorizontalLabelColumnWidthRem", PhabHorizontalLabelColumnWidthRem);
            builder.AddAttribute(12, "TabpHorizontalLabelColumnWidthRem", TabpHorizontalLabelColumnWidthRem);
            builder.AddAttribute(13, "TablHorizontalLabelColumnWidthRem", TablHorizontalLabelColumnWidthRem);
            builder.AddAttribute(14, "NoteHorizontalLabelColumnWidthRem", NoteHorizontalLabelColumnWidthRem);
            builder.AddAttribute(15, "DeskHorizontalLabelColumnWidthRem", DeskHorizontalLabelColumnWidthRem);
            builder.AddAttribute(16, "ElasHorizontalLabelColumnWidthRem", ElasHorizontalLabelColumnWidthRem);
            builder.AddAttribute(17, "HorizontalColGap", HorizontalColGap);
            builder.AddAttribute(18, "PhabHorizontalColGap", PhabHorizontalColGap);
            builder.AddAttribute(19, "TabpHorizontalColGap", TabpHorizontalColGap);
            builder.AddAttribute(20, "TablHorizontalColGap", TablHorizontalColGap);
            builder.AddAttribute(21, "NoteHorizontalColGap", NoteHorizontalColGap);
            builder.AddAttribute(22, "DeskHorizontalColGap", DeskHorizontalColGap);
            builder.AddAttribute(23, "ElasHorizontalColGap", ElasHorizontalColGap);
            builder.AddAttribute(24, "HorizontalRowGap", HorizontalRowGap);
            builder.AddAttribute(25, "PhabHorizontalRowGap", PhabHorizontalRowGap);
            builder.AddAttribute(26, "TabpHorizontalRowGap", TabpHorizontalRowGap);
            builder.AddAttribute(27, "TablHorizontalRowGap", TablHorizontalRowGap);
            builder.AddAttribute(28, "NoteHorizontalRowGap", NoteHorizontalRowGap);
            builder.AddAttribute(29, "DeskHorizontalRowGap", DeskHorizontalRowGap);
            builder.AddAttribute(30, "ElasHorizontalRowGap", ElasHorizontalRowGap);
            builder.AddAttribute(31, "InputTemplate", (RenderFragment)BuildInputTemplate);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildInputTemplate(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-wrapper", true);

            // Each of the three markups gets its own sequence number, so when the state flips the
            // diff replaces the svg instead of patching its raw markup.
            if (Value)
            {
                if (ShowCheck)
                {
                    // In both checked variants a click sets false, and in the unchecked variant a
                    // click sets true. Each click therefore toggles the value.
                    RenderSwitch(builder, 2, false, CheckedWithMarkSvg);
                }
                else
                {
                    RenderSwitch(builder, 3, false, CheckedSvg);
                }
            }
            else
            {
                RenderSwitch(builder, 4, true, UncheckedSvg);
            }

            builder.OpenElement(5, "label");
            builder.AddAttribute(6, "cs-checkbox-label", true);
            builder.AddAttribute(7, "for", controlId);
            // The label text is cast to MarkupString, so TrueLabel or FalseLabel is rendered as
            // raw HTML rather than escaped text.
            builder.AddContent(8, (MarkupString)(Value ? TrueLabel : FalseLabel));
            builder.CloseElement();

            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "type", "checkbox");
            builder.AddAttribute(11, "name", Name);
            builder.AddAttribute(12, "id", controlId);
            // BindConverter formats the bool the same way generated @bind code does, and
            // CreateBinder parses the event's value back into a bool before assigning it to Value.
            builder.AddAttribute(13, "checked", BindConverter.FormatValue(Value));
            builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, (bool newValue) => { Value = newValue; }, Value));
            // This tells the renderer that the onchange handler updates "checked", following the
            // pattern generated for @bind, so the attribute stays in sync with the browser's own
            // checkbox state.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderSwitch(RenderTreeBuilder builder, int sequence, bool clickValue, string markup)
        {
            // The region gives the svg's inner attributes their own sequence space, starting at 0.
            // The caller only has to pass a sequence number that is unique in its own builder.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "svg");
            // clickValue is captured when the switch is rendered. Each render binds a handler that
            // sets a fixed target value instead of negating the current one.
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Value = clickValue; }));
            builder.AddAttribute(2, "width", "400px");
            builder.AddAttribute(3, "height", "225px");
            builder.AddAttribute(4, "viewBox", "0 0 400 225");
            builder.AddAttribute(5, "version", "1.1");
            builder.AddAttribute(6, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(7, "xmlns:xlink", "http://www.w3.org/1999/xlink");
            // The markup is inserted as-is inside the svg element. The fixed width, height and
            // viewBox here match the 400 by 225 coordinates used in the path data.
            builder.AddMarkupContent(8, markup);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
