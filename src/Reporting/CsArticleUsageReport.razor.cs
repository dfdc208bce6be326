/*
 * Lets the user choose a reporting period for the article usage report, passes the choice to the
 * report board as a "period" filter and reloads the board. The board also loads once, after the
 * component first renders.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Garmerio.API.Models.Reports;
using Garmerio.Components.FormInput;

namespace Garmerio.Components.Reporting
{
    public partial class CsArticleUsageReport : CsReport
    {
        protected List<ListboxOption> PeriodValues = new List<ListboxOption>()
        {
            new ListboxOption("All Time", "all"),
            new ListboxOption("Last 12 Months", "12months")
        };

        protected CsListbox Period { get; set; }

        protected async Task OptionChanged()
        {
            // The filter must be updated before LoadData so that the reload uses the new period.
            ReportBoard.UpdateFilters(new Dictionary<string, object>()
            {
                { "period", Period.Value.ToString() }
            });

            await ReportBoard.LoadData();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // Loads only on the first render, so later re-renders do not fetch again.
            if (firstRender)
            {
                await ReportBoard.LoadData();
            }
        }
    }
}
