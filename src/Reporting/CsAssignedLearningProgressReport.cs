/*
 * Renders an assigned-learning progress report as a CsReportBoard. The board's filter listbox
 * picks courses, articles or collections, and its results are a five-column grid of pie charts,
 * one per record. On first render the board is asked to load data. After that, each listbox change
 * stores the chosen value under the "filter" key through UpdateFilters and reloads. The board is
 * reached through ReportBoard, which the reference capture in BuildRenderTree sets. BuildResults
 * is handed to the board as a template and receives the loaded records as plain objects.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Reports;
using Halide;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Components.Charts;
using System.Linq;

namespace Garmerio.Components.Reporting
{
    public class CsAssignedLearningProgressReport : CsReport
    {
        // COMPONENT REFERENCES
        protected CsListbox Filter { get; set; }

        protected async Task FilterChanged(object value)
        {
            // The callback's value is the selected option's value ("course", "article" or
            // "collection"), and it is stored as it arrives, without converting it to a string.
            ReportBoard.UpdateFilters(new Dictionary<string, object>() { { "filter", value } });

            await ReportBoard.LoadData(null, null, false, null);
        }
        
        // ON EVENT
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                // Blazor fills component reference captures before OnAfterRenderAsync runs, so
                // ReportBoard is already assigned here; later renders skip this load and rely on
                // FilterChanged instead.
                await ReportBoard.LoadData(null, null, false, null);
            }
        }

        // RENDERING
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The listbox labels use the content-type names returned by StateService, so they
            // follow whatever display names it holds.
            var courseName = StateService.GetContentName(typeof(Course), false);
            var articleName = StateService.GetContentName(typeof(Article), false);
            var collectionName = StateService.GetContentName(typeof(Collection), false);

            var filterTemplate = new RenderFragment(filterBuilder =>
            {
                filterBuilder.OpenComponent<CsListbox>(0);
                filterBuilder.AddAttribute(1, "IncludeEmptySelection", false);
                filterBuilder.AddAttribute(2, "MobileUseFullWidth", true);
                // Each label is the content name pluralized with a count of 0, while the value is
                // a fixed lowercase key; the key is what FilterChanged forwards.
                // IncludeEmptySelection is false, so no blank option is offered.
                filterBuilder.AddAttribute(3, "Options", new List<ListboxOption>()
                {
                    new ListboxOption(Strings.PluralizeNoun(courseName, 0), "course"),
                    new ListboxOption(Strings.PluralizeNoun(articleName, 0), "article"),
                    new ListboxOption(Strings.PluralizeNoun(collectionName, 0), "collection")
                });
                filterBuilder.AddAttribute(4, "ChangeEvent", EventCallback.Factory.Create<object>(this, FilterChanged));
                filterBuilder.AddComponentReferenceCapture(5, component => Filter = (CsListbox)component);
                filterBuilder.CloseComponent();
            });

            // Sequence numbers in the outer builder and in each template lambda are counted
            // separately, because every RenderFragment writes to its own builder; that is why each
            // lambda restarts at 0.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-assigned-learning-progress-report", true);
            builder.OpenComponent<CsReportBoard>(2);
            builder.AddAttribute(3, "ReportType", typeof(AssignedLearningProgressReport));
            builder.AddAttribute(4, "LastRefresh", LastRefresh);
            // A refresh click raises ReportRefreshed with the report model type as its argument.
            builder.AddAttribute(5, "RefreshClicked", EventCallback.Factory.Create(this, () => ReportRefreshed.InvokeAsync(typeof(AssignedLearningProgressReport))));
            builder.AddAttribute(6, "Roles", Roles);
            builder.AddAttribute(7, "RoleList", RoleList);
            builder.AddAttribute(8, "PageSize", 10);
            builder.AddAttribute(9, "SingleMode", SingleMode);
            builder.AddAttribute(10, "ReportSection", ReportSection);
            builder.AddAttribute(11, "FilterTemplate", filterTemplate);
            builder.AddAttribute(12, "ResultsTemplate", new RenderFragment<List<object>>(BuildResults));
            builder.AddAttribute(13, "NoResultsTemplate", new RenderFragment(emptyBuilder =>
            {
                // This is the markup the board is given for the case where there are no results;
                // AddMarkupContent inserts it as raw HTML.
                emptyBuilder.AddMarkupContent(0, "<p>\r\n                There's nothing to show\r\n            </p>");
            }));
            builder.AddComponentReferenceCapture(14, component => ReportBoard = (CsReportBoard)component);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private RenderFragment BuildResults(List<object> data) => builder =>
        {
            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "Cols", "repeat(5, 1fr)");
            builder.AddAttribute(2, "ColGap", "2rem");
            builder.AddAttribute(3, "RowGap", "2rem");
            builder.AddAttribute(4, "AlignItems", "center");
            builder.AddAttribute(5, "ChildContent", new RenderFragment(gridBuilder =>
            {
                // Every item must be an AssignedLearningProgressReport, or the cast throws. The
                // sort key is the first non-null of collection, course and article name. For
                // example, a record with a null CollectionName and CourseName "Safety" sorts under
                // "Safety".
                var items = data
                    .Select(i => (AssignedLearningProgressReport)i)
                    .OrderBy(i => i.CollectionName ?? i.CourseName ?? i.ArticleName);

                foreach (var item in items)
                {
                    // All items reuse sequence 0 inside the loop and carry no key, so Blazor
                    // matches grid items by position when the list changes.
                    gridBuilder.OpenComponent<CsGridItem>(0);
                    gridBuilder.AddAttribute(1, "ChildContent", new RenderFragment(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<CsSingleValuePieChart>(0);
                        itemBuilder.AddAttribute(1, "Title", item.CollectionName ?? item.CourseName ?? item.ArticleName);
                        // With TotalRange 1 and the "0%" format, PercentComplete is read as a
                        // fraction: 0.75 fills three quarters of the pie and shows as 75%.
                        itemBuilder.AddAttribute(2, "TotalRange", 1d);
                        itemBuilder.AddAttribute(3, "Value", item.PercentComplete);
                        itemBuilder.AddAttribute(4, "ValueFormat", "0%");
                        itemBuilder.AddAttribute(5, "ValueLabel", "Completed");
                        itemBuilder.AddAttribute(6, "EmptyLabel", "Incomplete");
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };
    }
}
