/*
 * After the first render, sets the report board's sort key to the activity date and loads its
 * data; later renders only run the base handling.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.API.Models.Reports;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.API.Models.Content;

namespace Garmerio.Components.Reporting
{
	public partial class CsMemberSignInDetailReport : CsReport
	{
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			await base.OnAfterRenderAsync(firstRender);

			if(firstRender)
			{
				// The sort is set before loading so the first load uses it.
				ReportBoard.UpdateSort("activity.ActivityDate");
				await ReportBoard.LoadData();
			}
		}
	}
}
