/*
 * Turns the two listbox choices, grouping and period, into filter and sort settings on the
 * inherited ReportBoard, then reloads its data. The first render sets the person sort and loads
 * once, and each OptionChanged call then pushes both filters, picks a sort and reloads.
 */
using Garmerio.API.Models.Reports;
using Microsoft.AspNetCore.Components;
using Garmerio.Components.FormInput;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garmerio.Components.UI;
using System;


namespace Garmerio.Components.Reporting
{
    public partial class CsLearningReport : CsReport
    {
        /// <summary>
        /// "person" is also the fallback when no group is selected.
        /// </summary>
        protected List<ListboxOption> GroupValues = new()
        {
            { new ListboxOption("By Person", "person") },
            { new ListboxOption("By Team", "team") }
        };

        /// <summary>
        /// With no selection, the period filter falls back to "12months".
        /// </summary>
        protected List<ListboxOption> PeriodValues = new()
        {
            { new ListboxOption("Last 12 Months", "12months") },
            { new ListboxOption("All Time", "all") }
        };

        protected CsListbox Group { get; set; }
        protected CsListbox Period { get; set; }

        protected async Task OptionChanged()
        {
            // Both keys are always sent, so an unset listbox still yields a concrete value.
            ReportBoard.UpdateFilters(new()
            {
                { "group", Group.Value != null ? Group.Value.ToString() : "person"  },
                { "period", Period.Value != null ? Period.Value.ToString() : "12months"  }
            });


            // A null group counts as "person" and sorts by member.LastName; any other value, such
            // as "team", sorts by role.Name.
            if (Group.Value == null ||
            Group.Value.ToString() == "person")
            {
                ReportBoard.UpdateSort("member.LastName");
            }
            else
            {
                ReportBoard.UpdateSort("role.Name");
            }

            // The reload comes after the filters and sort are set, so it uses both.
            await ReportBoard.LoadData();
        }


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Later renders skip this block, so only the first one triggers the initial load, and
            // it sends no filters.
            if (firstRender)
            {
                ReportBoard.UpdateSort("member.LastName");
                await ReportBoard.LoadData();
            }
        }
    }
}
