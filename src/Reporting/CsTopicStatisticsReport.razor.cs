/*
 * Code-behind for a topic statistics report that lets the user choose a period and reloads the
 * inherited ReportBoard whenever the filter or the first render calls for it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garmerio.Components.FormInput;
using Garmerio.Core.Models;
using Garmerio.API.Models.Reports;
using Microsoft.AspNetCore.Components;
using Halide;

namespace Garmerio.Components.Reporting
{
    public partial class CsTopicStatisticsReport : CsReport
    {
        /// <summary>
        /// The second value of each option is the string sent to ReportBoard as the "period"
        /// filter.
        /// </summary>
        protected List<ListboxOption> PeriodValues = new ()
        {
            new ListboxOption("Last 12 Months", "12months"),
            new ListboxOption("All Time", "all")
        };

        protected CsListbox Period { get; set; }

        #region " Event Handlers "
            protected async Task OptionChanged(object value)
            {
                // A null selection falls back to "12months", the first option.
                ReportBoard.UpdateFilters(new Dictionary<string, object> { {"period", (Period.Value!=null)?Period.Value.ToString():"12months" } } );
                await ReportBoard.LoadData();

            }

            protected async override Task OnAfterRenderAsync(bool firstRender)
            {
                await base.OnAfterRenderAsync(firstRender);

                // Sorting by topic name and loading happen only once, so later re-renders do not
                // reload the data.
                if (firstRender)
                {
                    ReportBoard.UpdateSort("topic.Name", true);
                    await ReportBoard.LoadData();

                }
            }

        #endregion
    }
}
