/*
 * Confirms a pending email change with a code. SubmitChanges validates the code textbox, then
 * sends the new address held in StateService and the entered code to the email-change API route.
 * On a 200 status it writes the new address onto the current user, stores that user through
 * DataService, clears the pending address and navigates to the profile page. Any other status, a
 * null response or an exception becomes an HTML error message instead. The button label shows a
 * spinner while the request runs and is restored afterwards on every path.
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
    public partial class CsProfileChangeEmail : ComponentBase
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

        #region Settable
        // Settable
        // ---------------------
        protected System.Guid WrapperId = Guid.NewGuid();
        public string saveButtonText = "Confirm Change";
        // ---------------------
        #endregion

        #region Elements
        // Elements
        // --------
        protected CsTextbox Code { get; set; }
        // --------
        #endregion

        #region Properties
        // Properties
        // ----------
        protected API.Models.User.UserBase ChangedUser { get; set; }
        protected string errorMessage { get; set; }
        // ----------
        #endregion

        #region Methods
        // Methods
        // -------
        private async Task SubmitChanges()
        {
            bool valid = true;
            // Keeps the original label so it can be put back after the request, whichever branch
            // runs.
            string buttonText = this.saveButtonText;
            this.errorMessage = "";

            this.saveButtonText = "<i class=\"far fa-sync fa-spin\"></i> Completing";
            // Re-renders now so the spinner label is visible during the awaited validation and
            // request, not only when the handler ends.
            this.StateHasChanged();

            // Because valid starts true, this is just the result of Validate; a failing code skips
            // the request and only restores the button.
            valid = await this.Code.Validate() && valid;

            if (valid)
            {
                // Clone the existing user
                this.ChangedUser = this.StateService.CurrentUser.Clone();

                try
                {
                    // Introduce Headaches To Hackers
                    string email = this.StateService.NewEmail.Encrypt();

                    // Demand change
                    Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>() { { "email", email }, { "code", this.Code.Value } };
                    API.Models.Response.APIResponse response = await this.DataService.GetAsync(this.APIRouteService.SubmitEmailChangeUrl(), parameters);

                    if (response != null)
                    {
                        // Only status 200 counts as success; every other status shows the server's
                        // message.
                        if (response.Status.Code == 200)
                        {
                            API.Models.User.UserBase user = this.DataService.CurrentUser;
                            user.Email = this.StateService.NewEmail;

                            await DataService.SetCurrentUser(user);
                            // NewEmail is cleared only after SetCurrentUser completes, so if
                            // storing throws, the catch shows the error and the pending address
                            // stays for another try.
                            this.StateService.NewEmail = "";
                            NavigationManager.NavigateTo(this.ClientRoutes.ProfileUrl());
                        }
                        else
                        {
                            // The server message is HTML-encoded before it is wrapped in the
                            // danger paragraph.
                            this.errorMessage = "<p class=\"sf-color-danger\"><strong>" + System.Net.WebUtility.HtmlEncode(response.Status.Message) + "</strong></p>";
                        }
                    }
                    else
                    {
                        this.errorMessage = $"<p class=\"sf-color-danger\"><strong>Server did not respond</strong></p>";
                    }
                }
                catch (Exception error)
                {
                    this.errorMessage = $"<p class=\"sf-color-danger\"><strong>" + error.Message + "</strong></p>";
                }
            }

            // Reached after invalid input, errors and success alike.
            this.saveButtonText = buttonText;
            this.StateHasChanged();
            return;
        }
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                await this.StateService.EnsureUserAuthenticated(false);

                if (this.StateService.IsAuthenticated == true)
                {
                    this.StateHasChanged();
                }
            }
        }
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Gives ChangedUser a non-null value until a submission replaces it with a clone of
            // the current user.
            this.ChangedUser = new API.Models.User.UserBase();
        }
        // -------
        #endregion
    }
}
