/*
 * Renders a sign-up completion form and, on submit, sends the finished member to the server. The
 * form holds a confirmation code, first and last name, an optional avatar, and a password entered
 * twice. The render tree captures each input component into a private property, and SubmitSignup
 * later reads those references to validate fields and build a Member. On a 200 response the
 * returned user and access token go to the state service and the browser moves to the dashboard.
 * Any other outcome is shown as an HTML error row under the submit button.
 */
using Garmerio.Components.FormInput;
using Garmerio.Core.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Services;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garmerio.Components.Authentication
{
    public class CompleteSignupComponent : ComponentBase
    {
        /// <summary>
        /// Rendered as raw markup, so it can hold the spinner icon HTML while saving; SubmitSignup
        /// always puts the original text back when it finishes.
        /// </summary>
        public string signupButtonText = "Complete Sign Up";
        public Uri uri;
        /// <summary>
        /// Holds HTML markup; the error row is rendered only while this has a value, and
        /// SubmitSignup clears it at the start of each attempt.
        /// </summary>
        public string errorMessage;

        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected ICachingService CachingService { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }

        /// <summary>
        /// Supplied by the parent; it is only checked with Identify.IsEmail after the field
        /// validations pass, and sent as the member's email.
        /// </summary>
        [Parameter] public string Email { get; set; }  

        /// <summary>
        /// These references are filled by the reference captures in BuildRenderTree, so they exist
        /// only after the first render.
        /// </summary>
        private SfTextboxComponent Code { get; set; }
        private SfTextboxComponent FirstName { get; set; }
        private SfTextboxComponent LastName { get; set; }

        private SfTextboxComponent Password1 { get; set; }
        private SfTextboxComponent Password2 { get; set; }

        private SfImageCropperComponent Avatar { get; set; }

        /// <summary>
        /// Created fresh on each submit that passes validation, and PreprocessImages writes the
        /// avatar into it.
        /// </summary>
        private Member NewMember { get; set; }

        /// <summary>
        /// Turns the cropper's state into avatar data. An unmodified cropper adds nothing, and a
        /// deleted image only clears the cropper's default URL. Any other status attaches a new
        /// ContentImage to NewMember, so NewMember must already exist when this runs.
        /// </summary>
        private void PreprocessImages()
        {
            if (Avatar.Status == SfImageCropperComponent.CropperStatus.Unmodified)
            {
                // Do nothing 
            }
            else if (Avatar.Status == SfImageCropperComponent.CropperStatus.Deleted)
            {
                // A deleted photo attaches no avatar to the member; only the cropper's displayed
                // default is cleared.
                Avatar.DefaultImageUrl = String.Empty;
            }
            else 
            {
                // Add avatar to user
                var avatar = new ContentImage()
                {
                    Filename = Avatar.FileName,
                    ImageCrop = new int[4] {
                       Avatar.ImageCropInfo.NaturalCropMaskLeft,
                        Avatar.ImageCropInfo.NaturalCropMaskTop,
                        Avatar.ImageCropInfo.NaturalCropMaskWidth,
                        Avatar.ImageCropInfo.NaturalCropMaskHeight
                    },
                    FileData = Avatar.ImageSourceBytes
                };
                // The crop array is ordered left, top, width, height, taken from the cropper's
                // natural-size crop mask.
                NewMember.Avatar.Entity = avatar;
            }
        }

        /// <summary>
        /// Handles the submit button. It validates every field, builds the Member, posts it with
        /// the code as a parameter, and then either signs in and navigates or sets errorMessage.
        /// </summary>
        private async Task SubmitSignup()
        {
            bool valid = true;
            // The current label is kept so every exit path can restore it after the spinner text.
            string buttonText = signupButtonText;

            errorMessage = "";

            signupButtonText = "<i class=\"far fa-sync fa-spin\"></i> Saving";
            // Forces a render so the spinner shows before the awaited validations and the post.
            StateHasChanged();

            // Validate inputs
            if (!(await Code.Validate()))
                valid = false;

            // Each Validate call runs even after an earlier one fails, so every invalid field
            // shows its own message in the same pass.
            if (!(await FirstName.Validate()))
                valid = false;

            if (!(await LastName.Validate()))
                valid = false;

            if (!(await Avatar.Validate()))
                valid = false;

            if (!(await Password1.Validate()))
                valid = false;

            // The confirmation box is checked against Password1's current value, and a mismatch
            // shows "Passwords do not match".
            if (!(await Password2.Validate(new SfTextboxComponent.SfTextboxOptions()
            {
                MustMatchValue = Password1.Value,
                MustMatchText = "Passwords do not match"
            })))
                valid = false;

            if (!valid)
            {
                signupButtonText = buttonText;
                StateHasChanged();
                return;
            }

            // The email comes from the parameter rather than a form field, so the user cannot
            // correct a bad value here; the attempt stops with an error row.
            if (!Identify.IsEmail(Email))
            {
                errorMessage = "<p class=\"sf-color-danger\"><strong>No email address provided</strong></p>";
                signupButtonText = buttonText;
                StateHasChanged();
                return;
            }

            NewMember = new Member();

            // Must follow the creation of NewMember, because the avatar branch writes into
            // NewMember.Avatar.
            PreprocessImages();

            NewMember.FirstName = FirstName.Value;
            NewMember.LastName = LastName.Value;
            NewMember.Email = Email;
            NewMember.Password = Password1.Value;

            // The confirmation code travels as a separate named parameter "code", not as part of
            // the Member body.
            var parameters = new Dictionary<string, object>() { { "code", Code.Value } };

            try
            {
                    var apiResult = await DataService.PostAsync<Member>(
                        APIRouteService.MemberSignupStep2Url(),
                        NewMember,
                        parameters,
                        logErrors: true,
                        progressAction: async (int pct) =>
                        {
                            // Called with upload progress: a pct of 0 shows "Saving", and 45 shows
                            // "Saving 45%".
                            signupButtonText = "<i class=\"far fa-sync fa-spin\"></i> Saving" + (pct == 0 ? "" : " " + pct.ToString() + "%");
                            StateHasChanged();
                            await Task.CompletedTask;
                        });

                    // A null result is reported as the server not responding rather than as an
                    // exception.
                    if (apiResult != null)
                    {
                        if (apiResult.Status.Code == 200)
                        {
                            // A 200 response's Result is expected to be an AuthResult<UserBase>;
                            // its user and token are stored before navigating.
                            var authResult = (AuthResult<UserBase>)apiResult.Result;
                            await StateService.SetSignedIn(authResult.User, authResult.AccessToken);
                            NavigationManager.NavigateTo(ClientRouteService.DashboardUrl());
                        }
                        else
                        {
                            // Server messages are HTML-encoded because errorMessage is later
                            // rendered as raw markup.
                            errorMessage = "<p class=\"sf-color-danger\"><strong>" + System.Net.WebUtility.HtmlEncode(apiResult.Status.Message) + "</strong></p>";
                        }
                    }
                    else
                    {
                        errorMessage = "<p class=\"sf-color-danger\"><strong>Server did not respond</strong></p>";
                    }
                
            }
            catch (Exception ex)
            {
                // Exceptions from the post or the sign-in step end up here, so the form stays
                // usable with an error row.
                errorMessage = "<p class=\"sf-color-danger\"><strong>" + ex.Message + "</strong></p>";
            }

            // Runs on the success path too, after NavigateTo, putting the label back from the
            // spinner text.
            signupButtonText = buttonText;
            StateHasChanged();
        }

        /// <summary>
        /// Builds the form by hand with fixed sequence numbers. Each element keeps a constant
        /// number across renders so Blazor can diff them, and the error row's numbers follow the
        /// button's.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "role", "form");
            builder.AddAttribute(2, "id", "signup-form");
            builder.AddAttribute(3, "class", "complete-signup-component");

            // Confirmation code
            builder.OpenElement(4, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(5);
            builder.AddAttribute(6, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(7, "Label", "Code We Sent");
            builder.AddAttribute(8, "Placeholder", "000000");
            // The pattern together with the min and max length of 6 admits exactly six digits,
            // such as 004213.
            builder.AddAttribute(9, "ValidationPattern", "^[0-9]{6,6}$");
            builder.AddAttribute(10, "ValidationText", "Must be 6 numbers");
            builder.AddAttribute(11, "MinLength", "6");
            builder.AddAttribute(12, "MaxLength", "6");
            builder.AddAttribute(13, "Width", "6rem");
            builder.AddAttribute(14, "Required", true);
            builder.AddAttribute(15, "RequiredText", "Confirmation code is required");
            // Stores the rendered textbox in Code so SubmitSignup can call Validate and read Value
            // on it.
            builder.AddComponentReferenceCapture(16, value => Code = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n    ");

            // First name
            builder.OpenElement(18, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(19);
            builder.AddAttribute(20, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(21, "Label", "First Name");
            // Names shorter than three characters are rejected, so a two-letter name fails
            // validation.
            builder.AddAttribute(22, "MinLength", "3");
            builder.AddAttribute(23, "MaxLength", "100");
            builder.AddAttribute(24, "Width", "15rem");
            builder.AddAttribute(25, "Required", true);
            builder.AddAttribute(26, "RequiredText", "First name is required");
            builder.AddComponentReferenceCapture(27, value => FirstName = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n    ");

            // Last name
            builder.OpenElement(29, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(30);
            builder.AddAttribute(31, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(32, "Label", "Last Name");
            builder.AddAttribute(33, "MinLength", "3");
            builder.AddAttribute(34, "MaxLength", "100");
            builder.AddAttribute(35, "Width", "15rem");
            builder.AddAttribute(36, "Required", true);
            builder.AddAttribute(37, "RequiredText", "Last name is required");
            builder.AddComponentReferenceCapture(38, value => LastName = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n    ");

            // Avatar photo
            builder.OpenElement(40, "sf-row");
            builder.OpenComponent<SfImageCropperComponent>(41);
            builder.AddAttribute(42, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(43, "Label", "Photo");
            builder.AddAttribute(44, "Help", "Optional photo for your profile avatar");
            builder.AddAttribute(45, "FileTypeExtensions", "jpg,jpeg,png,gif");
            // The cropper's file size limit, passed in kilobytes.
            builder.AddAttribute(46, "MaxFileSizeKb", 2000);
            // An aspect ratio of 1 forces a square crop for the avatar.
            builder.AddAttribute(47, "RequiredAspectRatio", (double?)1d);
            builder.AddAttribute(48, "MaxCanvasWidthRems", 20.75);
            builder.AddAttribute(49, "TabpMaxCanvasWidthRems", 35d);
            builder.AddAttribute(50, "MaxCanvasHeightRems", 17d);
            builder.AddAttribute(51, "TabpMaxCanvasHeightRems", 20.75);
            builder.AddComponentReferenceCapture(52, value => Avatar = (SfImageCropperComponent)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n    ");

            // Password
            builder.OpenElement(54, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(55);
            builder.AddAttribute(56, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(57, "Width", "20rem");
            builder.AddAttribute(58, "Label", "Password");
            builder.AddAttribute(59, "InputType", "password");
            builder.AddAttribute(60, "Required", true);
            builder.AddAttribute(61, "RequiredText", "Password is required");
            builder.AddComponentReferenceCapture(62, value => Password1 = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n    ");

            // Password confirmation
            builder.OpenElement(64, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(65);
            builder.AddAttribute(66, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(67, "Width", "20rem");
            builder.AddAttribute(68, "Label", "Confirm Password");
            builder.AddAttribute(69, "InputType", "password");
            builder.AddAttribute(70, "Required", true);
            builder.AddAttribute(71, "RequiredText", "Password confirmation is required");
            builder.AddComponentReferenceCapture(72, value => Password2 = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(73, "\r\n    ");

            // Submit button
            builder.OpenElement(74, "sf-row");
            builder.OpenElement(75, "button");
            builder.AddAttribute(76, "id", "signup-button");
            // Wires SubmitSignup as the click handler; EventCallback with this as receiver
            // re-renders the component after the handler completes.
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitSignup));
            // Cast to MarkupString so the spinner's icon HTML renders instead of showing as text.
            builder.AddContent(78, (MarkupString)signupButtonText);
            builder.CloseElement();
            builder.CloseElement();

            // The error row exists only while errorMessage has a value, so clearing it at the next
            // submit removes the row.
            if (Strings.HasValue(errorMessage))
            {
                builder.OpenElement(79, "sf-row");
                builder.AddContent(80, (MarkupString)errorMessage);
                builder.CloseElement();
            }

            // Closes the outer form div opened at the start, so the error row sits inside the
            // form.
            builder.CloseElement();
        }
    }
}
