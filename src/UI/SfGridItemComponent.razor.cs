/*
 * Renders one grid cell as a div and turns almost every layout parameter into a CSS custom
 * property on that div's inline style. SetParametersAsync runs on each parameter update and
 * rebuilds propertyStyles directly from the incoming ParameterView, before the base class assigns
 * the properties. BuildRenderTree then writes that string as the style attribute, alongside id,
 * class and a css-grid-cell marker attribute. The component's own code never reads the many string
 * parameters; their only effect is the variable each one produces, which stylesheets can then use.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Fynydd.Halide;
using System.Linq;

namespace Garmerio.Components.UI
{
    public class SfGridItemComponent : ComponentBase
    {
        /// <summary>
        /// Rendered inside the div. Together with Id, it is the only parameter kept out of the
        /// generated style variables.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter] public string Id { get; set; }

        [Parameter] public string CssClass { get; set; }

        /// <summary>
        /// Each group holds a base name plus six prefixed forms, and the prefix becomes the first
        /// segment of the variable name. For example, AlignItems yields --sf-align-items and
        /// TabpAlignItems yields --sf-tabp-align-items.
        /// </summary>
        [Parameter] public string AlignItems { get; set; }
        [Parameter] public string PhabAlignItems { get; set; }
        [Parameter] public string TabpAlignItems { get; set; }
        [Parameter] public string TablAlignItems { get; set; }
        [Parameter] public string NoteAlignItems { get; set; }
        [Parameter] public string DeskAlignItems { get; set; }
        [Parameter] public string ElasAlignItems { get; set; }

        [Parameter] public string Col { get; set; }
        [Parameter] public string PhabCol { get; set; }
        [Parameter] public string TabpCol { get; set; }
        [Parameter] public string TablCol { get; set; }
        [Parameter] public string NoteCol { get; set; }
        [Parameter] public string DeskCol { get; set; }
        [Parameter] public string ElasCol { get; set; }

        [Parameter] public string ColStart { get; set; }
        [Parameter] public string PhabColStart { get; set; }
        [Parameter] public string TabpColStart { get; set; }
        [Parameter] public string TablColStart { get; set; }
        [Parameter] public string NoteColStart { get; set; }
        [Parameter] public string DeskColStart { get; set; }
        [Parameter] public string ElasColStart { get; set; }

        [Parameter] public string ColEnd { get; set; }
        [Parameter] public string PhabColEnd { get; set; }
        [Parameter] public string TabpColEnd { get; set; }
        [Parameter] public string TablColEnd { get; set; }
        [Parameter] public string NoteColEnd { get; set; }
        [Parameter] public string DeskColEnd { get; set; }
        [Parameter] public string ElasColEnd { get; set; }

        /// <summary>
        /// In this group the prefix word comes after HideBelow, so the segments follow the name's
        /// order: HideBelowPhab becomes --sf-hide-below-phab.
        /// </summary>
        [Parameter] public string HideBelow { get; set; }
        [Parameter] public string HideBelowPhab { get; set; }
        [Parameter] public string HideBelowTabp { get; set; }
        [Parameter] public string HideBelowTabl { get; set; }
        [Parameter] public string HideBelowNote { get; set; }
        [Parameter] public string HideBelowDesk { get; set; }
        [Parameter] public string HideBelowElas { get; set; }

        /// <summary>
        /// HideZeroAndUp splits into four words, giving --sf-hide-zero-and-up.
        /// </summary>
        [Parameter] public string HideZeroAndUp { get; set; }
        [Parameter] public string HidePhabAndUp { get; set; }
        [Parameter] public string HideTabpAndUp { get; set; }
        [Parameter] public string HideTablAndUp { get; set; }
        [Parameter] public string HideNoteAndUp { get; set; }
        [Parameter] public string HideDeskAndUp { get; set; }
        [Parameter] public string HideElasAndUp { get; set; }

        [Parameter] public string HorizontalLine { get; set; }
        [Parameter] public string PhabHorizontalLine { get; set; }
        [Parameter] public string TabpHorizontalLine { get; set; }
        [Parameter] public string TablHorizontalLine { get; set; }
        [Parameter] public string NoteHorizontalLine { get; set; }
        [Parameter] public string DeskHorizontalLine { get; set; }
        [Parameter] public string ElasHorizontalLine { get; set; }

        [Parameter] public string LineStyle { get; set; }
        [Parameter] public string PhabLineStyle { get; set; }
        [Parameter] public string TabpLineStyle { get; set; }
        [Parameter] public string TablLineStyle { get; set; }
        [Parameter] public string NoteLineStyle { get; set; }
        [Parameter] public string DeskLineStyle { get; set; }
        [Parameter] public string ElasLineStyle { get; set; }

        [Parameter] public string Row { get; set; }
        [Parameter] public string PhabRow { get; set; }
        [Parameter] public string TabpRow { get; set; }
        [Parameter] public string TablRow { get; set; }
        [Parameter] public string NoteRow { get; set; }
        [Parameter] public string DeskRow { get; set; }
        [Parameter] public string ElasRow { get; set; }

        [Parameter] public string RowStart { get; set; }
        [Parameter] public string PhabRowStart { get; set; }
        [Parameter] public string TabpRowStart { get; set; }
        [Parameter] public string TablRowStart { get; set; }
        [Parameter] public string NoteRowStart { get; set; }
        [Parameter] public string DeskRowStart { get; set; }
        [Parameter] public string ElasRowStart { get; set; }

        [Parameter] public string RowEnd { get; set; }
        [Parameter] public string PhabRowEnd { get; set; }
        [Parameter] public string TabpRowEnd { get; set; }
        [Parameter] public string TablRowEnd { get; set; }
        [Parameter] public string NoteRowEnd { get; set; }
        [Parameter] public string DeskRowEnd { get; set; }
        [Parameter] public string ElasRowEnd { get; set; }

        [Parameter] public string VerticalAlignItems { get; set; }
        [Parameter] public string PhabVerticalAlignItems { get; set; }
        [Parameter] public string TabpVerticalAlignItems { get; set; }
        [Parameter] public string TablVerticalAlignItems { get; set; }
        [Parameter] public string NoteVerticalAlignItems { get; set; }
        [Parameter] public string DeskVerticalAlignItems { get; set; }
        [Parameter] public string ElasVerticalAlignItems { get; set; }

        [Parameter] public string VerticalLine { get; set; }
        [Parameter] public string PhabVerticalLine { get; set; }
        [Parameter] public string TabpVerticalLine { get; set; }
        [Parameter] public string TablVerticalLine { get; set; }
        [Parameter] public string NoteVerticalLine { get; set; }
        [Parameter] public string DeskVerticalLine { get; set; }
        [Parameter] public string ElasVerticalLine { get; set; }

        [Parameter] public string Overflow { get; set; }
        [Parameter] public string PhabOverflow { get; set; }
        [Parameter] public string TabpOverflow { get; set; }
        [Parameter] public string TablOverflow { get; set; }
        [Parameter] public string NoteOverflow { get; set; }
        [Parameter] public string DeskOverflow { get; set; }
        [Parameter] public string ElasOverflow { get; set; }

        /// <summary>
        /// Holds the generated declarations. It is replaced in full on every SetParametersAsync
        /// call, and BuildRenderTree reads it as the style attribute.
        /// </summary>
        public string propertyStyles = "";

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Starting empty means a parameter left out of this update adds nothing, instead of a
            // value from an earlier update lingering in the style.
            propertyStyles = "";

            foreach (var parameter in parameters)
            {
                // Every other parameter, including CssClass, becomes a variable when its text
                // passes Strings.HasValue. The ?. operator turns a null value into a null string
                // before that check.
                if (parameter.Name != "ChildContent" && parameter.Name != "Id" && Strings.HasValue(parameter.Value?.ToString()))
                {
                    // Splits the name into words that each start with one capital followed by
                    // lowercase letters. For TablColStart the matches are Tabl, Col and Start. A
                    // capital or digit not followed by a lowercase letter does not appear in any
                    // match.
                    var usingProp = Regex.Matches(parameter.Name, "([A-Z][a-z]+)").Cast<Match>().Select(m => m.Value);
                    // Joins and lowercases the words, then appends the raw value. For example,
                    // TablColStart set to 2 becomes "--sf-tabl-col-start: 2; ".
                    var newStyle = "--sf-" + string.Join("-", usingProp).ToLower() + ": " + parameter.Value + "; ";
                    propertyStyles += newStyle;
                }
            }

            // Removes the space left after the last semicolon. With no qualifying parameters, the
            // result is an empty string.
            propertyStyles = propertyStyles.Trim();
            // Comes after the loop, so the base class assigns the properties and triggers the
            // render only once propertyStyles is ready.
            await base.SetParametersAsync(parameters);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Id goes straight onto the element rather than into the style.
            builder.AddAttribute(1, "id", Id);
            builder.AddAttribute(2, "css-grid-cell", true);
            // The full declaration list built in SetParametersAsync, for example "--sf-col: 6;
            // --sf-desk-col: 4;".
            builder.AddAttribute(3, "style", propertyStyles);
            builder.AddAttribute(4, "class", CssClass);
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }

    }
}
