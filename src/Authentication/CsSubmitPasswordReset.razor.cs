/*
 * Runs the final step of a password reset. SubmitRequest validates the code and both password
 * textboxes, encrypts the email held in StateService.NewEmail and the new password with
 * ApiEntropy's key and vector, and sends them with the code and UserType's name as a GET query.
 * The outcome is shown through StateService result markup kept in errorMessage, which is later
 * faded out by resultId. On success NewEmail is cleared and the user is sent home.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Halide;
using static Halide.Encoders;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Garmerio.API;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Misc;
using Newtonsoft.Json;
using Blazor.FileReader;
using System.Security.Policy;
using Microsoft.Extensions.Configuration;
using HttpReceiver = Microsoft.AspNetCore.Http;
using static Garmerio.Core.Models.UserProfile;

namespace Garmerio.Components.Authentication
{
	public partial class CsSubmitPasswordReset
	{
		/// <summary>
		/// Only its Name is used, sent as the "type" query value.
		/// </summary>
		[Parameter] public Type UserType { get; set; }
		/// <summary>
		/// Holds HTML rather than plain text, because it is swapped for spinner markup while a
		/// request runs and then restored from a saved copy.
		/// </summary>
		public string submitButtonText = "Save New Password";
		protected Guid WrapperId = Guid.NewGuid();

		protected CsTextbox Code { get; set; }
		protected CsTextbox Password1 { get; set; }
		protected CsTextbox Password2 { get; set; }
		/// <summary>
		/// Holds markup from StateService.CreateResult and is set both in OnInitializedAsync and at
		/// the start of every submit.
		/// </summary>
		protected string errorMessage { get; set; }

		[Inject]
		protected NavigationManager NavigationManager { get; set; }

		[Inject]
		protected ICacheService CacheService { get; set; }

		[Inject]
		protected IStateService StateService { get; set; }

		[Inject]
		protected IDataService DataService { get; set; }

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

		private async Task SubmitRequest()
		{
			bool valid = true;
			string buttonText = submitButtonText;
			string resultId = System.Guid.NewGuid().ToString();

			try
			{
				errorMessage = StateService.CreateResult(IStateService.ResultType.None);

				submitButtonText = "<i class=\"far fa-sync fa-spin\"></i> Chyanging";
				// Renders the spinner label now, before the validation and network awaits begin.
				StateHasChanged();

				// Each Validate is awaited before && reads valid, so all three fields are checked
				// and show their own errors even after one of them fails.
				valid = (await Code.Validate()) && valid;
				valid = (await Password1.Validate()) && valid;
				// Password2 also fails unless its value equals Password1.Value.
				valid = (await Password2.Validate(new CsTextbox.CsTextboxOptions() { MustMatchValue = Password1.Value, MustMatchText = "Passwords do not match" })) && valid;

				if (valid == true)
				{
					var email = StateService.NewEmail.Encrypt(ApiEntropy.Key, ApiEntropy.InitVector);
					var password = Password1.Value.Encrypt(ApiEntropy.Key, ApiEntropy.InitVector);

					var queryString = new Dictionary<string, object>
					{
						{ "email", email },
						{ "password", password },
						{ "code", Code.Value },
						{ "type", UserType.Name }
					};

					var response = await DataService.GetAsync(APIRouteService.SubmitPasswordChangeUrl(), queryString);

					if (response is not null)
					{
						if (response.Status.Code == 200)
						{
							StateService.NewEmail = "";
							submitButtonText = buttonText;
							errorMessage = StateService.CreateResult(IStateService.ResultType.Success, "Your password has been changed! Redirecting...", resultId);
							StateHasChanged();

							// On success the message shows for 3 s, fades out during a 1 s wait,
							// and the user is then sent home; the return skips the shared reset
							// below.
							await Task.Delay(3000);
							await StateService.FadeOutResult(resultId);
							await Task.Delay(1000);
							NavigationManager.NavigateTo(ClientRoutes.HomeUrl());
							return;
						}
						else
						{
							errorMessage = StateService.CreateResult(IStateService.ResultType.Failure, response.Status.Message, resultId);
						}
					}
					else
					{
						errorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The server did not respond", resultId);
					}
				}
			}
			catch
			{
				// Any exception, whether from validation, encryption or the request, is reported
				// with this same message.
				errorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The server is unavailable", resultId);
			}

			submitButtonText = buttonText;
			StateHasChanged();

			// The fade-and-reset sequence runs only when errorMessage lacks "result hide". After a
			// failed validation, errorMessage still holds the None result set at the start.
			if (errorMessage.Contains("result hide") == false)
			{
				await Task.Delay(3000);
				await StateService.FadeOutResult(resultId);
				await Task.Delay(1000);
				errorMessage = StateService.CreateResult(IStateService.ResultType.None);
				StateHasChanged();
			}
		}

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync();
			errorMessage = StateService.CreateResult(IStateService.ResultType.None);
		}
	}
}
