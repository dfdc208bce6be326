/*
 * Renders a password-reset request form with one required email textbox and a submit button, and
 * sends the encrypted address to the API when the button is clicked. BuildRenderTree captures the
 * textbox into Email and wires the button to SubmitRequest. SubmitRequest validates the address,
 * calls IDataService.GetAsync, and then either navigates on a 200 status or puts a failure result
 * into errorMessage. The button label and errorMessage are rendered as raw markup, so
 * SubmitRequest changes them and calls StateHasChanged to show progress and results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fynydd.Halide;

namespace Garmerio.Components.Authentication
{
    public class PasswordResetComponent : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
		[Inject] protected ICachingService CachingService { get; set; }
		[Inject] protected IStateService StateService { get; set; }
		[Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
		[Inject] protected Microsoft.JSInterop.IJSRuntime JS { get; set; }
        [Inject] protected System.Net.Http.HttpClient HttpClient { get; set; }

		// Local vars
		private Guid WrapperId = Guid.NewGuid();

        // Local references
        private SfTextboxComponent Email { get; set; }

        // Local parameters
		public string submitButtonText = "Request Password Reset";

        // Messaging
        private string errorMessage { get; set; }
        
        /// <summary>
        /// Keeps the original label in buttonText so it can be restored after any outcome, and uses
        /// one resultId for every failure result so the later FadeOutResult call targets the same
        /// element.
        /// </summary>
        private async Task SubmitRequest()
        {
            bool valid = true;
            string buttonText = this.submitButtonText;
            string resultId = Guid.NewGuid().ToString();

            try
            {
                // Clears any earlier result before a new attempt; if validation fails, this None
                // result is what remains after the try block.
                this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.None, "", "");
                
                this.submitButtonText = "<i class=\"far fa-sync fa-spin\"></i> Requesting";

                // Pushes the spinner label to the page before the awaits below, so it shows while
                // validation and the request run.
                this.StateHasChanged();

                // A false Validate result forces valid to false; a true one leaves it unchanged.
                valid = await Email.Validate(null) ? valid : false;
                
                if (valid)
                {
                    string email = this.Email.Value.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");

                    var urlParams = new Dictionary<string,object>()
                    {
                        { 
                            "email",
                            email
                        }
                    };

                    API.Models.Response.APIResponse response = await this.DataService.GetAsync(
                        this.APIRouteService.RequestPasswordChangeUrl(),
                        urlParams, 
                        99,
                        false);

                    if (response != null)
                    {
                        // NewEmail is set whenever a response arrives, before the status is
                        // checked, so it is also set when the API reports a failure.
                        this.StateService.NewEmail = Email.Value;

                        if (response.Status.Code == 200)
                        {
                            this.NavigationManager.NavigateTo(this.ClientRouteService.SubmitPasswordResetUrl(), false);
                        }
                        else
                        {
                            this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.Failure, response.Status.Message, resultId);
                        }
                    }
                    else
                        this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.Failure, "The server did not respond", resultId);
                }
            }
            catch
            {
                // Any exception from validation, encryption or the request lands here with a fixed
                // message; the exception itself is discarded.
                this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.Failure, "The server is unavailable", resultId);
            }
            
            // Restored after the try/catch, so the label returns on success, failure or exception
            // alike.
            this.submitButtonText = buttonText;

            this.StateHasChanged();

            // The fade sequence runs only when the result markup lacks the "result hide" text;
            // with a failure result it waits 3 s, fades the element found by resultId, waits 1 s
            // more, and then swaps in an empty None result.
            if (!this.errorMessage.Contains("result hide"))
            {
                await Task.Delay(3000);

                await this.StateService.FadeOutResult(resultId);

                await Task.Delay(1000);

                this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.None, "", "");
                this.StateHasChanged();
            }
        }
        protected override async Task OnParametersSetAsync()
        {
			await base.OnParametersSetAsync();
        }
        protected override async Task OnInitializedAsync()
        {
			await base.OnInitializedAsync();
            
            // Gives errorMessage a value before the first render, since BuildRenderTree renders it
            // unconditionally.
            this.errorMessage = this.StateService.CreateResult(IStateService.ResultType.None, "", "");
        }
        /// <summary>
        /// Sequence numbers are fixed literals for each source position, which the Blazor diff
        /// relies on to match nodes between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "role", "form");
            builder.AddAttribute(2, "class", "password-reset-component");

            builder.OpenComponent<SfGridComponent>(3);
            builder.AddAttribute(4, "RowGap", "1.5rem");
            builder.AddAttribute(5, "TabpRowGap", "1.5rem");
            builder.AddAttribute(6, "TabpColGap", "5%");
            builder.AddAttribute(7, "ChildContent", new RenderFragment(gridBuilder =>
            {
                gridBuilder.OpenComponent<SfGridItemComponent>(8);
                gridBuilder.AddAttribute(9, "ChildContent", new RenderFragment(itemBuilder =>
                {
                    itemBuilder.OpenElement(10, "sf-row");
                    itemBuilder.OpenComponent<SfTextboxComponent>(11);
                    itemBuilder.AddAttribute(12, "InputType", "email");
                    itemBuilder.AddAttribute(13, "Width", "20rem");
                    itemBuilder.AddAttribute(14, "Required", true);
                    itemBuilder.AddAttribute(15, "RequiredText", "Email is required");
                    // Email stays null until this capture runs during rendering; SubmitRequest
                    // dereferences it, so the form must have rendered first.
                    itemBuilder.AddComponentReferenceCapture(16, value => this.Email = (SfTextboxComponent)value);
                    itemBuilder.CloseComponent();
                    itemBuilder.CloseElement();

                    itemBuilder.AddMarkupContent(17, "\r\n            ");

                    itemBuilder.OpenElement(18, "sf-row");
                    itemBuilder.OpenElement(19, "button");
                    itemBuilder.AddAttribute(20, "id", "submit-button");
                    itemBuilder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SubmitRequest));
                    // MarkupString renders the label as HTML, so the spinner icon markup set in
                    // SubmitRequest shows as an icon rather than as text.
                    itemBuilder.AddContent(22, new MarkupString(this.submitButtonText));
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();

                    itemBuilder.AddMarkupContent(23, "\r\n            ");

                    itemBuilder.AddContent(24, new MarkupString(this.errorMessage));
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
