/*
 * Renders a TableUnit as an HTML table inside a styled div. BuildRenderTree first turns the unit's
 * colour, line-size and padding choices into CSS custom properties on that div. It then walks
 * TableRows in order, putting rows styled "heading" in thead, rows styled "footer" in tfoot, and
 * grouping each run of other rows into one tbody. BuildTableRow writes each row's markup and asks
 * HeadingOrFooterIsBelow whether the next row is a heading or footer, so those cells can drop
 * their bottom border. The whole table body reaches the render tree as one markup string rather
 * than as separate elements.
 */
using Garmerio.API.Models.Content;
using Garmerio.Shared.Services;
using Garmerio.Core.Models;
using Halide;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using Web = System.Web.HttpUtility;
using Net = System.Net.WebUtility;
using IO = System.IO;

using System;
using System.Text;
using System.Threading.Tasks;
using System.Linq;

using Tewr.Blazor.FileReader;

using Garmerio.API.Models;
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.ContentBlocks
{
    //=====================================================================================
    public class CsTableBlock : CsRenderComponent
    {
        #region Injected Services
        [Inject] protected IJSRuntime JS { get; set; }
        #endregion

        #region Parameters
        [Parameter] public TableUnit Content { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Finds the row with the same Id in TableRows and reports whether the row directly after
        /// it is styled "footer" or "heading". foundRow stays set for only one more pass, so only
        /// the immediate successor is tested. A last row gives false, and so does an Id that is not
        /// found. Example: for rows [body A, body B, footer C], B gives true and A gives false.
        /// </summary>
        private bool HeadingOrFooterIsBelow(TableRowUnit row)
        {
            bool foundRow = false;
            bool foundHeader = false;
            foreach (var r in Content.TableRows)
            {
                // This test comes before the Id test, so a match sets the flag for the following
                // row rather than for the matching row itself.
                if (foundRow == true)
                {
                    if (r.RowStyle == "footer" || r.RowStyle == "heading")
                    {
                        foundHeader = true;
                    }
                    foundRow = false;
                }
                if (r.Id == row.Id)
                {
                    foundRow = true;
                }
            }
            return foundHeader;
        }

        /// <summary>
        /// Builds one tr, writing each cell with cellTag (td by default, th for heading and footer
        /// rows). class, colspan and rowspan are written only when they apply, and spans of 1 or
        /// less are left out. CellContent is appended as-is, so it must already be markup.
        /// </summary>
        private StringBuilder BuildTableRow(TableRowUnit row, int rowNumber, string cellTag = "td")
        {
            string cellClass = "";
            StringBuilder tr = new StringBuilder();

            tr.Append("<tr>");
            foreach (var cell in row.RowCells)
            {
                // The result depends only on the row, so every cell in a row gets the same class.
                if (HeadingOrFooterIsBelow(row) == true)
                {
                    cellClass = "no-bottom-border";
                }
                // Example: a cell with ColSpan 2 and RowSpan 1, in a row followed by a footer,
                // gives <td class="no-bottom-border" colspan="2">.
                tr.Append($"<{cellTag}" +
                    $"{(cellClass.HasValue() ? $" class=\"{cellClass}\"" : "")}" +
                    $"{(cell.ColSpan > 1 ? $" colspan=\"{cell.ColSpan}\"" : "")}" +
                    $"{(cell.RowSpan > 1 ? $" rowspan=\"{cell.RowSpan}\"" : "")}" +
                    $">");
                tr.Append(cell.CellContent);
                tr.Append($"</{cellTag}>");
            }
            tr.Append("</tr>");
            return tr;
        }
        #endregion

        //=================================================================================

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            await Task.FromResult(0);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With no Content, nothing is rendered.
            if (Content == null)
            {
                return;
            }

            StringBuilder table = new StringBuilder();
            bool inBody = false;
            int rowNumber = 0;

            // Each colour name becomes a reference to a --cs-color-* theme variable, and the text
            // colours use the "-contrast" variant of the matching background. For example,
            // CellBackgroundColor "blue" yields var(--cs-color-blue) and
            // var(--cs-color-blue-contrast).
            string style =
                $"--cell-background-color: var(--cs-color-{Content.CellBackgroundColor});" +
                $"--cell-color: var(--cs-color-{Content.CellBackgroundColor}-contrast);" +
                $"--cell-border-color: var(--cs-color-{Content.LineColor});" +
                $"--heading-background-color: var(--cs-color-{Content.HeadingBackgroundColor});" +
                $"--heading-color: var(--cs-color-{Content.HeadingBackgroundColor}-contrast);" +
                $"--heading-border-color: var(--cs-color-{Content.HeadingLineColor});" +
                $"--footer-background-color: var(--cs-color-{Content.FooterBackgroundColor});" +
                $"--footer-color: var(--cs-color-{Content.FooterBackgroundColor}-contrast);" +
                $"--footer-border-color: var(--cs-color-{Content.FooterLineColor});" +
                "--border-size: ";

            // A LineSize that is unrecognised or null falls back to the thin width.
            style += (Content.LineSize switch
            {
                "none" => "0rem;",
                "thin" => "0.15rem;",
                "medium" => "0.25rem;",
                "thick" => "0.5rem;",
                _ => "0.15rem;"
            });

            style += "--cell-padding: ";

            // A CellPadding that is unrecognised or null falls back to the medium value, 1rem.
            style += (Content.CellPadding switch
            {
                "none" => "0rem;",
                "small" => "0.5rem;",
                "medium" => "1rem;",
                "large" => "1.5rem;",
                _ => "1rem;"
            });

            // inBody records whether a tbody is open. A heading or footer row closes it, and the
            // next ordinary row opens a new one, so body rows separated by a heading end up in
            // separate tbody sections. Every heading or footer row gets its own thead or tfoot.
            foreach (var row in Content.TableRows)
            {
                if (row.RowStyle == "heading")
                {
                    if (inBody)
                    {
                        inBody = false;
                        table.Append("</tbody>");
                    }
                    table.Append("<thead>" + BuildTableRow(row, rowNumber, "th")?.ToString() + "</thead>");
                }
                else if (row.RowStyle == "footer")
                {
                    if (inBody)
                    {
                        inBody = false;
                        table.Append("</tbody>");
                    }
                    table.Append("<tfoot>" + BuildTableRow(row, rowNumber, "th")?.ToString() + "</tfoot>");
                }
                else if (inBody == false)
                {
                    inBody = true;
                    table.Append("<tbody>" + BuildTableRow(row, rowNumber)?.ToString());
                }
                else
                {
                    table.Append(BuildTableRow(row, rowNumber));
                }
                rowNumber++;
            }

            // Closes a tbody that trailing body rows left open.
            if (inBody)
            {
                table.Append("</tbody>");
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-table-block", true);
            // The custom properties on this div are inherited by the table and its cells.
            builder.AddAttribute(2, "style", style);
            builder.OpenElement(3, "table");
            // Casting to MarkupString makes Blazor emit the built string as HTML elements instead
            // of escaped text.
            builder.AddContent(4, (MarkupString)table.ToString());
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
