/*
 * Sets up a discussion statistics report on the shared ReportBoard. On first render it sorts by
 * post name and loads data; changing the period listbox then replaces the period filter and
 * reloads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garmerio.API.Models;
using Garmerio.API.Models.Reports;
using Garmerio.Components.FormInput;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;

using Halide;

namespace Garmerio.Components.Reporting
{
    public partial class CsDiscussionStatisticsReport : CsReport
    {
        protected CsListbox Period { get; set; }

        protected List<ListboxOption> PeriodValues = new List<ListboxOption>
        {
            new ListboxOption( "Last 12 Months", "12months" ),
            new ListboxOption( "All Time", "all" )
        };

        protected async Task OptionChanged( object value )
        {
            // With no listbox selection, the filter falls back to "12months", the same value as
            // the "Last 12 Months" option.
            ReportBoard.UpdateFilters( new Dictionary<string, object>{{ "period", Period.Value != null ? Period.Value.ToString() : "12months" }} );
            await ReportBoard.LoadData();
        }


        protected override async Task OnAfterRenderAsync( bool firstRender )
        {
            await base.OnAfterRenderAsync( firstRender );

            // Only the first render sets the sort and loads data, so later re-renders don't
            // reload.
            if( firstRender )
            {
                ReportBoard.UpdateSort( "post.Name", true );
                await ReportBoard.LoadData();
            }
        }
    }
}
