/*
 * Drives a signature report: changing either listbox pushes both choices to ReportBoard as
 * filters, then reloads its data. After the first render only, it sorts by article name and loads
 * once.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Reports;
using Garmerio.Components.FormInput;
using Halide;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garmerio.Components.Reporting
{
    public partial class CsSignatureReport : CsReport
    {
        public List<ListboxOption> Types = new()
        {
            new ListboxOption("Signed and Unsigned", "all"),
            new ListboxOption("Signed", "signed"),
            new ListboxOption("Unsigned", "unsigned"),
        };

        protected List<ListboxOption> PeriodValues = new()
        {
            new ListboxOption("Last 12 Months", "12months"),
            new ListboxOption("All Time", "all")
        };

        protected CsListbox Type { get; set; }
        protected CsListbox Period { get; set; }

        protected async Task OptionChanged(object value)
        {
            ReportBoard.UpdateFilters(new System.Collections.Generic.Dictionary<string, object> {
                { "type", Type != null && Type.Value != null ? Type.Value.ToString() : "all" },
                { "period", Period != null && Period.Value != null ? Period.Value.ToString() : "12months" }
            });

            await ReportBoard.LoadData();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                // Runs only on first render so re-renders don't reload; sorting before loading
                // makes the first fetch sorted.
                ReportBoard.UpdateSort("article.Name", true);
                await ReportBoard.LoadData();
            }
        }
    }
}
