/*
 * Renders a confirmation-code form that completes an email change for the signed-in account, whose
 * new address is held in StateService.NewEmail. BuildRenderTree shows the address and, only when a
 * CurrentUser exists, adds a six-digit code textbox captured into Code and a button wired to
 * SubmitChanges. SubmitChanges validates the code and sends the encrypted address and the code to
 * the API. On a 200 status it writes the new address onto CurrentUser, refreshes the cached and
 * current user through IDataService, clears NewEmail and navigates to the profile page.
 * OnAfterRenderAsync checks authentication after the first render and re-renders once a user is
 * authenticated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.API.Models.User;

namespace Garmerio.Components.Authentication
{
    public class ProfileChangeEmailComponent : ComponentBase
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
        private SfTextboxComponent Code { get; set; }

        // Local parameters
		public string saveButtonText = "Confirm Change";
        /// <summary>
        /// Working copies for the two account types. OnInitializedAsync sets both to empty objects,
        /// and SetMemberOrUser replaces the one that matches CurrentUser's runtime type.
        /// </summary>
        private Member ChangedMember { get; set; }
        private User ChangedUser { get; set; }

        // Messaging
        private string errorMessage { get; set; }

        // Misc
        private UserBase GetMemberOrUser()
        {
            // Member is tested first; any CurrentUser that is not a Member, including null, gets
            // ChangedUser.
            if (this.StateService.CurrentUser is Member)
            {
                return this.ChangedMember;
            }
            else
                return this.ChangedUser;
        }
        /// <summary>
        /// Stores a Clone of CurrentUser in the field that matches its runtime type, replacing the
        /// empty object set in OnInitializedAsync.
        /// </summary>
        private void SetMemberOrUser()
        {
            if(this.StateService.CurrentUser is Member)
            {
                this.ChangedMember = ((Member)this.StateService.CurrentUser).Clone<Member>();
            }
            else
                this.ChangedUser = ((User)this.StateService.CurrentUser).Clone<User>();
        }
        /// <summary>
        /// Clears errorMessage and shows the spinner label before validating, so the error row
        /// under the button disappears while the request runs.
        /// </summary>
        private async Task SubmitChanges()
        {
            bool valid = true;
            string buttonText = this.saveButtonText;

            this.errorMessage = "";
            
            this.saveButtonText = "<i class=\"far fa-sync fa-spin\"></i> Completing";

            this.StateHasChanged();

            valid = await this.Code.Validate(null) ? valid : false;
            
            if (valid)
            {
                // Runs only once the code has passed validation.
                this.SetMemberOrUser();

                try
                {
                    // The address comes from StateService.NewEmail rather than from a field on
                    // this form; only the code is taken from input, and it is sent as typed while
                    // the address is encrypted.
                    string email = StateService.NewEmail.Encrypt("ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");

                    var urlParams = new Dictionary<string,object>()
                    {
                        { 
                            "email",
                            email
                        },
                        {
                            "code",
                            Code.Value
                        }
                    };

                    API.Models.Response.APIResponse response = await this.DataService.GetAsync(
                        this.APIRouteService.SubmitEmailChangeUrl(),
                        urlParams, 
                        99,
                        false);

                    if (response != null)
                    {
                        // Navigation and the user update happen only on a 200 status; any other
                        // status shows the server's message instead.
                        if (response.Status.Code == 200)
                        {
                            ((Core.Models.User)StateService.CurrentUser).Email = StateService.NewEmail;

                            // Replaces the cached "authContent"/"user" entry with the updated
                            // CurrentUser and then passes it to SetCurrentUser, so later reads see
                            // the new address.
                            await this.DataService.CacheRemove("authContent", "user");
                            await this.DataService.CacheAdd("authContent", "user", StateService.CurrentUser);
                            await this.DataService.SetCurrentUser(StateService.CurrentUser, true);

                            ((Core.Models.User)StateService.CurrentUser).Email = StateService.NewEmail;
                            // Cleared only on success; after a failure NewEmail stays set, so
                            // another code can be tried against the same address.
                            StateService.NewEmail = "";
                            
                            this.NavigationManager.NavigateTo(this.ClientRouteService.ProfileUrl(), false);
                        }
                        else
                        {
                            // Server and exception messages are HTML-encoded because errorMessage
                            // is rendered as a MarkupString.
                            this.errorMessage = "<p class=\"sf-color-danger\"><strong>" + System.Net.WebUtility.HtmlEncode(response.Status.Message) + "</strong></p>";
                        }
                    }
                    else
                        this.errorMessage = "<p class=\"sf-color-danger\"><strong>Server did not respond</strong></p>";
                }
                catch (Exception ex)
                {
                    this.errorMessage = "<p class=\"sf-color-danger\"><strong>" + System.Net.WebUtility.HtmlEncode(ex.Message) + "</strong></p>";
                }
            }
            
            // Restored whatever the outcome; on success the navigation has already been requested
            // by this point.
            this.saveButtonText = buttonText;

            this.StateHasChanged();
        }
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            // Authentication is checked only after the first render, so that render happens
            // without it; the extra StateHasChanged re-runs BuildRenderTree so the form guarded by
            // CurrentUser can appear.
            if(isFirstRender)
            {
                await this.StateService.EnsureUserAuthenticated(false);
                
                if(this.StateService.IsAuthenticated)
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

            // Non-null starting objects, so GetMemberOrUser does not return null before
            // SetMemberOrUser runs.
            this.ChangedMember = new Member();
            this.ChangedUser = new User();
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "profile-change-email-component");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "panel");
            builder.AddMarkupContent(4, "<h2>We sent you a code...</h2>\r\n        ");

            builder.OpenElement(5, "p");
            builder.AddContent(6, "Check your new email (");
            // A plain string passed to AddContent is text-encoded by Blazor, unlike the
            // MarkupString content used for the button and error rows.
            builder.AddContent(7, this.StateService.NewEmail);
            builder.AddContent(8, ") for a confirmation code. Enter that 6-digit number below to confirm your new email address.");
            builder.CloseElement();

            builder.AddMarkupContent(9, "\r\n        ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "role", "form");

            // Without a CurrentUser only the heading and the text render, and Code stays
            // uncaptured.
            if (this.StateService.CurrentUser != null)
            {
                builder.OpenComponent<SfGridComponent>(12);
                builder.AddAttribute(13, "RowGap", "2rem");
                builder.AddAttribute(14, "TabpRowGap", "2.25rem");
                builder.AddAttribute(15, "TabpColGap", "5%");
                builder.AddAttribute(16, "ChildContent", new RenderFragment(gridBuilder =>
                {
                    gridBuilder.OpenComponent<SfGridItemComponent>(17);
                    gridBuilder.AddAttribute(18, "ChildContent", new RenderFragment(itemBuilder =>
                    {
                        itemBuilder.OpenElement(19, "sf-row");
                        itemBuilder.OpenComponent<SfTextboxComponent>(20);
                        itemBuilder.AddAttribute(21, "TabpHorizontalLabelColumnWidthPct", 0d);
                        itemBuilder.AddAttribute(22, "Label", "Code We Sent");
                        itemBuilder.AddAttribute(23, "Placeholder", "000000");
                        // The pattern accepts exactly six digits: 012345 passes, while 12345 and
                        // 12a456 fail. MinLength and MaxLength repeat the same limit.
                        itemBuilder.AddAttribute(24, "ValidationPattern", "^[0-9]{6,6}$");
                        itemBuilder.AddAttribute(25, "ValidationText", "Must be 6 numbers");
                        itemBuilder.AddAttribute(26, "MinLength", "6");
                        itemBuilder.AddAttribute(27, "MaxLength", "6");
                        itemBuilder.AddAttribute(28, "Width", "8rem");
                        itemBuilder.AddAttribute(29, "RemSize", 1.75d);
                        itemBuilder.AddAttribute(30, "Required", true);
                        itemBuilder.AddAttribute(31, "RequiredText", "Must enter the code we emailed");
                        itemBuilder.AddComponentReferenceCapture(32, value => this.Code = (SfTextboxComponent)value);
                        itemBuilder.CloseComponent();
                        itemBuilder.CloseElement();

                        itemBuilder.AddMarkupContent(33, "\r\n                    ");

                        itemBuilder.OpenElement(34, "sf-row");
                        itemBuilder.OpenElement(35, "button");
                        itemBuilder.AddAttribute(36, "id", "changeemail-button");
                        itemBuilder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SubmitChanges));
                        // MarkupString lets the spinner icon markup set in SubmitChanges render as
                        // HTML.
                        itemBuilder.AddContent(38, new MarkupString(this.saveButtonText));
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();

                        // The error row is added only when errorMessage has text; it keeps its own
                        // fixed sequence numbers whether or not the branch runs.
                        if (this.errorMessage.HasValue())
                        {
                            itemBuilder.OpenElement(39, "sf-row");
                            itemBuilder.AddContent(40, new MarkupString(this.errorMessage));
                            itemBuilder.CloseElement();
                        }
                    }));
                    gridBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // Closes the form div, the panel div and the outer div, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
