/*
 * Builds the markup for the pass/fail chart. A generic panel holds a grid with two columns: a
 * heading on the left, a period listbox on the right, and below them a scrolling row with the
 * chart canvas. The integer on each builder call is a fixed sequence number that the renderer uses
 * to match nodes between renders. The canvas id must match the one the code-behind passes to the
 * chart script.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using System;

namespace Garmerio.Components.Backoffice.Reporting
{
partial class CsChartPassFail
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<CsGenericPanel>(0);
        __builder.AddAttribute(1, "CssClass", "cs-chart-panel");
        // The panel gets the same JsId that the canvas id below is built from.
        __builder.AddAttribute(2, "JsId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(JsId));
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenComponent<CsGrid>(4);
            // The first column is three times as wide as the second, after the 2rem gap is taken
            // out. For example, 802px of width leaves 770px, split into 577.5px and 192.5px.
            __builder2.AddAttribute(5, "TabpCols", "3fr 1fr");
            __builder2.AddAttribute(6, "ColGap", "2rem");
            __builder2.AddAttribute(7, "RowGap", "1.5rem");
            __builder2.AddAttribute(8, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<CsGridItem>(9);
                __builder3.AddAttribute(10, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.AddMarkupContent(11, "<h3><i class=\"fal fa-chart-line\"></i>Pass/Fail Trend</h3>");
                }));
                __builder3.CloseComponent();
                // This whitespace only keeps the spacing between the grid items in the output
                // markup.
                __builder3.AddMarkupContent(12, "\r\n        ");
                __builder3.OpenComponent<CsGridItem>(13);
                // This aligns the listbox to the end of its cell, which lines it up with the
                // heading's column edge.
                __builder3.AddAttribute(14, "TabpAlignItems", "flex-end");
                __builder3.AddAttribute(15, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<CsListbox>(16);
                    // There is no blank entry, so one of the three periods is always shown as
                    // chosen.
                    __builder4.AddAttribute(17, "IncludeEmptySelection", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    // The option values "30", "Q" and "Y" are codes for the periods. No value
                    // binding or change callback is attached here, so this component does not read
                    // the selection.
                    __builder4.AddAttribute(18, "Options", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<ListboxOption>>(new System.Collections.Generic.List<ListboxOption>() { new("Last 30 Days", "30"), new("This Quarter", "Q"), new("This Year", "Y") }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(19, "\r\n        ");
                __builder3.OpenComponent<CsGridItem>(20);
                __builder3.AddAttribute(21, "ColStart", "1");
                __builder3.AddAttribute(22, "ColEnd", "-1");
                __builder3.AddAttribute(23, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<CsScroll>(24);
                    __builder4.AddAttribute(25, "ChildContent", (RenderFragment)((__builder5) => {
                        __builder5.OpenElement(26, "div");
                        __builder5.AddAttribute(27, "class", "chart-container");
                        __builder5.OpenElement(28, "canvas");
                        // This id must equal the string built in OnAfterRenderAsync, or the chart
                        // script will not find the canvas.
                        __builder5.AddAttribute(29, "id", JsId + "-canvas");
                        __builder5.CloseElement();
                        __builder5.CloseElement();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
}
