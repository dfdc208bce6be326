/*
 * Renders a CSS grid container whose layout settings arrive as string parameters and reach the
 * stylesheet as CSS custom properties in the element's inline style. Each setting has a base form
 * and prefixed variants such as Phab, Tabp, Tabl, Note, Desk and Elas. SetParametersAsync converts
 * each passed parameter name into a --sf- property name before the base class assigns the
 * properties. BuildRenderTree then writes out the accumulated string, and the values are copied as
 * text without being checked.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fynydd.Halide;

namespace Garmerio.Components.UI
{
    public class SfGridComponent : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; } = null!;

        /// <summary>
        /// Excluded from the custom properties by name and rendered as the element id.
        /// </summary>
        [Parameter]
        public string? Id { get; set; }

        /// <summary>
        /// Not excluded in SetParametersAsync, so a passed CssClass also emits --sf-css-class with
        /// the same text, besides setting the class attribute.
        /// </summary>
        [Parameter]
        public string? CssClass { get; set; }

        /// <summary>
        /// Becomes --sf-align-items; each prefixed variant below inserts its prefix, e.g.
        /// PhabAlignItems becomes --sf-phab-align-items.
        /// </summary>
        [Parameter]
        public string? AlignItems { get; set; }

        [Parameter]
        public string? PhabAlignItems { get; set; }

        [Parameter]
        public string? TabpAlignItems { get; set; }

        [Parameter]
        public string? TablAlignItems { get; set; }

        [Parameter]
        public string? NoteAlignItems { get; set; }

        [Parameter]
        public string? DeskAlignItems { get; set; }

        [Parameter]
        public string? ElasAlignItems { get; set; }

        /// <summary>
        /// Becomes --sf-auto-columns, and TabpAutoColumns becomes --sf-tabp-auto-columns.
        /// </summary>
        [Parameter]
        public string? AutoColumns { get; set; }

        [Parameter]
        public string? PhabAutoColumns { get; set; }

        [Parameter]
        public string? TabpAutoColumns { get; set; }

        [Parameter]
        public string? TablAutoColumns { get; set; }

        [Parameter]
        public string? NoteAutoColumns { get; set; }

        [Parameter]
        public string? DeskAutoColumns { get; set; }

        [Parameter]
        public string? ElasAutoColumns { get; set; }

        /// <summary>
        /// Becomes --sf-auto-rows.
        /// </summary>
        [Parameter]
        public string? AutoRows { get; set; }

        [Parameter]
        public string? PhabAutoRows { get; set; }

        [Parameter]
        public string? TabpAutoRows { get; set; }

        [Parameter]
        public string? TablAutoRows { get; set; }

        [Parameter]
        public string? NoteAutoRows { get; set; }

        [Parameter]
        public string? DeskAutoRows { get; set; }

        [Parameter]
        public string? ElasAutoRows { get; set; }

        /// <summary>
        /// Becomes --sf-col-count; the value is copied as text, so "3" yields --sf-col-count: 3;
        /// </summary>
        [Parameter]
        public string? ColCount { get; set; }

        [Parameter]
        public string? PhabColCount { get; set; }

        [Parameter]
        public string? TabpColCount { get; set; }

        [Parameter]
        public string? TablColCount { get; set; }

        [Parameter]
        public string? NoteColCount { get; set; }

        [Parameter]
        public string? DeskColCount { get; set; }

        [Parameter]
        public string? ElasColCount { get; set; }

        /// <summary>
        /// Becomes --sf-col-gap, e.g. DeskColGap 2rem yields --sf-desk-col-gap: 2rem;
        /// </summary>
        [Parameter]
        public string? ColGap { get; set; }

        [Parameter]
        public string? PhabColGap { get; set; }

        [Parameter]
        public string? TabpColGap { get; set; }

        [Parameter]
        public string? TablColGap { get; set; }

        [Parameter]
        public string? NoteColGap { get; set; }

        [Parameter]
        public string? DeskColGap { get; set; }

        [Parameter]
        public string? ElasColGap { get; set; }

        /// <summary>
        /// Becomes --sf-cols.
        /// </summary>
        [Parameter]
        public string? Cols { get; set; }

        [Parameter]
        public string? PhabCols { get; set; }

        [Parameter]
        public string? TabpCols { get; set; }

        [Parameter]
        public string? TablCols { get; set; }

        [Parameter]
        public string? NoteCols { get; set; }

        [Parameter]
        public string? DeskCols { get; set; }

        [Parameter]
        public string? ElasCols { get; set; }

        /// <summary>
        /// Becomes --sf-flow.
        /// </summary>
        [Parameter]
        public string? Flow { get; set; }

        [Parameter]
        public string? PhabFlow { get; set; }

        [Parameter]
        public string? TabpFlow { get; set; }

        [Parameter]
        public string? TablFlow { get; set; }

        [Parameter]
        public string? NoteFlow { get; set; }

        [Parameter]
        public string? DeskFlow { get; set; }

        [Parameter]
        public string? ElasFlow { get; set; }

        /// <summary>
        /// Becomes --sf-line-style.
        /// </summary>
        [Parameter]
        public string? LineStyle { get; set; }

        [Parameter]
        public string? PhabLineStyle { get; set; }

        [Parameter]
        public string? TabpLineStyle { get; set; }

        [Parameter]
        public string? TablLineStyle { get; set; }

        [Parameter]
        public string? NoteLineStyle { get; set; }

        [Parameter]
        public string? DeskLineStyle { get; set; }

        [Parameter]
        public string? ElasLineStyle { get; set; }

        /// <summary>
        /// Becomes --sf-row-gap.
        /// </summary>
        [Parameter]
        public string? RowGap { get; set; }

        [Parameter]
        public string? PhabRowGap { get; set; }

        [Parameter]
        public string? TabpRowGap { get; set; }

        [Parameter]
        public string? TablRowGap { get; set; }

        [Parameter]
        public string? NoteRowGap { get; set; }

        [Parameter]
        public string? DeskRowGap { get; set; }

        [Parameter]
        public string? ElasRowGap { get; set; }

        /// <summary>
        /// Becomes --sf-rows.
        /// </summary>
        [Parameter]
        public string? Rows { get; set; }

        [Parameter]
        public string? PhabRows { get; set; }

        [Parameter]
        public string? TabpRows { get; set; }

        [Parameter]
        public string? TablRows { get; set; }

        [Parameter]
        public string? NoteRows { get; set; }

        [Parameter]
        public string? DeskRows { get; set; }

        [Parameter]
        public string? ElasRows { get; set; }

        /// <summary>
        /// Three capitalised words, so this becomes --sf-vertical-align-items, and
        /// ElasVerticalAlignItems becomes --sf-elas-vertical-align-items.
        /// </summary>
        [Parameter]
        public string? VerticalAlignItems { get; set; }

        [Parameter]
        public string? PhabVerticalAlignItems { get; set; }

        [Parameter]
        public string? TabpVerticalAlignItems { get; set; }

        [Parameter]
        public string? TablVerticalAlignItems { get; set; }

        [Parameter]
        public string? NoteVerticalAlignItems { get; set; }

        [Parameter]
        public string? DeskVerticalAlignItems { get; set; }

        [Parameter]
        public string? ElasVerticalAlignItems { get; set; }

        /// <summary>
        /// Becomes --sf-top-gap.
        /// </summary>
        [Parameter]
        public string? TopGap { get; set; }

        [Parameter]
        public string? PhabTopGap { get; set; }

        [Parameter]
        public string? TabpTopGap { get; set; }

        [Parameter]
        public string? TablTopGap { get; set; }

        [Parameter]
        public string? NoteTopGap { get; set; }

        [Parameter]
        public string? DeskTopGap { get; set; }

        [Parameter]
        public string? ElasTopGap { get; set; }

        /// <summary>
        /// Becomes --sf-bottom-gap.
        /// </summary>
        [Parameter]
        public string? BottomGap { get; set; }

        [Parameter]
        public string? PhabBottomGap { get; set; }

        [Parameter]
        public string? TabpBottomGap { get; set; }

        [Parameter]
        public string? TablBottomGap { get; set; }

        [Parameter]
        public string? NoteBottomGap { get; set; }

        [Parameter]
        public string? DeskBottomGap { get; set; }

        [Parameter]
        public string? ElasBottomGap { get; set; }

        /// <summary>
        /// Public and rebuilt on every parameter set; after trimming it holds the whole inline
        /// style, e.g. "--sf-cols: 2; --sf-row-gap: 1rem;".
        /// </summary>
        public string propertyStyles = "";

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Cleared so that parameters the parent no longer passes drop out of the style.
            propertyStyles = "";

            foreach (var parameter in parameters)
            {
                // Only parameters the parent actually passes are enumerated; ChildContent, Id,
                // null values and values whose text fails HasValue are skipped.
                if (parameter.Name != nameof(ChildContent) && parameter.Name != "Id" && parameter.Value != null && parameter.Value.ToString().HasValue())
                {
                    // The regex keeps runs of one capital followed by lowercase letters, so
                    // TablAutoRows splits into Tabl, Auto, Rows and becomes --sf-tabl-auto-rows;
                    // characters outside such runs are dropped from the name.
                    var parameterName = Regex.Matches(parameter.Name, "([A-Z][a-z]+)").Cast<Match>().Select(m => m.Value);
                    var propertyName = "--sf-" + string.Join("-", parameterName).ToLower();
                    // Written verbatim, with no escaping or unit handling.
                    var propertyValue = parameter.Value?.ToString();
                    var propertyStyle = propertyName + ": " + propertyValue + "; ";
                    propertyStyles += propertyStyle;
                }
            }

            // Removes the space after the final semicolon.
            propertyStyles = propertyStyles.Trim();

            // The properties are assigned only after the style string has been built from the raw
            // ParameterView.
            await base.SetParametersAsync(parameters);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", Id);
            builder.AddAttribute(2, "css-grid", true);
            // Carries the custom properties, while css-grid is set as a bare marker attribute.
            builder.AddAttribute(3, "style", propertyStyles);
            builder.AddAttribute(4, "class", CssClass);
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }
}
