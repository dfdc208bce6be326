/*
 * Lets the people usage report be filtered by period: OptionChanged puts the listbox's value into
 * the board's filters under "period" and reloads, and the board loads once after the first render.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Halide;
using System.Collections.Generic;
using Garmerio.Components.UI;
using Garmerio.Components.FormInput;
using Garmerio.API.Models.Reports;

namespace Garmerio.Components.Reporting
{
    public partial class CsPeopleUsageReport : CsReport
    {
        protected CsListbox Period { get; set; }
        protected List<ListboxOption> PeriodValues = new List<ListboxOption> { 
            new ListboxOption("All Time", "all"), 
            new ListboxOption("Last 12 Months", "12months")
        };

        protected async Task OptionChanged()
        {
            ReportBoard.UpdateFilters(new Dictionary<string, object> { { "period", Period.Value.ToString() } });
            // The filters are updated before LoadData, so the reload uses the new period.
            await ReportBoard.LoadData();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                await ReportBoard.LoadData();
            }
        }
    }
}
