/*
 * Renders a course usage report by wrapping a CsReportBoard and giving it a period filter listbox
 * and a results template that shows five metric tiles. References to the board and the listbox are
 * captured during rendering and used afterwards. The first render triggers LoadData, and each
 * listbox change pushes the chosen period into the board's filters before reloading. The results
 * template reads the first loaded item as a CourseUsageReport.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models;
using Garmerio.API.Models.Reports;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Tewr.Blazor.FileReader;
using Halide; 

namespace Garmerio.Components.Reporting
{
    public class CsCourseUsageReport : CsReport
    {
        /// <summary>
        /// Assigned by the reference capture in the filter template, so it stays null until that
        /// fragment has rendered; OptionChanged reads its Value.
        /// </summary>
        protected CsListbox Period { get; set; }

        /// <summary>
        /// The second string of each option is what is sent as the "period" filter, for example
        /// "12months".
        /// </summary>
        protected List<ListboxOption> PeriodValues = new()
        {
            new ListboxOption("All Time", "all"),
            new ListboxOption("Last 12 Months", "12months")
        };

        protected async Task OptionChanged()
        {
            // Filters are replaced before LoadData so that the reload uses the newly chosen
            // period; the dictionary carries only the period key.
            ReportBoard.UpdateFilters(
                new Dictionary<string, object>()
                {
                    { "period", Period.Value.ToString() }
                }
            );
            await ReportBoard.LoadData();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Data is loaded once, after the first render, because ReportBoard is only assigned by
            // the reference capture during that render.
            if (firstRender)
            {
                await ReportBoard.LoadData();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-course-usage-report", true);

            builder.OpenComponent<CsReportBoard>(2);
            builder.AddAttribute(3, "ReportType", typeof(CourseUsageReport));
            builder.AddAttribute(4, "Roles", Roles);
            builder.AddAttribute(5, "RoleList", RoleList);
            builder.AddAttribute(6, "SingleMode", SingleMode);
            builder.AddAttribute(7, "ReportSection", ReportSection);
            builder.AddAttribute(8, "FilterTemplate", (RenderFragment)(filterBuilder =>
            {
                filterBuilder.OpenComponent<CsListbox>(9);
                filterBuilder.AddAttribute(10, "IncludeEmptySelection", false);
                filterBuilder.AddAttribute(11, "MobileUseFullWidth", true);
                filterBuilder.AddAttribute(12, "Options", PeriodValues);
                // The callback ignores the object the listbox passes and reads the selection back
                // through Period.
                filterBuilder.AddAttribute(13, "ChangeEvent", EventCallback.Factory.Create<object>(this, OptionChanged));
                filterBuilder.AddComponentReferenceCapture(14, value => Period = (CsListbox)value);
                filterBuilder.CloseComponent();
            }));
            builder.AddAttribute(15, "ResultsTemplate", (RenderFragment<List<object>>)(data => resultsBuilder =>
            {
                // Only the first element is used, so data must be non-empty and start with a
                // CourseUsageReport, or First or the cast throws.
                CourseUsageReport metrics = (CourseUsageReport)data.First();

                resultsBuilder.OpenComponent<CsGrid>(16);
                resultsBuilder.AddAttribute(17, "Cols", "repeat(5, 1fr)");
                resultsBuilder.AddAttribute(18, "RowGap", "1.5rem");
                resultsBuilder.AddAttribute(19, "ColGap", "1rem");
                resultsBuilder.AddAttribute(20, "CollapseWhitespace", true);
                resultsBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    // Count metrics share one colour, Liked gets a second and Average Length a
                    // third.
                    BuildMetric(gridBuilder, 22, "Total", metrics.Count, "#0065b3");
                    BuildMetric(gridBuilder, 23, "Published", metrics.PublishedCount, "#0065b3");
                    BuildMetric(gridBuilder, 24, "In Development", metrics.UnpublishedCount, "#0065b3");
                    BuildMetric(gridBuilder, 25, "Liked", metrics.LikedCount, "#33c5ff");
                    // Splits the completion time into quotient and two-digit remainder by 60; with
                    // an integer value of 125 this gives "2:05".
                    BuildMetric(gridBuilder, 26, "Average Length",
                        (metrics.AverageCompletionTime / 60).ToString() + ":" + (metrics.AverageCompletionTime % 60).ToString("00"),
                        "#43d7b5");
                }));
                resultsBuilder.CloseComponent();
            }));
            // Stores the rendered board so that OnAfterRenderAsync and OptionChanged can call its
            // methods.
            builder.AddComponentReferenceCapture(27, value => ReportBoard = (CsReportBoard)value);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private static void BuildMetric(RenderTreeBuilder builder, int sequence, string label, object value, string backgroundColor)
        {
            // The region gives each tile its own sequence scope, so the inner numbers 0 to 7 can
            // repeat for every tile without clashing with the caller's sequence numbers.
            builder.OpenRegion(sequence);
            builder.OpenComponent<CsGridItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<CsMetric>(2);
                itemBuilder.AddAttribute(3, "Label", label);
                itemBuilder.AddAttribute(4, "Value", value);
                itemBuilder.AddAttribute(5, "ValueSize", "2.5rem");
                itemBuilder.AddAttribute(6, "TablValueSize", "2.5rem");
                itemBuilder.AddAttribute(7, "BackgroundColor", backgroundColor);
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
