/*
 * Declares the categories a learning journey report can show and the services its LearningJourney
 * component receives by injection. No logic is shown beyond these declarations.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Halide;
using System.Net.Http;
using Garmerio.Services;
using Garmerio.Shared.Services;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Blazor.FileReader;
using System.Security.Policy;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using static Halide.Encoders;
using Garmerio.API;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Misc;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Components.Client.Navigation;
using static Garmerio.Core.Models.UserProfile;
using Garmerio.Components.FormInput.Utilities;

namespace Garmerio.Components.Client.Reporting
{
	/// <summary>
	/// Values are explicit, from 0 to 2. IAPIRouteService.LearningJourneyUrl takes its type as a
	/// string defaulting to "current", which matches Current's name in lower case.
	/// </summary>
	public enum LearningJourneyType
	{
		Current = 0,
		InProgress = 1,
		History = 2
	}

	public partial class LearningJourney
	{
		[Inject]
		protected NavigationManager NavigationManager { get; set; }

		[Inject]
		protected ICacheService CacheService { get; set; }

		[Inject]
		protected IStateService StateService { get; set; }

		[Inject]
		protected IDataService DataService { get; set; }

		/// <summary>
		/// This is the one injected service here that the password reset component does not also
		/// take.
		/// </summary>
		[Inject]
		protected IHistoryService HistoryService { get; set; }

		[Inject]
		protected IAPIRouteService APIRouteService { get; set; }

		[Inject]
		protected IClientRouteService ClientRouteService { get; set; }

		[Inject]
		protected IClientRoutes ClientRoutes { get; set; }

		[Inject]
		protected IJSRuntime JS { get; set; }

		[Inject]
		protected HttpClient HttpClient { get; set; }
	}
}
