/*
 * Course statistics report that can be filtered by course category. On first render it fills the
 * listbox with the distinct course categories in sorted order, sets sorting by course name and
 * loads the data. Each category change passes the new filter to the board and reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;

using Garmerio.API.Models.Reports;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Garmerio.Shared.Services;
using Garmerio.API.Models.Content;
using Garmerio.Components.FormInput;


namespace Garmerio.Components.Reporting
{
    public partial class CsCourseStatisticsReport : CsReport
    {
        /// <summary>
        /// The first option has a null value, which CategoryChanged turns into an empty filter set.
        /// </summary>
        public List<ListboxOption> Categories = new() {
            new ListboxOption("All Categories", null)
        };
        protected CsListbox Category { get; set; }


        protected async Task CategoryChanged(object value)
        {
            // A null selection passes an empty filter set instead of a category filter.
            ReportBoard.UpdateFilters(value != null
                ? new() { { "category", value } }
                : new());

            await ReportBoard.LoadData();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                var response = await DataService.GetAsync(APIRouteService.UniqueValuesUrl(typeof(Course), "Category"), total: 99);

                // If the fetch fails, only the all-categories option remains, but the report still
                // loads.
                if (response.Status.Code == StatusCodes.Status200OK)
                    foreach (UniqueValue<string> v in ((EntityList<UniqueValue<string>>)response.Result).OrderBy(v => v.Value))
                        Categories.Add(new(v.Value));

                // The sort is set before LoadData so the first load can use it.
                ReportBoard.UpdateSort("course.Name", true);
                await ReportBoard.LoadData();
            }
        }

    }
}
