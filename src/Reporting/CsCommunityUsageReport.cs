/*
 * Shows community usage totals as five colored metric tiles inside a CsReportBoard, with a listbox
 * that chooses "all" or "12months" as the period. The board loads once after the first render.
 * After that, each listbox change reads the selected value back from the captured Period
 * reference, stores it as a string under "period", and reloads. BuildResults reads only the first
 * loaded record, and AddMetric turns each count into a grid item that holds a CsMetric.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Net.Http;
using Garmerio.API.Models.Reports;
using Halide;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using System.Linq;

namespace Garmerio.Components.Reporting
{
    public class CsCommunityUsageReport : CsReport
    {
        // COMPONENT REFERENCES
        protected CsListbox Period { get; set; }

        /// <summary>
        /// Only the second argument of each option ("all" or "12months") reaches the filter; the
        /// first argument is the text shown in the list.
        /// </summary>
        protected List<ListboxOption> PeriodValues = new List<ListboxOption>()
        {
            new ListboxOption("All Time", "all"),
            new ListboxOption("Last 12 Months", "12months")
        };

        // METHODS
        protected async Task OptionChanged()
        {
            // The callback ignores the value the listbox passes and reads Period.Value instead.
            // Period must therefore already be set by the capture in BuildFilter. ToString makes
            // the stored filter a string such as "12months".
            ReportBoard.UpdateFilters(new Dictionary<string, object>() { { "period", Period.Value.ToString() } } );
            
            await ReportBoard.LoadData(null, null, false, null);
        }

        // ON EVENT
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                // Blazor assigns ReportBoard through the capture before this first-render hook
                // runs. Later renders do not reload here; only OptionChanged does.
                await ReportBoard.LoadData(null, null, false, null);
            }
        }

        // RENDERING
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-usage-report", true);
            builder.OpenComponent<CsReportBoard>(2);
            builder.AddAttribute(3, "ReportType", typeof(CommunityUsageReport));
            builder.AddAttribute(4, "Roles", Roles);
            builder.AddAttribute(5, "RoleList", RoleList);
            builder.AddAttribute(6, "SingleMode", SingleMode);
            builder.AddAttribute(7, "ReportSection", ReportSection);
            // This board gets no LastRefresh, RefreshClicked or NoResultsTemplate, unlike the
            // other two reports.
            builder.AddAttribute(8, "FilterTemplate", new RenderFragment(BuildFilter));
            builder.AddAttribute(9, "ResultsTemplate", new RenderFragment<List<object>>(BuildResults));
            builder.AddComponentReferenceCapture(10, component => ReportBoard = (CsReportBoard)component);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildFilter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsListbox>(0);
            builder.AddAttribute(1, "IncludeEmptySelection", false);
            builder.AddAttribute(2, "MobileUseFullWidth", true);
            builder.AddAttribute(3, "Options", PeriodValues);
            // The parameterless OptionChanged fits the factory overload that takes a Func<Task>,
            // so the value the listbox sends is dropped.
            builder.AddAttribute(4, "ChangeEvent", EventCallback.Factory.Create<object>(this, OptionChanged));
            builder.AddComponentReferenceCapture(5, component => Period = (CsListbox)component);
            builder.CloseComponent();
        }

        private RenderFragment BuildResults(List<object> data) => builder =>
        {
            // First throws InvalidOperationException on an empty list, so this template expects at
            // least one record. Any records after the first are not shown.
            var metrics = (CommunityUsageReport)data.First();

            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "Cols", "repeat(5, 1fr)");
            builder.AddAttribute(2, "RowGap", "1.5rem");
            builder.AddAttribute(3, "ColGap", "1rem");
            builder.AddAttribute(4, "CollapseWhitespace", true);
            builder.AddAttribute(5, "ChildContent", new RenderFragment(gridBuilder =>
            {
                // The three content counts share one color, while the liked and disliked tiles
                // each get their own.
                AddMetric(gridBuilder, "Topics", metrics.TopicCount, "#169b7c");
                AddMetric(gridBuilder, "Discussions", metrics.DiscussionCount, "#169b7c");
                AddMetric(gridBuilder, "Replies", metrics.ReplyCount, "#169b7c");
                AddMetric(gridBuilder, "Liked", metrics.LikedCount, "#43d7b5");
                AddMetric(gridBuilder, "Disliked", metrics.DislikedCount, "#e01f20");
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The value is typed as object, so a count of any type passes through unchanged to
        /// CsMetric. Each call adds one grid item and reuses sequence numbers 0 to 5, which stays
        /// consistent across repeated calls.
        /// </summary>
        private static void AddMetric(RenderTreeBuilder builder, string label, object value, string backgroundColor)
        {
            builder.OpenComponent<CsGridItem>(0);
            builder.AddAttribute(1, "ChildContent", new RenderFragment(itemBuilder =>
            {
                itemBuilder.OpenComponent<CsMetric>(0);
                itemBuilder.AddAttribute(1, "Label", label);
                itemBuilder.AddAttribute(2, "Value", value);
                itemBuilder.AddAttribute(3, "ValueSize", "2.5rem");
                itemBuilder.AddAttribute(4, "TablValueSize", "2.5rem");
                itemBuilder.AddAttribute(5, "BackgroundColor", backgroundColor);
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
