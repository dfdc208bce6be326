/*
 * Lets the user group a report board by person or by team, then loads its data. A listbox change
 * sets the board's "group" filter and a matching sort before reloading, and the first render sorts
 * by member last name and loads once.
 */
using Garmerio.API.Models.Enums;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garmerio.Components.Reporting
{
    public partial class CsAssignedLearningDangerZoneReport : CsReport
    {

        #region Properties
        #endregion
        #region Control Handlers

        protected CsListbox Group { get; set; }

        /// <summary>
        /// OptionChanged compares Group.Value against "person", so the values these options give
        /// the listbox must match that string.
        /// </summary>
        protected List<ListboxOption> GroupValues = new List<ListboxOption>
        {
            new ListboxOption("By Person", "person"),
            new ListboxOption("By Team", "team")
        };

        protected async Task OptionChanged(object value)
        {
            this.ReportBoard.UpdateFilters(new Dictionary<string, object>
            {
                { "group", this.Group.Value.ToString() }
            });

            // Any value other than "person" takes the team sort on role.Name.
            if (this.Group.Value.ToString() == "person")
            {
                this.ReportBoard.UpdateSort("member.LastName");
            }
            else
            {
                this.ReportBoard.UpdateSort("role.Name");
            }

            // The reload runs after the filter and sort updates, so it uses both.
            await this.ReportBoard.LoadData(null, null);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                // Only the sort is set here; no group filter is sent until OptionChanged runs.
                this.ReportBoard.UpdateSort("member.LastName");
                await this.ReportBoard.LoadData(null, null);
            }
        }

        #endregion
    }
}
