/*
 * Renders a member sign-ins trend chart inside a CsReportBoard, with a listbox above it for
 * choosing the reporting interval. After the first render the board is told to load data. When the
 * listbox changes, FilterChanged stores the chosen value under the "interval" filter key and
 * reloads. The board passes its rows to ResultsTemplate, which casts each one to
 * MemberSignInsReport and picks a bottom-axis label and date format from the listbox's current
 * value. It then feeds a header row plus one row per item into CsTrendLineChart. Filter and
 * ReportBoard are set only by the reference captures during rendering.
 */
using Garmerio.API.Models;
using Garmerio.API.Models.Reports;
using Garmerio.Components.Charts;
using Garmerio.Components.FormInput;
using Garmerio.Models;
using Halide;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Reporting
{
    public class CsMemberSignInsReport : CsReport
    {
        /// <summary>
        /// Set by the reference capture in FilterTemplate and read by ResultsTemplate to choose the
        /// interval label; while it is null the template falls back to daily settings.
        /// </summary>
        protected CsListbox Filter { get; set; }

        /// <summary>
        /// value is the selected option's value, such as "weekly"; the board's filters are updated
        /// before LoadData is awaited.
        /// </summary>
        protected async Task FilterChanged(object value)
        {
            ReportBoard.UpdateFilters(new Dictionary<string, object> { { "interval", value } });
            await ReportBoard.LoadData();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // Loading happens only after the first render, when the ReportBoard reference capture
            // has run; later reloads come from FilterChanged.
            if (firstRender)
            {
                await ReportBoard.LoadData();
            }
        }

        /// <summary>
        /// The second argument of each option is the value that FilterChanged sends and that the
        /// switch in ResultsTemplate compares against; "daily" has no case and uses the defaults.
        /// </summary>
        public List<ListboxOption> FilterValues = new List<ListboxOption> {
          new ListboxOption("Daily", "daily"),
          new ListboxOption("Weekly", "weekly"),
          new ListboxOption("Monthly", "monthly"),
          new ListboxOption("Yearly", "yearly"),
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-member-sign-ins-report", true);
            builder.AddMarkupContent(2, "\r\n    ");
            builder.OpenComponent<Garmerio.Components.Reporting.CsReportBoard>(3);
            builder.AddAttribute(4, "ReportType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(typeof(Garmerio.API.Models.Reports.MemberSignInsReport)));
            builder.AddAttribute(5, "Roles", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Roles));
            builder.AddAttribute(6, "RoleList", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(RoleList));
            builder.AddAttribute(7, "SingleMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(SingleMode));
            builder.AddAttribute(8, "ReportSection", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ReportSection));
            builder.AddAttribute(9, "FilterTemplate", (Microsoft.AspNetCore.Components.RenderFragment)((builder2) => {
                builder2.AddMarkupContent(10, "\r\n            ");
                builder2.OpenComponent<Garmerio.Components.FormInput.CsListbox>(11);
                builder2.AddAttribute(12, "IncludeEmptySelection", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(false));
                builder2.AddAttribute(13, "MobileUseFullWidth", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
                builder2.AddAttribute(14, "Options", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(FilterValues));
                // Creating the callback with this as receiver ties FilterChanged to this
                // component.
                builder2.AddAttribute(15, "ChangeEvent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Object>(this, FilterChanged)));
                builder2.AddComponentReferenceCapture(16, (__value) => {
#pragma warning disable BL0005 // Component parameter should not be set outside of its component.
                    this.Filter = (Garmerio.Components.FormInput.CsListbox)__value;
#pragma warning restore BL0005 // Component parameter should not be set outside of its component.
                });
                builder2.CloseComponent();
                builder2.AddMarkupContent(17, "\r\n        ");
            }));
            // Data is the board's row list; this fragment runs again on every render of the board,
            // so the label and format follow the listbox's current value.
            builder.AddAttribute(18, "ResultsTemplate", (Microsoft.AspNetCore.Components.RenderFragment<System.Collections.Generic.List<System.Object>>)((Data) => (builder2) => {
                builder2.AddMarkupContent(19, "\r\n");
                string label = "Day";
                string dateFormat = "MMM d";
                // The default is Day with "MMM d", which covers a missing listbox, a null value,
                // "daily" and any value without a case.
                if (Filter != null && Filter.Value != null)
                {
                    switch (Filter.Value.ToString())
                    {
                        case "weekly":
                            label = "Week"; dateFormat = "MMM d";
                            break;
                        case "monthly":
                            // In the C# string the backslash escapes the quote, so the output
                            // shows a literal apostrophe between the abbreviated month and the
                            // two-digit year.
                            label = "Month"; dateFormat = "MMM \\'yy";
                            break;
                        case "yearly":
                            label = "Year"; dateFormat = "yyyy";
                            break;
                    }
                }
                // The first row holds the column titles, and each following row is one point of
                // [date text, count]; with empty Data the chart gets only this header row.
                var myData = new List<object> { new object[] { label, "Sign-Ins" } };
                // An item that is not a MemberSignInsReport makes the cast throw while rendering.
                myData.AddRange(Data.Select(d => (MemberSignInsReport)d).Select(d => new object[] { d.Date.ToString(dateFormat), d.NumSignins }));
                builder2.AddMarkupContent(20, "\r\n            ");
                builder2.OpenComponent<Garmerio.Components.Charts.CsTrendLineChart>(21);
                builder2.AddAttribute(22, "DataSet", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(myData.ToArray()));
                builder2.AddAttribute(23, "LeftAxisTitle", "Sign-Ins");
                builder2.AddAttribute(24, "BottomAxisTitle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(label));
                builder2.AddAttribute(25, "Colors", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new string[] { "#b51fe0" }));
                builder2.CloseComponent();
                builder2.AddMarkupContent(26, "\r\n        ");
            }));
            // The captured board is the same instance that FilterChanged and OnAfterRenderAsync
            // call.
            builder.AddComponentReferenceCapture(27, (__value) => {
#pragma warning disable BL0005 // Component parameter should not be set outside of its component.
                this.ReportBoard = (Garmerio.Components.Reporting.CsReportBoard)__value;
#pragma warning restore BL0005 // Component parameter should not be set outside of its component.
            });
            builder.CloseComponent();
            builder.AddMarkupContent(28, "\r\n");
            builder.CloseElement();
        }
    }
}
