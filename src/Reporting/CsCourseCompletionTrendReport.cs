/*
 * Plots course completions over time as a trend line inside a CsReportBoard, with a listbox
 * choosing a daily, weekly, monthly or yearly interval. The first render triggers a load, and each
 * listbox change stores the selected value under "interval" and reloads. BuildResults reads the
 * same listbox through the captured Filter reference to pick the axis label and date format. It
 * then builds a header row followed by one row per record for CsTrendLineChart.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Reports;
using Halide;
using Garmerio.Components.FormInput;
using Garmerio.Components.Charts;
using System.Linq;

namespace Garmerio.Components.Reporting
{
    public class CsCourseCompletionTrendReport : CsReport
    {
        // COMPONENT REFERENCES
        protected CsListbox Filter { get; set; }

        /// <summary>
        /// The order of this list is the order of the listbox options; the lowercase values are
        /// what the filter and BuildResults compare against.
        /// </summary>
        public List<ListboxOption> FilterValues = new List<ListboxOption>()
        {
            new ListboxOption("Daily", "daily"),
            new ListboxOption("Weekly", "weekly"),
            new ListboxOption("Monthly", "monthly"),
            new ListboxOption("Yearly", "yearly")
        };

        protected async Task FilterChanged(object value)
        {
            // The raw option value is stored, and BuildResults matches the same strings when it
            // reads Filter.Value.
            ReportBoard.UpdateFilters(new Dictionary<string, object>() { { "interval", value } });

            await ReportBoard.LoadData(null, null, false, null);
        }
        
        // ON EVENT
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                await ReportBoard.LoadData(null, null, false, null);
            }
        }

        // RENDERING
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-course-completion-trend-report", true);
            builder.OpenComponent<CsReportBoard>(2);
            builder.AddAttribute(3, "ReportType", typeof(CourseCompletionTrendReport));
            builder.AddAttribute(4, "LastRefresh", LastRefresh);
            builder.AddAttribute(5, "RefreshClicked", EventCallback.Factory.Create(this, () => ReportRefreshed.InvokeAsync(typeof(CourseCompletionTrendReport))));
            builder.AddAttribute(6, "Roles", Roles);
            builder.AddAttribute(7, "RoleList", RoleList);
            builder.AddAttribute(8, "SingleMode", SingleMode);
            builder.AddAttribute(9, "ReportSection", ReportSection);
            builder.AddAttribute(10, "FilterTemplate", new RenderFragment(BuildFilter));
            builder.AddAttribute(11, "ResultsTemplate", new RenderFragment<List<object>>(BuildResults));
            builder.AddComponentReferenceCapture(12, component => ReportBoard = (CsReportBoard)component);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildFilter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsListbox>(0);
            builder.AddAttribute(1, "IncludeEmptySelection", false);
            builder.AddAttribute(2, "MobileUseFullWidth", true);
            builder.AddAttribute(3, "Options", FilterValues);
            builder.AddAttribute(4, "ChangeEvent", EventCallback.Factory.Create<object>(this, FilterChanged));
            builder.AddComponentReferenceCapture(5, component => Filter = (CsListbox)component);
            builder.CloseComponent();
        }

        private RenderFragment BuildResults(List<object> data) => builder =>
        {
            // These defaults cover "daily", which has no case below, and any other unmatched
            // value.
            var intervalLabel = "Day";
            var dateFormat = "MMM d";

            // Filter stays null until its reference capture has run, and Value may be null. Either
            // case leaves the daily label and format in place.
            if (Filter != null && Filter.Value != null)
            {
                switch (Filter.Value.ToString())
                {
                    case "weekly":
                        intervalLabel = "Week";
                        // Weekly points use the same month-and-day format as daily; only the axis
                        // label changes.
                        dateFormat = "MMM d";
                        break;
                    case "monthly":
                        intervalLabel = "Month";
                        // A backslash-escaped quote in a .NET format writes a literal apostrophe,
                        // so the label is the month abbreviation, an apostrophe and a two-digit
                        // year.
                        dateFormat = "MMM \\'yy";
                        break;
                    case "yearly":
                        intervalLabel = "Year";
                        // Yearly points show only the four-digit year, so records from the same
                        // year produce the same label text.
                        dateFormat = "yyyy";
                        break;
                }
            }

            // The first row holds the column titles, with the interval label for the horizontal
            // column and "Completions" for the values. Data rows follow in the order the board
            // supplied them, since nothing here sorts them.
            var dataSet = new List<object>() { new object[] { intervalLabel, "Completions" } };

            // Each record becomes a two-element row: its DateCompleted formatted with the chosen
            // pattern, then NumCompletions. For example, a record with 12 completions yields the
            // formatted date followed by 12.
            dataSet.AddRange(data
                .Select(d => (CourseCompletionTrendReport)d)
                .Select(d => new object[] { d.DateCompleted.ToString(dateFormat), d.NumCompletions }));

            builder.OpenComponent<CsTrendLineChart>(0);
            // ToArray turns the list into an object array whose elements are themselves object
            // arrays, one per row, with the header row first.
            builder.AddAttribute(1, "DataSet", dataSet.ToArray());
            builder.AddAttribute(2, "LeftAxisTitle", "Completions");
            builder.AddAttribute(3, "BottomAxisTitle", intervalLabel);
            builder.AddAttribute(4, "Colors", new string[] { "#00A8EB" });
            builder.CloseComponent();
        };
    }
}
