/*
 * Base class for report components. It supplies the injected services, the shared parameters and
 * the ReportBoard that derived reports drive, plus sortable column headers. A header link calls
 * SortByField, which sets the board's sort and reloads it, and GetTimestamp formats minute counts
 * as hours:minutes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Garmerio.Services;
using System.Collections.Generic;
using Garmerio.Components.FormInput;

namespace Garmerio.Components.Reporting
{
    public class CsReport : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected IStateService StateService { get; set; }
        [Inject]
        protected IDataService DataService { get; set; }
        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }
        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }

        protected CsReportBoard ReportBoard { get; set; }

        [Parameter]
        public List<Guid> Roles { get; set; } = new List<Guid>();
        
        [Parameter]
        public CsListbox RoleList { get; set; }
        [Parameter]
        public DateTime? LastRefresh { get; set; }
        [Parameter]
        public EventCallback<Type> ReportRefreshed { get; set; }
        [Parameter]
        public bool SingleMode { get;set; }
        [Parameter]
        public string ReportSection { get;set; }
        
        protected async Task SortByField(string field)
        {
            // A newly chosen field gets true. Choosing the current field again flips SortAsc, so
            // repeated clicks alternate.
            ReportBoard.UpdateSort(field, ReportBoard.SortField != field || !ReportBoard.SortAsc);
            await ReportBoard.LoadData();
            StateHasChanged();
        }

        protected RenderFragment Header(string label, string field) => b =>
        {
            var seq = 0;
            b.OpenElement(seq++, "a");
            b.AddAttribute(seq++, "onclick", EventCallback.Factory.Create(this, async () => await SortByField(field)));
            if (field == ReportBoard.SortField)
                b.AddMarkupContent(seq++, "<i class=\"fas fa-triangle " + (ReportBoard.SortAsc ? string.Empty : "fa-flip-vertical") + "\"></i>");
            b.AddContent(seq++, label);
            b.CloseElement();
        };

        protected string GetTimestamp(int? minutes)
        {
            if (!minutes.HasValue)
            {
                return string.Empty;
            }
            else
            {
                // For example, 135 minutes gives 2:15, and 5 gives 0:05 because the minutes are
                // padded to two digits.
                return (minutes.Value / 60).ToString() + ":" + (minutes.Value % 60).ToString("00");
            }
        }
    }
}
