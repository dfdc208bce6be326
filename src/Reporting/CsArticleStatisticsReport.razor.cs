/*
 * Drives an article statistics report in which category and period listboxes become filters on
 * ReportBoard and trigger a reload. On first render it fills the category list from the distinct
 * article categories returned by the API. It then sets the sort to article name and loads the
 * first data set.
 */
using Garmerio.API.Models.Communications;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.API.Models.Reports;
using Garmerio.API.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Garmerio.Components.Reporting
{
    public partial class CsArticleStatisticsReport : CsReport
    {
        protected CsListbox Category { get; set; }
        protected CsListbox Period { get; set; }
        protected async Task OptionChanged(object value)
        {
            // Period falls back to "12months" when nothing is selected, while a null category is
            // passed through unchanged.
            ReportBoard.UpdateFilters(new Dictionary<string, object>()
            {
                { "category", Category.Value?.ToString() },
                {"period", Period.Value != null ? Period.Value.ToString() : "12months" }
            });
            await ReportBoard.LoadData();
        }
        /// <summary>
        /// The first entry has a null value, so choosing it sends a null category filter.
        /// </summary>
        public List<ListboxOption> Categories = new List<ListboxOption>()
        { new ListboxOption("All Categories", null) };
        protected List<ListboxOption> PeriodValues = new List<ListboxOption>()
        {
            new ListboxOption("Last 12 Months", "12months"),
            new ListboxOption("All Time", "all")
        };
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Guarded so categories are appended only once, not on every later render.
            if (firstRender)
            {
                var unique = await DataService.GetAsync(APIRouteService.UniqueValuesUrl(typeof(Article), nameof(Article.Category)));
                // On any non-200 status the list keeps only "All Categories", but the report still
                // loads.
                if (unique.Status.Code == 200)
                    foreach (var value in ((EntityList<UniqueValue<string>>)unique.Result).OrderBy(v => v.Value))
                        Categories.Add(new ListboxOption(value.Value));

                // Set before LoadData so the first fetch is already sorted by article name.
                ReportBoard.UpdateSort("article.Name", true);
                await ReportBoard.LoadData();
            }
        }
    }
}
