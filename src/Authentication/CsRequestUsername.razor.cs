/*
 * Requests a username reminder for an email address. SubmitRequest validates the email textbox and
 * sends the encrypted address and the UserType name to the request-username API route. A 200
 * status sets EmailSent; 404, other statuses, a null response or an exception each build a failure
 * result through StateService.CreateResult. Each submission tags its result with a fresh Guid, so
 * FadeOutResult can later target that same result. A visible result stays about three seconds,
 * fades, and one second later is replaced by the empty None result.
 */
using Garmerio.Components.FormInput;
using Garmerio.Services;
using Halide;
using static Halide.Identify;
using static Halide.Storage;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garmerio.Components.Authentication
{
    public partial class CsRequestUsername : ComponentBase
    {
        #region Injections
        // Injected Dependencies
        // ---------------------
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected ICacheService CacheService { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected Shared.Services.IClientRoutes ClientRoutes { get; set; }
        [Inject] protected Microsoft.JSInterop.IJSRuntime JS { get; set; }
        [Inject] protected System.Net.Http.HttpClient HttpClient { get; set; }
        // ---------------------
        #endregion

        #region Parameters
        // Parameters
        // ----------
        [Parameter] public Type UserType { get; set; }
        // ----------
        #endregion

        #region Settable
        // Settable
        // --------
        protected System.Guid WrapperId = Guid.NewGuid();
        public string submitButtonText = "Request Username";
        /// <summary>
        /// Set only after a 200 response and never reset in this class.
        /// </summary>
        protected bool EmailSent;
        // --------
        #endregion

        #region Elements
        // Elements
        // --------
        protected CsTextbox Email { get; set; }
        // --------
        #endregion

        #region Properties
        // Properties
        // ----------
        private string errorMessage { get; set; }
        // ----------
        #endregion

        #region Methods
        // Methods
        // -------
        private async Task SubmitRequest()
        {
            bool valid = true;
            string buttonText = this.submitButtonText;

            // One id per submission, shared by the failure result below and the later
            // FadeOutResult call.
            string resultId = Guid.NewGuid().ToString();
            try
            {
                // Replaces any earlier message with the empty None result before validating,
                // inside the try so a failure here is also caught.
                this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.None, "", "");

                this.submitButtonText = $"<i class=\"far fa-sync fa-spin\"></i> Requesting";
                this.StateHasChanged();

                // An invalid email skips the request, leaving errorMessage as the None result.
                valid = (await Email.Validate()) && valid;
                if (valid == true)
                {
                    // Introduce Headaches To Hackers
                    string email = this.Email.Value.Encrypt();

                    Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>() { { "email", email }, { "type", this.UserType.Name }};

                    API.Models.Response.APIResponse response = await this.DataService.GetAsync(this.APIRouteService.RequestUsernameUrl(), parameters);
                    if (response != null)
                    {
                        if (response.Status.Code == 200)
                        {
                            this.EmailSent = true;
                        }
                        else if (response.Status.Code == 404)
                        {
                            // A 404 gets fixed wording instead of the server's message.
                            this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.Failure, "That email is not associated with any users", resultId);
                        }
                        else
                        {
                            this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.Failure, response.Status.Message, resultId);
                        }
                    }
                    else
                    {
                        this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.Failure, "The server did not respond", resultId);
                    }
                }
            }
            catch
            {
                // Catches any exception from validation, encryption or the request, not only
                // network failures.
                this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.Failure, "The server is unavailable", resultId);
            }

            this.submitButtonText = buttonText;
            this.StateHasChanged();

            // After success or failed validation errorMessage still holds the None result from the
            // start; the fade sequence is skipped only when that result's text contains "result
            // hide".
            if (!this.errorMessage.Contains("result hide"))
            {
                // Timeline: the failure stays 3000 ms, FadeOutResult runs with the same id, and
                // after 1000 ms more the None result replaces it and the view re-renders.
                await Task.Delay(3000);
                await this.StateService.FadeOutResult(resultId);

                await Task.Delay(1000);
                this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.None, "", "");
                this.StateHasChanged();
            }
        }
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Gives errorMessage a None result before the first render, so it is never null when
            // rendered or checked with Contains.
            this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.None, "", "");
        }
        // -------
        #endregion
    }
}
