/*
 * Builds the chart panel's markup: an outer div whose id is JsId, holding a two-column grid. The
 * grid has three items, passed as nested ChildContent fragments. The first holds the heading and
 * the second holds a period picker with three choices. The third spans every column and wraps the
 * chart canvas in a scroll area. The canvas id is JsId plus "-canvas", the same string
 * OnAfterRenderAsync hands to ChartHelpers.initLineChart. If the two are built differently, the
 * script cannot find the canvas.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
namespace Garmerio.Components.Backoffice.Reporting
{
    public partial class ChartPassFailComponent : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            {
                // Blazor compares render trees by these fixed sequence numbers, so each call site
                // keeps its own constant number rather than one counted at run time.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "panel chart-panel");
                // Gives each panel its own DOM id, so several charts on one page do not clash.
                __builder.AddAttribute(2, "id", this.JsId);
                __builder.OpenComponent<Garmerio.Components.UI.SfGridComponent>(3);
                // The first column gets three times the width of the second, so the heading takes
                // most of the row and the picker sits at the right.
                __builder.AddAttribute(4, "TabpCols", "3fr 1fr");
                __builder.AddAttribute(5, "ColGap", "2rem");
                __builder.AddAttribute(6, "RowGap", "1.5rem");
                __builder.AddAttribute(7, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(8);
                    __builder2.AddAttribute(9, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        // Static markup is inserted as a raw string with no component or binding
                        // around it.
                        __builder3.AddMarkupContent(10, "<h3><i class=\"fal fa-chart-line\"></i>Pass/Fail Trend</h3>");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(11, "\r\n        ");
                    __builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(12);
                    // Pushes the period picker to the end of its grid cell.
                    __builder2.AddAttribute(13, "TabpAlignItems", "flex-end");
                    __builder2.AddAttribute(14, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<Garmerio.Components.FormInput.SfListboxComponent>(15);
                        // The value is typed to Boolean and passed as false for
                        // IncludeEmptySelection.
                        __builder3.AddAttribute(16, "IncludeEmptySelection", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                        // The keys are the labels shown, and the values are short codes: "30" for
                        // the last 30 days, "Q" for this quarter and "Y" for this year.
                        __builder3.AddAttribute(17, "Options", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.Dictionary<System.String, System.Object>>(new Dictionary<string, object>(){{"Last 30 Days", "30"},
                            {"This Quarter", "Q"},
                            {"This Year", "Y"},
                        }));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(18, "\r\n        ");
                    __builder2.OpenComponent<Garmerio.Components.UI.SfGridItemComponent>(19);
                    __builder2.AddAttribute(20, "ColStart", "1");
                    __builder2.AddAttribute(21, "ColEnd", "-1");
                    __builder2.AddAttribute(22, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<Garmerio.Components.UI.SfScrollComponent>(23);
                        __builder3.AddAttribute(24, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenElement(25, "div");
                            __builder4.AddAttribute(26, "class", "chart-container");

                            __builder4.OpenElement(27, "canvas");
                            // This id must match the JsId + "-canvas" string sent to the script in
                            // OnAfterRenderAsync.
                            __builder4.AddAttribute(28, "id", this.JsId + "-canvas");
                            __builder4.CloseElement();
                            __builder4.CloseElement();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();


                // Closes the outer panel div opened first, after the grid component is closed.
                __builder.CloseElement();
            }
        }
        }
}
