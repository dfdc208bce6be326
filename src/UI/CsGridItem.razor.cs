/*
 * Renders one grid cell as a div and turns every layout parameter it receives into a CSS custom
 * property on that div's inline style. SetParametersAsync walks the incoming ParameterView and
 * derives each property name from the parameter's name. It joins the declarations into
 * propertyStyles before the base call assigns the properties and triggers rendering.
 * BuildRenderTree then writes propertyStyles, Id, CssClass and ChildContent onto the div, so the
 * stylesheet decides what each variable does. SetCssClass lets code holding a reference to the
 * component swap the class and force a re-render.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using Halide;

namespace Garmerio.Components.UI
{
    public class CsGridItem : ComponentBase
    {

        #region parameters
        /// <summary>
        /// ChildContent and Id are the two parameters SetParametersAsync leaves out of the style
        /// string. ChildContent is placed inside the div, and Id becomes its id attribute.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public string Id { get; set; }
        /// <summary>
        /// CssClass is not excluded from the style string. Besides becoming the class attribute, a
        /// non-empty value also yields a --cs-css-class declaration in the style.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; }

        // align-items
        [Parameter]
        public string AlignItems { get; set; }
        /// <summary>
        /// Each group pairs an unprefixed parameter with six prefixed variants. Their values are
        /// never read directly here and reach the page only as custom properties named after the
        /// parameter, e.g. PhabAlignItems="center" becomes --cs-phab-align-items: center;. Renaming
        /// a parameter therefore renames the variable the stylesheet must match.
        /// </summary>
        [Parameter]
        public string PhabAlignItems { get; set; }
        [Parameter]
        public string TabpAlignItems { get; set; }
        [Parameter]
        public string TablAlignItems { get; set; }
        [Parameter]
        public string NoteAlignItems { get; set; }
        [Parameter]
        public string DeskAlignItems { get; set; }
        [Parameter]
        public string ElasAlignItems { get; set; }

        // grid-column
        [Parameter]
        public string Col { get; set; }
        [Parameter]
        public string PhabCol { get; set; }
        [Parameter]
        public string TabpCol { get; set; }
        [Parameter]
        public string TablCol { get; set; }
        [Parameter]
        public string NoteCol { get; set; }
        [Parameter]
        public string DeskCol { get; set; }
        [Parameter]
        public string ElasCol { get; set; }

        // grid-column-start
        [Parameter]
        public string ColStart { get; set; }
        [Parameter]
        public string PhabColStart { get; set; }
        [Parameter]
        public string TabpColStart { get; set; }
        [Parameter]
        public string TablColStart { get; set; }
        [Parameter]
        public string NoteColStart { get; set; }
        [Parameter]
        public string DeskColStart { get; set; }
        [Parameter]
        public string ElasColStart { get; set; }

        // grid-column-end
        [Parameter]
        public string ColEnd { get; set; }
        [Parameter]
        public string PhabColEnd { get; set; }
        [Parameter]
        public string TabpColEnd { get; set; }
        [Parameter]
        public string TablColEnd { get; set; }
        [Parameter]
        public string NoteColEnd { get; set; }
        [Parameter]
        public string DeskColEnd { get; set; }
        [Parameter]
        public string ElasColEnd { get; set; }

        // hide-below
        [Parameter]
        public string HideBelow { get; set; }
        /// <summary>
        /// In this group the qualifier comes last in the name, so HideBelowTabl produces
        /// --cs-hide-below-tabl. The other groups put it first, as in --cs-tabl-col.
        /// </summary>
        [Parameter]
        public string HideBelowPhab { get; set; }
        [Parameter]
        public string HideBelowTabp { get; set; }
        [Parameter]
        public string HideBelowTabl { get; set; }
        [Parameter]
        public string HideBelowNote { get; set; }
        [Parameter]
        public string HideBelowDesk { get; set; }
        [Parameter]
        public string HideBelowElas { get; set; }

        // hide-above
        [Parameter]
        public string HideZeroAndUp { get; set; }
        /// <summary>
        /// The hide-above names split into four words, e.g. HidePhabAndUp gives
        /// --cs-hide-phab-and-up. The group's unprefixed member, HideZeroAndUp, gives
        /// --cs-hide-zero-and-up.
        /// </summary>
        [Parameter]
        public string HidePhabAndUp { get; set; }
        [Parameter]
        public string HideTabpAndUp { get; set; }
        [Parameter]
        public string HideTablAndUp { get; set; }
        [Parameter]
        public string HideNoteAndUp { get; set; }
        [Parameter]
        public string HideDeskAndUp { get; set; }
        [Parameter]
        public string HideElasAndUp { get; set; }

        // horizontal-line
        [Parameter]
        public string HorizontalLine { get; set; }
        [Parameter]
        public string PhabHorizontalLine { get; set; }
        [Parameter]
        public string TabpHorizontalLine { get; set; }
        [Parameter]
        public string TablHorizontalLine { get; set; }
        [Parameter]
        public string NoteHorizontalLine { get; set; }
        [Parameter]
        public string DeskHorizontalLine { get; set; }
        [Parameter]
        public string ElasHorizontalLine { get; set; }

        // line-style
        [Parameter]
        public string LineStyle { get; set; }
        [Parameter]
        public string PhabLineStyle { get; set; }
        [Parameter]
        public string TabpLineStyle { get; set; }
        [Parameter]
        public string TablLineStyle { get; set; }
        [Parameter]
        public string NoteLineStyle { get; set; }
        [Parameter]
        public string DeskLineStyle { get; set; }
        [Parameter]
        public string ElasLineStyle { get; set; }

        // grid-row
        [Parameter]
        public string Row { get; set; }
        [Parameter]
        public string PhabRow { get; set; }
        [Parameter]
        public string TabpRow { get; set; }
        [Parameter]
        public string TablRow { get; set; }
        [Parameter]
        public string NoteRow { get; set; }
        [Parameter]
        public string DeskRow { get; set; }
        [Parameter]
        public string ElasRow { get; set; }

        // grid-row-start
        [Parameter]
        public string RowStart { get; set; }
        [Parameter]
        public string PhabRowStart { get; set; }
        [Parameter]
        public string TabpRowStart { get; set; }
        [Parameter]
        public string TablRowStart { get; set; }
        [Parameter]
        public string NoteRowStart { get; set; }
        [Parameter]
        public string DeskRowStart { get; set; }
        [Parameter]
        public string ElasRowStart { get; set; }

        // grid-row-end
        [Parameter]
        public string RowEnd { get; set; }
        [Parameter]
        public string PhabRowEnd { get; set; }
        [Parameter]
        public string TabpRowEnd { get; set; }
        [Parameter]
        public string TablRowEnd { get; set; }
        [Parameter]
        public string NoteRowEnd { get; set; }
        [Parameter]
        public string DeskRowEnd { get; set; }
        [Parameter]
        public string ElasRowEnd { get; set; }

        // vertical-align-items
        [Parameter]
        public string VerticalAlignItems { get; set; }
        [Parameter]
        public string PhabVerticalAlignItems { get; set; }
        [Parameter]
        public string TabpVerticalAlignItems { get; set; }
        [Parameter]
        public string TablVerticalAlignItems { get; set; }
        [Parameter]
        public string NoteVerticalAlignItems { get; set; }
        [Parameter]
        public string DeskVerticalAlignItems { get; set; }
        [Parameter]
        public string ElasVerticalAlignItems { get; set; }

        // vertical-line
        [Parameter]
        public string VerticalLine { get; set; }
        [Parameter]
        public string PhabVerticalLine { get; set; }
        [Parameter]
        public string TabpVerticalLine { get; set; }
        [Parameter]
        public string TablVerticalLine { get; set; }
        [Parameter]
        public string NoteVerticalLine { get; set; }
        [Parameter]
        public string DeskVerticalLine { get; set; }
        [Parameter]
        public string ElasVerticalLine { get; set; }

        // overflow
        [Parameter]
        public string Overflow { get; set; }
        [Parameter]
        public string PhabOverflow { get; set; }
        [Parameter]
        public string TabpOverflow { get; set; }
        [Parameter]
        public string TablOverflow { get; set; }
        [Parameter]
        public string NoteOverflow { get; set; }
        [Parameter]
        public string DeskOverflow { get; set; }
        [Parameter]
        public string ElasOverflow { get; set; }

        #endregion parameters

        /// <summary>
        /// Inline style text, rebuilt from scratch on every parameter pass. It holds zero or more
        /// "--cs-name: value;" declarations separated by single spaces, with no trailing space.
        /// </summary>
        public string propertyStyles = "";

        #region public methods
        /// <summary>
        /// Assigns the class outside the parameter flow and calls StateHasChanged so the div
        /// re-renders with it. propertyStyles is not rebuilt here, so any --cs-css-class
        /// declaration keeps its value from the last parameter pass. A later parameter pass that
        /// supplies CssClass replaces the value set here.
        /// </summary>
        public void SetCssClass(string cssClass)
        {
            CssClass = cssClass;
            StateHasChanged();
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Reset first so declarations from an earlier pass do not accumulate, including ones
            // for parameters the parent has since stopped supplying.
            propertyStyles = "";

            foreach (ParameterValue value in parameters)
            {
                // Skips ChildContent, Id and any parameter whose value is null, since the
                // null-conditional yields null, which is not == true. Other values are kept only
                // when HasValue reports true for their string form, and non-string values enter
                // through ToString.
                if (value.Name != "ChildContent" && value.Name != "Id" && value.Value?.ToString().HasValue() == true)
                {
                    // Splits the parameter name into capitalised words: each match is one
                    // uppercase letter followed by one or more lowercase letters, so PhabColStart
                    // yields Phab, Col and Start. Characters outside such runs, such as digits or
                    // a capital not followed by a lowercase letter, are dropped from the property
                    // name.
                    var propertyWords = Regex.Matches(value.Name, @"([A-Z][a-z]+)").Cast<Match>().Select(m => m.Value);
                    // Joins the words with hyphens, lowercases them and prefixes --cs-. With
                    // PhabColStart = "2" this gives "--cs-phab-col-start: 2; ", with the value
                    // inserted as it stands.
                    string propertyStyle = "--cs-" + string.Join("-", propertyWords).ToLower() + ": " + value.Value?.ToString() + "; ";
                    propertyStyles += propertyStyle;
                }
            }

            // Trim removes the space left after the final semicolon.
            propertyStyles = propertyStyles.Trim();

            // The style string is built from the ParameterView rather than from the properties, so
            // it is complete before this call. The call assigns the properties and then runs the
            // lifecycle and the render that reads propertyStyles.
            await base.SetParametersAsync(parameters);
            return;
        }
        #endregion public methods

        #region rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // A null Id leaves the id attribute out, as Blazor omits null-valued attributes.
            builder.AddAttribute(1, "id", Id);
            // A true boolean value renders as a bare css-grid-cell attribute with no value.
            builder.AddAttribute(2, "css-grid-cell", true);
            builder.AddAttribute(3, "style", propertyStyles);
            builder.AddAttribute(4, "class", CssClass);
            builder.AddMarkupContent(5, "\r\n    ");
            builder.AddContent(6, ChildContent);
            builder.AddMarkupContent(7, "\r\n");
            builder.CloseElement();
        }
        #endregion rendering
    }

}
