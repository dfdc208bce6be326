/*
 * Renders a password reset form with a six digit code box, a new password box and a confirmation
 * box, and sends them to the server. The render tree captures references to the three textboxes,
 * and SubmitRequest uses them to validate input and read values, so a submit works only after the
 * first render has set them. On submit, the email held in StateService.NewEmail and the new
 * password are encrypted and sent with the code through DataService to the route that
 * APIRouteService supplies. Outcomes are markup from StateService.CreateResult, which is stored in
 * errorMessage and faded out by its result id; a 200 status leads to the home page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Services;
using Garmerio.Core.Models.PublicationData;
using Garmerio.API.Models.Request.Client;
using Garmerio.API.Models.Response;

namespace Garmerio.Components.Authentication
{
    public class SubmitPasswordResetComponent : ComponentBase
    {
        #region "Injections"

        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected ICachingService CachingService { get; set; }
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
        [Inject]
        protected HttpClient HttpClient { get; set; }

        #endregion

        private Guid WrapperId = Guid.NewGuid();

        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it is null until the first render
        /// completes; Password1 and Password2 work the same way.
        /// </summary>
        private SfTextboxComponent Code { get; set; }

        private SfTextboxComponent Password1 { get; set; }

        private SfTextboxComponent Password2 { get; set; }

        /// <summary>
        /// The button renders this as raw markup, so it can hold HTML such as the spinner icon that
        /// SubmitRequest swaps in while a request runs.
        /// </summary>
        public string submitButtonText = "Save New Password";

        /// <summary>
        /// Holds result markup from StateService.CreateResult, not plain text, and is rendered raw
        /// below the button.
        /// </summary>
        private string errorMessage { get; set; }

        /// <summary>
        /// Runs on the button click: validates, sends the request, and shows the result. It then
        /// either navigates home on success or clears the result after a delay.
        /// </summary>
        private async Task SubmitRequest()
        {
            bool valid = true;
            // Keeps the original caption so it can be restored on every path except success.
            string buttonText = submitButtonText;
            // One id ties the markup from CreateResult to the later FadeOutResult call, so the
            // fade targets this attempt's message.
            string resultId = Guid.NewGuid().ToString();

            try
            {
                errorMessage = StateService.CreateResult(IStateService.ResultType.None, "", "");
                submitButtonText = @"<i class=""far fa-sync fa-spin""></i> Chyanging";
                // Needed because the handler is still running, and the cleared message and busy
                // caption would not show before the awaits below.
                StateHasChanged();

                // Every box is validated even after an earlier failure, so each invalid field
                // shows its message at once; valid only ever moves from true to false.
                bool s = await Code.Validate();
                valid = (s == false) ? false : valid;
                s = await Password1.Validate();
                valid = (s == false) ? false : valid;
                // Checked against the first box's current value, so entering 'abc' and then 'abd'
                // fails with 'Passwords do not match'.
                s = await Password2.Validate(new SfTextboxComponent.SfTextboxOptions() { MustMatchValue = Password1.Value, MustMatchText = "Passwords do not match" });
                valid = (s == false) ? false : valid;

                // When validation fails, no request is made and errorMessage keeps the None result
                // set above.
                if (valid == true)
                {
                    // The email and the password are encrypted with the same key and salt, while
                    // the code is sent as typed.
                    string email = Fynydd.Halide.Secrets.Encrypt(StateService.NewEmail, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_SALT_PLACEHOLDER");
                    string password = Fynydd.Halide.Secrets.Encrypt(Password1.Value, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_SALT_PLACEHOLDER");

                    Dictionary<string, object> parms = new Dictionary<string, object>();
                    parms.Add("email", email);
                    parms.Add("password", password);
                    parms.Add("code", Code.Value);

                    // The third argument, 99, is passed to DataService unchanged; a null return is
                    // reported as no reply.
                    API.Models.Response.APIResponse response = await DataService.GetAsync(APIRouteService.SubmitPasswordChangeUrl(), parms, 99);

                    // If null then responce was bad
                    if (response != null)
                    {
                        // Only status 200 counts as success; any other status shows the server's
                        // Status.Message.
                        if (response.Status.Code == 200)
                        {
                            // Clears the stored email, shows the message for 3 seconds, fades it
                            // for 1 second, then navigates home. The return skips the caption
                            // restore and cleanup at the end of the method.
                            StateService.NewEmail = "";
                            submitButtonText = buttonText;
                            errorMessage = StateService.CreateResult(IStateService.ResultType.Success, "Your password has been changed! Redirecting...", resultId);
                            StateHasChanged();
                            await Task.Delay(3000);
                            await StateService.FadeOutResult(resultId);
                            await Task.Delay(1000);
                            NavigationManager.NavigateTo(ClientRouteService.HomeUrl());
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
            catch (Exception)
            {
                // Any exception from validation, encryption or the request lands here, and the
                // caption is still restored below.
                errorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The server is unavailable", resultId);
            }

            submitButtonText = buttonText;
            StateHasChanged();

            // The wait, the fade and the reset to the None result run only when the result markup
            // lacks the text 'result hide'; otherwise the method ends with the message left as is.
            if (errorMessage.Contains("result hide") == false)
            {
                await Task.Delay(3000);
                await StateService.FadeOutResult(resultId);
                await Task.Delay(1000);
                errorMessage = StateService.CreateResult(IStateService.ResultType.None, "", "");
                StateHasChanged();
            }
        }

        #region "View"

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Gives errorMessage a value before the first render, because BuildRenderTree passes
            // it straight to MarkupString.
            errorMessage = StateService.CreateResult(IStateService.ResultType.None, "", "");
        }

        /// <summary>
        /// Builds the form by hand. The sequence numbers are fixed literals so Blazor's diffing can
        /// match the same nodes between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "role", "form");
            builder.AddAttribute(2, "class", "submit-password-reset-component");

            builder.OpenComponent<SfGridComponent>(3);
            builder.AddAttribute(4, "RowGap", "1.5rem");
            builder.AddAttribute(5, "TabpRowGap", "1.5rem");
            builder.AddAttribute(6, "TabpColGap", "5%");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<SfGridItemComponent>(8);
                grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(10, "sf-row");
                    item.OpenComponent<SfTextboxComponent>(11);
                    item.AddAttribute(12, "TabpHorizontalLabelColumnWidthPct", 20d);
                    item.AddAttribute(13, "Label", "Code We Sent");
                    item.AddAttribute(14, "Placeholder", "000000");
                    // Exactly six digits, so '012345' passes while '12345' or '12a456' fails.
                    item.AddAttribute(15, "ValidationPattern", "^[0-9]{6,6}$");
                    item.AddAttribute(16, "ValidationText", "Must be 6 numbers");
                    item.AddAttribute(17, "MinLength", "6");
                    item.AddAttribute(18, "MaxLength", "6");
                    item.AddAttribute(19, "Width", "6rem");
                    item.AddAttribute(20, "Required", true);
                    item.AddAttribute(21, "RequiredText", "Confirmation code is required");
                    // Assigns the live component instance after render; SubmitRequest calls
                    // Validate on it and reads its Value.
                    item.AddComponentReferenceCapture(22, value => Code = (SfTextboxComponent)value);
                    item.CloseComponent();
                    item.CloseElement();
                    item.AddMarkupContent(23, "\r\n            ");

                    item.OpenElement(24, "sf-row");
                    item.OpenComponent<SfTextboxComponent>(25);
                    item.AddAttribute(26, "TabpHorizontalLabelColumnWidthPct", 20d);
                    item.AddAttribute(27, "Width", "20rem");
                    item.AddAttribute(28, "Label", "New Password");
                    item.AddAttribute(29, "InputType", "password");
                    item.AddAttribute(30, "Required", true);
                    item.AddAttribute(31, "RequiredText", "New password is required");
                    item.AddComponentReferenceCapture(32, value => Password1 = (SfTextboxComponent)value);
                    item.CloseComponent();
                    item.CloseElement();
                    item.AddMarkupContent(33, "\r\n            ");

                    item.OpenElement(34, "sf-row");
                    item.OpenComponent<SfTextboxComponent>(35);
                    item.AddAttribute(36, "TabpHorizontalLabelColumnWidthPct", 20d);
                    item.AddAttribute(37, "Width", "20rem");
                    item.AddAttribute(38, "Label", "Just In Case...");
                    item.AddAttribute(39, "Help", "Enter the new password again");
                    item.AddAttribute(40, "InputType", "password");
                    item.AddAttribute(41, "Required", true);
                    item.AddAttribute(42, "RequiredText", "You must confirm the new password");
                    item.AddComponentReferenceCapture(43, value => Password2 = (SfTextboxComponent)value);
                    item.CloseComponent();
                    item.CloseElement();
                    item.AddMarkupContent(44, "\r\n            ");

                    item.OpenElement(45, "sf-row");
                    item.OpenElement(46, "button");
                    item.AddAttribute(47, "id", "submit-button");
                    // Creating the callback with this component as receiver makes Blazor re-render
                    // it when SubmitRequest's task completes, on top of the method's own
                    // StateHasChanged calls.
                    item.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitRequest));
                    item.AddContent(49, new MarkupString(submitButtonText));
                    item.CloseElement();
                    item.CloseElement();
                    item.AddMarkupContent(50, "\r\n            ");

                    // Rendered as raw markup after the button inside the same grid item, so the
                    // result HTML from StateService shows as elements rather than text.
                    item.AddContent(51, new MarkupString(errorMessage));
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        #endregion

    }
}
