/*
 * Gives the question efficacy report its first sort, an SQL expression for the share of incorrect
 * rows, then loads the board once.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Reports;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Halide;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Garmerio.Components.Reporting
{
    public partial class CsQuestionEfficacyReport : CsReport
    {
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                // For example, 3 correct of 4 rows gives 1.0 - 3/4 = 0.25; the float cast keeps
                // the division from truncating.
                ReportBoard.UpdateSort("1.0 - SUM(CAST(main.Correct as float)) / COUNT(*)", false);
                await ReportBoard.LoadData();
            }
        }
    }
}
