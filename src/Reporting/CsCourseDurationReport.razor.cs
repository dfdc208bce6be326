/*
 * Fills a category dropdown with the distinct course categories, sorted alphabetically, after the
 * first render, then sets the sort to course name and loads the report. Choosing a category
 * updates the report board's filters and reloads its data.
 */
using Garmerio.Components.FormInput;
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.API.Models.Response;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Garmerio.API.Models.Reports;
using System.Linq;

namespace Garmerio.Components.Reporting
{
    public partial class CsCourseDurationReport : CsReport
    {
        /// <summary>
        /// The null-valued first entry stands for no filter, and fetched categories are appended
        /// after it.
        /// </summary>
        public List<ListboxOption> Categories = new()
        {
            new ListboxOption("All Categories", null)
        };

        protected CsListbox Category { get; set; }

        protected async Task CategoryChanged(object value)
        {
            // A null selection passes an empty filter set, which clears the category filter before
            // the reload.
            ReportBoard.UpdateFilters(value != null ? new()
            {
                {"category", value}
            } : new());

            await ReportBoard.LoadData();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if(firstRender)
            {
                var staticResponse = await DataService.GetAsync(APIRouteService.UniqueValuesUrl(typeof(Course), nameof(Course.Category)));

                // On any other status the list keeps only "All Categories", but the report still
                // loads.
                if(staticResponse.Status.Code == 200)
                {
                    foreach(var category in ((EntityList<UniqueValue<string>>)staticResponse.Result).OrderBy(v => v.Value))
                    {
                        Categories.Add(new ListboxOption(category.Value));
                    }
                }

                // The sort is set before the first load so the initial data arrives ordered.
                ReportBoard.UpdateSort("course.Name");

                await ReportBoard.LoadData();
            }
        }
    }
}
