/*
 * Renders a div whose inline style carries one CSS custom property for each supplied grid
 * parameter, so values such as column counts, gaps and alignment appear as CSS variables on the
 * element. Each setting comes as a base parameter plus Phab, Tabp, Tabl, Note, Desk and Elas
 * variants, and each variant becomes its own property. SetParametersAsync rebuilds the style text
 * from the supplied parameters before the base class assigns them, and BuildRenderTree writes that
 * text next to the Id and CssClass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Garmerio.Components.UI
{
    public class CsGrid: ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public string Id { get; set; }

        [Parameter] public string CssClass { get; set; }

        /// <summary>
        /// CollapseWhitespace is the only bool parameter, and it is emitted as 1 or 0 rather than
        /// True or False.
        /// </summary>
        [Parameter] public bool CollapseWhitespace { get; set; }
        /// <summary>
        /// Each group has a base value and six breakpoint variants, and the variant prefix appears
        /// in the property name, so PhabAlignItems becomes --cs-phab-align-items. No value is
        /// copied from the base parameter to an unset variant here, unlike the slide counts in
        /// CsCarousel.
        /// </summary>
        [Parameter] public string AlignItems { get; set; }
        [Parameter] public string PhabAlignItems { get; set; }
        [Parameter] public string TabpAlignItems { get; set; }
        [Parameter] public string TablAlignItems { get; set; }
        [Parameter] public string NoteAlignItems { get; set; }
        [Parameter] public string DeskAlignItems { get; set; }
        [Parameter] public string ElasAlignItems { get; set; }

        [Parameter] public string AutoColumns { get; set; }
        [Parameter] public string PhabAutoColumns { get; set; }
        [Parameter] public string TabpAutoColumns { get; set; }
        [Parameter] public string TablAutoColumns { get; set; }
        [Parameter] public string NoteAutoColumns { get; set; }
        [Parameter] public string DeskAutoColumns { get; set; }
        [Parameter] public string ElasAutoColumns { get; set; }

        [Parameter] public string AutoRows { get; set; }
        [Parameter] public string PhabAutoRows { get; set; }
        [Parameter] public string TabpAutoRows { get; set; }
        [Parameter] public string TablAutoRows { get; set; }
        [Parameter] public string NoteAutoRows { get; set; }
        [Parameter] public string DeskAutoRows { get; set; }
        [Parameter] public string ElasAutoRows { get; set; }

        [Parameter] public string ColCount { get; set; }
        [Parameter] public string PhabColCount { get; set; }
        [Parameter] public string TabpColCount { get; set; }
        [Parameter] public string TablColCount { get; set; }
        [Parameter] public string NoteColCount { get; set; }
        [Parameter] public string DeskColCount { get; set; }
        [Parameter] public string ElasColCount { get; set; }

        [Parameter] public string ColGap { get; set; }
        [Parameter] public string PhabColGap { get; set; }
        [Parameter] public string TabpColGap { get; set; }
        [Parameter] public string TablColGap { get; set; }
        [Parameter] public string NoteColGap { get; set; }
        [Parameter] public string DeskColGap { get; set; }
        [Parameter] public string ElasColGap { get; set; }

        [Parameter] public string Cols { get; set; }
        [Parameter] public string PhabCols { get; set; }
        [Parameter] public string TabpCols { get; set; }
        [Parameter] public string TablCols { get; set; }
        [Parameter] public string NoteCols { get; set; }
        [Parameter] public string DeskCols { get; set; }
        [Parameter] public string ElasCols { get; set; }


        [Parameter] public string Flow { get; set; }
        [Parameter] public string PhabFlow { get; set; }
        [Parameter] public string TabpFlow { get; set; }
        [Parameter] public string TablFlow { get; set; }
        [Parameter] public string NoteFlow { get; set; }
        [Parameter] public string DeskFlow { get; set; }
        [Parameter] public string ElasFlow { get; set; }

        [Parameter] public string LineStyle { get; set; }
        [Parameter] public string PhabLineStyle { get; set; }
        [Parameter] public string TabpLineStyle { get; set; }
        [Parameter] public string TablLineStyle { get; set; }
        [Parameter] public string NoteLineStyle { get; set; }
        [Parameter] public string DeskLineStyle { get; set; }
        [Parameter] public string ElasLineStyle { get; set; }

        [Parameter] public string RowGap { get; set; }
        [Parameter] public string PhabRowGap { get; set; }
        [Parameter] public string TabpRowGap { get; set; }
        [Parameter] public string TablRowGap { get; set; }
        [Parameter] public string NoteRowGap { get; set; }
        [Parameter] public string DeskRowGap { get; set; }
        [Parameter] public string ElasRowGap { get; set; }

        [Parameter] public string Rows { get; set; }
        [Parameter] public string PhabRows { get; set; }
        [Parameter] public string TabpRows { get; set; }
        [Parameter] public string TablRows { get; set; }
        [Parameter] public string NoteRows { get; set; }
        [Parameter] public string DeskRows { get; set; }
        [Parameter] public string ElasRows { get; set; }

        [Parameter] public string VerticalAlignItems { get; set;}
        [Parameter] public string PhabVerticalAlignItems { get; set;}
        [Parameter] public string TabpVerticalAlignItems { get; set;}
        [Parameter] public string TablVerticalAlignItems { get; set;}
        [Parameter] public string NoteVerticalAlignItems { get; set;}
        [Parameter] public string DeskVerticalAlignItems { get; set;}
        [Parameter] public string ElasVerticalAlignItems { get; set;}

        [Parameter] public string TopGap { get; set;}
        [Parameter] public string PhabTopGap { get; set;}
        [Parameter] public string TabpTopGap { get; set;}
        [Parameter] public string TablTopGap { get; set;}
        [Parameter] public string NoteTopGap { get; set;}
        [Parameter] public string DeskTopGap { get; set;}
        [Parameter] public string ElasTopGap { get; set;}

        [Parameter] public string BottomGap { get; set;}
        [Parameter] public string PhabBottomGap { get; set;}
        [Parameter] public string TabpBottomGap { get; set;}
        [Parameter] public string TablBottomGap { get; set;}
        [Parameter] public string NoteBottomGap { get; set;}
        [Parameter] public string DeskBottomGap { get; set;}
        [Parameter] public string ElasBottomGap { get; set;}

        /// <summary>
        /// Holds "name: value;" pairs separated by spaces and is rebuilt on every parameter set.
        /// </summary>
        public string propertyStyles = "";

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Reset first because only the parameters supplied in this call are written. A
            // parameter the parent stops passing drops out of the style, even though the property
            // itself keeps its old value.
            propertyStyles = "";

            foreach (var c in parameters)
            {
                // Skips ChildContent, Id, null values and values whose text fails HasValue; every
                // other supplied parameter becomes a property.
                if (c.Name != "ChildContent" && c.Name != "Id" && c.Value != null && c.Value.ToString().HasValue())
                { 
                    // The regex splits the name into capitalised words, so TabpColGap gives Tabp,
                    // Col and Gap, and the name becomes --cs-tabp-col-gap.
                    IEnumerable<string> parts = Regex.Matches(c.Name, @"([A-Z][a-z]+)").Cast<Match>().Select(m => m.Value);

                    // Bool values become 1 or 0 and all other values use their ToString text. So
                    // ColCount "3" yields "--cs-col-count: 3; " and CollapseWhitespace true yields
                    // "--cs-collapse-whitespace: 1; ".
                    var css = "--cs-" + string.Join("-", parts).ToLower() + ": " + (c.Value.GetType() == typeof(bool) ? (((bool)c.Value)?"1":"0") : c.Value.ToString() ) + "; ";
                    propertyStyles += css;
                }
            }

            // Trim removes the space after the final semicolon. With no qualifying parameter the
            // string stays empty.
            propertyStyles = propertyStyles.Trim();

            // The style text is read straight from the ParameterView, so building it before this
            // call does not depend on the properties being assigned yet.
            await base.SetParametersAsync(parameters);
        }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
{
    // The style attribute carries the custom properties, and ChildContent sits directly inside
    // this div.
    __builder.OpenElement(0, "div");
    __builder.AddAttribute(1, "id", Id);
    __builder.AddAttribute(2, "css-grid", true);
    __builder.AddAttribute(3, "style", propertyStyles);
    __builder.AddAttribute(4, "class", CssClass);
    __builder.AddMarkupContent(5, "\r\n    ");
    __builder.AddContent(6, ChildContent);
    __builder.AddMarkupContent(7, "\r\n");
    __builder.CloseElement();
}
    }
}
