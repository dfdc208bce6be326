/*
 * Renders and drives an account profile page as a Blazor component whose layout is built in code.
 * The page has a profile panel with name, job title, location, an optional email-notification
 * toggle and a photo cropper, plus username, password and email panels that are hidden when
 * OktaEnabled is true. On first render it confirms authentication, loads settings and refreshes
 * the current user from the server; until the email settings arrive it shows a loading component.
 * Each panel's button calls its own submit method, which validates the captured input components,
 * sends a clone of StateService.CurrentUser and writes a result string that the button row renders
 * as markup and later fades out. The input components are reached only through reference captures,
 * so they exist only after the form has rendered.
 */
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Settings;
using Garmerio.API.Models.User;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Authentication
{
    /// <summary>
    /// The layout is built in BuildRenderTree and the Render* helpers. The four submit methods
    /// share one pattern: swap the button text for a spinner, validate, call the server, set a
    /// result, restore the button text, then fade the result out.
    /// </summary>
    public class CsProfile : ComponentBase
    {
        #region " properties "
        protected Guid WrapperId = Guid.NewGuid();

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

        /// <summary>
        /// Set from the authentication settings on first render. When true, the username, password
        /// and email panels are not rendered and the profile textboxes are read-only.
        /// </summary>
        protected bool OktaEnabled;

        /// <summary>
        /// Set by the component reference captures in the Render* helpers. They stay null until the
        /// form branch of BuildRenderTree has rendered, and the submit methods that read them are
        /// reachable only from buttons in that same branch.
        /// </summary>
        protected CsTextbox Username { get; set; }
        protected CsTextbox Email { get; set; }
        protected CsTextbox FirstName { get; set; }
        protected CsTextbox LastName { get; set; }
        protected CsTextbox JobTitle { get; set; }
        protected CsTextbox Location { get; set; }
        protected CsTextbox CurrentPassword { get; set; }
        protected CsTextbox Password1 { get; set; }
        protected CsTextbox Password2 { get; set; }
        /// <summary>
        /// Captured only when RenderProfileFields shows the checkbox, so SubmitChanges checks it
        /// for null before reading its value.
        /// </summary>
        protected CsCheckbox EmailNotifications { get; set; }
        protected CsImageCropper Avatar { get; set; }

        /// <summary>
        /// Button labels are rendered as MarkupString, so they may hold HTML such as the spinner
        /// icon the submit methods put in while working. Each method saves the label first and puts
        /// it back at the end.
        /// </summary>
        public string saveButtonText = "Update Profile";

        /// <summary>
        /// Working copy of the user that a submit method posts. OnInitializedAsync gives it an
        /// empty instance, and each submit replaces it with a fresh clone of
        /// StateService.CurrentUser before changing any field.
        /// </summary>
        protected UserBase ChangedUser { get; set; } = null;

        public string changeUsernameButtonText = "Change Username";
        /// <summary>
        /// Result strings from StateService.CreateResult, one per panel, each rendered as raw
        /// markup under that panel's button.
        /// </summary>
        protected string errorMessage { get; set; } = null;

        public string changeEmailButtonText = "Use New Email Address";
        protected string changeUsernameErrorMessage { get; set; } = null;

        public string changePasswordButtonText = "Change Password";
        protected string changeEmailErrorMessage { get; set; } = null;

        protected string changePasswordErrorMessage { get; set; } = null;

        /// <summary>
        /// Loaded on first render; while it is null, BuildRenderTree shows the loading component
        /// instead of the form.
        /// </summary>
        protected NotificationsEmailSettings EmailSettings { get; set; } = null;

        #endregion

        #region " methods "
        /// <summary>
        /// Copies the cropper's state onto ChangedUser.Avatar, so ChangedUser must already be the
        /// fresh clone. None leaves the cloned avatar as it was. Deleted clears both the cropper's
        /// default URL and the avatar entity, so the save drops the photo. Any other status builds
        /// a new ContentImage from the cropped upload.
        /// </summary>
        private void PreprocessImages()
        {
            switch (Avatar.Status)
            {
                case CsImageCropper.CropperStatus.None:
                    break;
                case CsImageCropper.CropperStatus.Deleted:
                    Avatar.DefaultImageUrl = string.Empty;
                    ChangedUser.Avatar.Entity = null;
                    break;
                default:
                    // Filename falls back to OriginalFileName when the cropper has no new name.
                    // ImageCrop is ordered left, top, width, height from the NaturalCropMask
                    // values, e.g. a 200 by 200 mask at left 50, top 30 gives {50, 30, 200, 200].
                    // FileData carries the raw image bytes.
                    ContentImage _image = new ContentImage
                    {
                        Filename = (Avatar.FileName.HasValue() ? Avatar.FileName : Avatar.OriginalFileName),
                        ImageCrop = new int[] { Avatar.ImageCropInfo.NaturalCropMaskLeft, Avatar.ImageCropInfo.NaturalCropMaskTop, Avatar.ImageCropInfo.NaturalCropMaskWidth, Avatar.ImageCropInfo.NaturalCropMaskHeight },
                        FileData = Avatar.ImageSourceBytes,
                    };
                    ChangedUser.Avatar.Entity = _image;
                    break;
            }
        }

        /// <summary>
        /// Runs after a successful save, when ChangedUser is the server's copy. It points the
        /// cropper's default image at the stored avatar URL and calls Revert so the cropper returns
        /// to that image.
        /// </summary>
        private async Task PostprocessImages()
        {
            if (ChangedUser.Avatar.Entity != null)
            {
                Avatar.DefaultImageUrl = ChangedUser.Avatar.Entity.Url;
                await Avatar.Revert();
            }
        }

        /// <summary>
        /// Saves the profile panel. Every field is validated even after one fails. Then a clone of
        /// the current user gets the new values and the avatar change and is posted to the content
        /// URL for the user's runtime type. On status 200, the server's returned user replaces the
        /// cached and current user.
        /// </summary>
        private async Task SubmitChanges()
        {
            bool valid = true;
            // The label is saved so it can be restored after the spinner and percentage text.
            string buttonText = saveButtonText;
            // resultId ties the result markup made here to the later FadeOutResult call for this
            // attempt.
            string resultId = Guid.NewGuid().ToString();
            // Clears any earlier result before the attempt starts.
            errorMessage = StateService.CreateResult(IStateService.ResultType.None);
            saveButtonText = "<i class=\"far fa-sync fa-spin\"></i> Saving";
            // Renders now so the spinner shows before the awaits below.
            StateHasChanged();

            // The Validate call is on the left of && so it runs for every field, showing each
            // field's own error, even once valid is false. With the operands swapped, the later
            // fields would be skipped.
            valid = await FirstName.Validate() && valid;
            valid = await LastName.Validate() && valid;
            valid = await JobTitle.Validate() && valid;
            valid = await Location.Validate() && valid;
            valid = await Avatar.Validate() && valid;

            if (valid == true)
            {
                // clone the user
                ChangedUser = StateService.CurrentUser.Clone();

                // any image updates?
                PreprocessImages();

                // apply changes
                ChangedUser.FirstName = FirstName.Value;
                ChangedUser.LastName = LastName.Value;
                ChangedUser.JobTitle = JobTitle.Value;
                ChangedUser.Location = Location.Value;
                // The notification flag is copied only when email is in use and the checkbox was
                // rendered and captured. Otherwise the clone keeps the current user's value.
                if (EmailSettings != null && EmailSettings.UseEmail && EmailNotifications != null)
                {
                    ChangedUser.EmailNotifications = EmailNotifications.Value;
                }

                try
                {
                    // The route is built from the current user's runtime type name. The progress
                    // callback rewrites the button text and re-renders, e.g. pct 0 gives "Saving"
                    // and pct 45 gives "Saving 45%".
                    var _apiResult = await DataService.PostAsync(APIRouteService.ContentUrl(StateService.CurrentUser.GetType().Name), ChangedUser, progressDelegateMethod: async (int pct) => {
                        saveButtonText = "<i class=\"far fa-sync fa-spin\"></i> Saving" + (pct == 0 ? "" : " " + pct.ToString() + "%");
                        StateHasChanged();
                        // Only there so the lambda has an await; it completes at once.
                        await Task.FromResult<object>(null);
                    });
                    // A null result is reported as no response, while a thrown exception is caught
                    // below and reported as the server being unavailable.
                    if (_apiResult != null)
                    {
                        if (_apiResult.Status.Code == 200)
                        {
                            // The server's copy is stored, not the local clone, so values it sets
                            // (such as the stored avatar URL) reach the cache and the header.
                            UserBase _user = (UserBase)_apiResult.Result;

                            // any images to reset?
                            ChangedUser = _user;
                            // ChangedUser must hold the server copy before this call, since
                            // PostprocessImages reads the stored avatar URL from it. After that,
                            // the cache entry is removed before the new one is added, and
                            // SetCurrentUser runs last, so cache and current user end up holding
                            // the same object.
                            await PostprocessImages();

                            // remove any old user from cache
                            await DataService.CacheRemove("authContent", "user");

                            // add the new user to cache
                            await DataService.CacheAdd("authContent", "user", _user);

                            // set current user
                            await DataService.SetCurrentUser(_user);

                            errorMessage = StateService.CreateResult(IStateService.ResultType.Success, "Profile updated!", resultId);
                        }
                        else
                        {
                            // Any status other than 200 shows the server's own message.
                            errorMessage = StateService.CreateResult(IStateService.ResultType.Failure, _apiResult.Status.Message, resultId);
                        }
                    }
                    else
                    {
                        errorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The server did not respond", resultId);
                    }
                }
                catch
                {
                    errorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The server is unavailable", resultId);
                }
            }

            // Reached on every path, including failed validation, so the button label is restored
            // and the header state is refreshed each time.
            saveButtonText = buttonText;
            StateHasChanged();
            StateService.UpdateHeaderState();
            // A result without "result hide" stays for 3 seconds. It is then faded through
            // FadeOutResult by its resultId, and after another second it is replaced with an empty
            // result and re-rendered.
            if (errorMessage.Contains("result hide") == false)
            {
                await Task.Delay(3000);
                await StateService.FadeOutResult(resultId);
                await Task.Delay(1000);
                errorMessage = StateService.CreateResult(IStateService.ResultType.None);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Changes the username by validating the one field, posting a clone with the new username
        /// and, on 200, making that local clone the current user. Unlike SubmitChanges, it does not
        /// touch the cache or read the server's returned user. A 409 status is shown as the name
        /// being taken.
        /// </summary>
        private async Task SubmitChangeUsername()
        {
            string buttonText = changeUsernameButtonText;
            string resultId = Guid.NewGuid().ToString();
            changeUsernameErrorMessage = StateService.CreateResult(IStateService.ResultType.None);
            changeUsernameButtonText = "<i class=\"far fa-sync fa-spin\"></i> Changing";
            StateHasChanged();

            var valid = await Username.Validate();
            if (valid == true)
            {
                // apply username change
                ChangedUser = StateService.CurrentUser.Clone();
                ChangedUser.Username = Username.Value;

                try
                {
                    // Same route and progress text as SubmitChanges, but written into this panel's
                    // button label.
                    var _apiResult = await DataService.PostAsync(APIRouteService.ContentUrl(StateService.CurrentUser.GetType().Name), ChangedUser, progressDelegateMethod: async (int pct) => {
                        changeUsernameButtonText = "<i class=\"far fa-sync fa-spin\"></i> Saving" + (pct == 0 ? "" : " " + pct.ToString() + "%");
                        StateHasChanged();
                        await Task.FromResult<object>(null);
                    });
                    if (_apiResult != null)
                    {
                        if (_apiResult.Status.Code == 200)
                        {
                            await DataService.SetCurrentUser(ChangedUser);
                            changeUsernameErrorMessage = StateService.CreateResult(IStateService.ResultType.Success, "Username changed!", resultId);
                        }
                        else if (_apiResult.Status.Code == 409)
                        {
                            changeUsernameErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "That username is already in use", resultId);
                        }
                        else
                        {
                            changeUsernameErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, _apiResult.Status.Message, resultId);
                        }
                    }
                    else
                    {
                        changeUsernameErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "Server did not respond", resultId);
                    }
                }
                catch
                {
                    // Any exception from the post ends up here with a generic failure message.
                    changeUsernameErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The request failed", resultId);
                }
            }

            changeUsernameButtonText = buttonText;
            StateHasChanged();
            if (changeUsernameErrorMessage.Contains("result hide") == false)
            {
                await Task.Delay(3000);
                await StateService.FadeOutResult(resultId);
                await Task.Delay(1000);
                changeUsernameErrorMessage = StateService.CreateResult(IStateService.ResultType.None);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Changes the password in two server calls. First the current password is checked by
        /// authenticating with the current username. Only on 200 is the signed-in state refreshed
        /// and the clone carrying the new password posted.
        /// </summary>
        private async Task SubmitChangePassword()
        {
            var valid = true;
            string buttonText = changePasswordButtonText;
            string resultId = Guid.NewGuid().ToString();
            changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.None);
            changePasswordButtonText = "<i class=\"far fa-sync fa-spin\"></i> Changing";
            StateHasChanged();

            // validate current password
            valid = await CurrentPassword.Validate() && valid;
            valid = await Password1.Validate() && valid;
            // Password2 must equal Password1's value at this moment, so a mismatch fails
            // validation with its own message and no request is made.
            valid = await Password2.Validate(
                new CsTextbox.CsTextboxOptions
                {
                    MustMatchValue = Password1.Value,
                    MustMatchText = "Passwords do not match"
                }) && valid;

            if (valid == true)
            {
                // apply password change
                ChangedUser = StateService.CurrentUser.Clone();
                ChangedUser.Password = Password1.Value;

                try
                {
                    // validate current password
                    var _apiCheckResult = await DataService.GetAsync(APIRouteService.AuthenticateUrl(), new Dictionary<string, object>
                    {
                        { "username", StateService.CurrentUser.Username },
                        { "password", CurrentPassword.Value }
                    });
                    if (_apiCheckResult != null)
                    {
                        // Status 200 means the current password was accepted; any other status is
                        // shown as the password not being verified. The authentication result's
                        // user and access token are stored as the signed-in state before the save,
                        // and the save's route then comes from that user's type name.
                        if (_apiCheckResult.Status.Code == 200)
                        {
                            // get auth results
                            AuthResult<UserBase> _auth = (AuthResult<UserBase>)_apiCheckResult.Result;

                            // set signed in state
                            await StateService.SetSignedIn(_auth.User, _auth.AccessToken);

                            // update password and save changes
                            var _apiResult = await DataService.PostAsync(APIRouteService.ContentUrl(StateService.CurrentUser.GetType().Name), ChangedUser, progressDelegateMethod: async (int pct) => {
                                changePasswordButtonText = "<i class=\"far fa-sync fa-spin\"></i> Saving" + (pct == 0 ? "" : " " + pct.ToString() + "%");
                                StateHasChanged();
                                await Task.FromResult<object>(null);
                            });
                            if (_apiResult != null)
                            {
                                if (_apiResult.Status.Code == 200)
                                {
                                    // A successful save changes only the result message here; the
                                    // current user and cache are left as they are.
                                    changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Success, "Password changed!", resultId);
                                }
                                else
                                {
                                    changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, _apiResult.Status.Message, resultId);
                                }
                            }
                            else
                            {
                                changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "Server did not respond", resultId);
                            }
                        }
                        else
                        {
                            changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "Could not verify current password", resultId);
                        }
                    }
                }
                catch
                {
                    changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The request failed", resultId);
                }
            }

            changePasswordButtonText = buttonText;
            StateHasChanged();
            if (changePasswordErrorMessage.Contains("result hide") == false)
            {
                await Task.Delay(3000);
                await StateService.FadeOutResult(resultId);
                await Task.Delay(1000);
                changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.None);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Starts an email change rather than completing it. The new address is validated and sent
        /// encrypted, together with the user's type name, to ask whether it is free. On 200, the
        /// plain address is kept in StateService.NewEmail before moving to the change-email route.
        /// </summary>
        private async Task ChangeEmail()
        {
            var valid = true;
            string buttonText = changeEmailButtonText;
            string resultId = Guid.NewGuid().ToString();
            // Unlike the other submit methods, this try also covers the setup and validation, so a
            // throw there is reported as the server being unavailable.
            try
            {
                changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.None);
                changeEmailButtonText = "<i class=\"far fa-sync fa-spin\"></i> Requesting";
                StateHasChanged();

                // validate email
                valid = await Email.Validate() && valid;

                // Only the encrypted form of the address goes into the request; the plain address
                // stays in StateService.
                if (valid == true)
                {
                    // encrypt email
                    string _encrypted = Secrets.Encrypt(Email.Value, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");

                    // check if email has been taken
                    var _apiResult = await DataService.GetAsync(APIRouteService.RequestEmailChangeUrl(), new Dictionary<string, object>
                    {
                        { "email", _encrypted },
                        { "type", StateService.CurrentUser.GetType().Name }
                    });
                    if (_apiResult != null)
                    {
                        if (_apiResult.Status.Code == 200)
                        {
                            // redirect to form to enter code
                            StateService.NewEmail = Email.Value;
                            // forceLoad is false, so the app navigates without a full page reload.
                            NavigationManager.NavigateTo(ClientRoutes.ChangeEmailUrl(), false);
                        }
                        else if (_apiResult.Status.Code == 409)
                        {
                            // A 409 status is shown as the address already being in use.
                            changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "That email address is already in use", resultId);
                        }
                        else
                        {
                            changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, _apiResult.Status.Message, resultId);
                        }
                    }
                    else
                    {
                        changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The server did not respond", resultId);
                    }
                }
            }
            catch
            {
                changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The server is unavailable", resultId);
            }

            // Also reached after navigating away, so the label is restored and the fade logic runs
            // on the same terms as in the other panels.
            changeEmailButtonText = buttonText;
            StateHasChanged();
            if (changeEmailErrorMessage.Contains("result hide") == false)
            {
                await Task.Delay(3000);
                await StateService.FadeOutResult(resultId);
                await Task.Delay(1000);
                changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.None);
                StateHasChanged();
            }
        }
        #endregion

        #region " feather "
        #region " base component overrides "
        /// <summary>
        /// Loads everything the form needs, once, after the first render. That first render always
        /// shows the loading component because EmailSettings is still null. Nothing is loaded
        /// unless the user is authenticated after EnsureUserAuthenticated.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender == true)
            {
                await StateService.EnsureUserAuthenticated();
                if (StateService.IsAuthenticated)
                {
                    var _okta = await StateService.GetSetting<AuthenticationOktaSettings>();
                    // Set before the StateHasChanged below, so the first render of the form
                    // already hides the extra panels and makes the textboxes read-only when
                    // OktaEnabled is true.
                    OktaEnabled = _okta.UseOkta;

                    EmailSettings = await StateService.GetSetting<NotificationsEmailSettings>();

                    // get the most recent user data from the server
                    var _apiResult = await DataService.GetAsync(APIRouteService.ValidateTokenUrl());
                    // Refreshes the current user from the token-validation route. On a null result
                    // or another status, the form still renders with the user already in
                    // StateService.
                    if (_apiResult != null && _apiResult.Status.Code == 200)
                    {
                        // The result is cast to Garmerio.Core.Models.User. Then the cached and
                        // current user are replaced in the same order as after a profile save.
                        Garmerio.Core.Models.User _member = (Garmerio.Core.Models.User)_apiResult.Result;

                        // remove any old user from cache
                        await DataService.CacheRemove("authContent", "user");

                        // add the new user to cache
                        await DataService.CacheAdd("authContent", "user", _member);

                        // set current user
                        await DataService.SetCurrentUser((UserBase)_member);
                    }

                    // Re-renders once the settings are in place, switching from the loading
                    // component to the form.
                    StateHasChanged();
                }
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Prepares state before the first render, when no component references exist yet.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // ChangedUser starts as an empty instance of the user's kind: a Member when the
            // current user is one, otherwise the API User type. Each submit replaces it with a
            // clone before use.
            ChangedUser = (StateService.CurrentUser is Member) ? new Member() : new Garmerio.API.Models.User.User();
            // Result strings start as empty results so the button rows have markup to render.
            errorMessage = StateService.CreateResult(IStateService.ResultType.None);
            changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.None);
            changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.None);
        }

        /// <summary>
        /// Shows the form only once EmailSettings is loaded and the user is authenticated;
        /// otherwise it shows the loading component. Sequence numbers 0 to 9 belong to one branch
        /// and 10 to 11 to the other, so the renderer never matches frames across the two branches.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (EmailSettings != null && StateService.IsAuthenticated)
            {
                string memberName = StateService.GetContentName(typeof(Member), false);

                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "cs-profile", true);
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "role", "form");
                builder.OpenComponent<CsGrid>(4);
                builder.AddAttribute(5, "TabpCols", "1fr 1fr");
                builder.AddAttribute(6, "RowGap", "1.5rem");
                builder.AddAttribute(7, "TabpRowGap", "1.5rem");
                builder.AddAttribute(8, "TabpColGap", "1.5rem");
                builder.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
                {
                    // The profile panel is always shown in the form; the other three panels render
                    // only when OktaEnabled is false.
                    RenderProfilePanel(grid, memberName);

                    if (OktaEnabled == false)
                    {
                        RenderUsernamePanel(grid);
                        RenderPasswordPanel(grid);
                        RenderEmailPanel(grid);
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<CsLoading>(10);
                builder.AddAttribute(11, "NoOuterMargin", true);
                builder.CloseComponent();
            }
        }
        #endregion

        #region " rendering "
        /// <summary>
        /// Builds the full-width profile panel. It holds a heading row, then a two-column grid with
        /// the text fields in one item, the photo cropper in the next and the save button row
        /// spanning both columns.
        /// </summary>
        private void RenderProfilePanel(RenderTreeBuilder builder, string memberName)
        {
            builder.OpenComponent<CsGridItem>(0);
            builder.AddAttribute(1, "TabpColStart", "1");
            builder.AddAttribute(2, "TabpColEnd", "-1");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsGenericPanel>(0);
                item.AddAttribute(1, "CssClass", "cs-system-panel");
                item.AddAttribute(2, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenElement(0, "div");
                    panel.AddAttribute(1, "cs-row", true);
                    panel.OpenComponent<CsHeading>(2);
                    panel.AddAttribute(3, "HeadingTag", "h1");
                    panel.AddAttribute(4, "HeadingIcon", "fal fa-user-circle");
                    panel.AddAttribute(5, "HeadingText", "Profile");
                    panel.CloseComponent();
                    panel.CloseElement();

                    panel.OpenComponent<CsGrid>(6);
                    panel.AddAttribute(7, "TabpCols", "1fr 1fr");
                    panel.AddAttribute(8, "RowGap", "1.5rem");
                    panel.AddAttribute(9, "TabpColGap", "3rem");
                    panel.AddAttribute(10, "ChildContent", (RenderFragment)(columns =>
                    {
                        // profile fields
                        columns.OpenComponent<CsGridItem>(0);
                        columns.AddAttribute(1, "ChildContent", (RenderFragment)(fieldsItem =>
                        {
                            fieldsItem.OpenComponent<CsGrid>(0);
                            fieldsItem.AddAttribute(1, "RowGap", "1.5rem");
                            // RenderProfileFields is used directly as the grid's content, so it
                            // writes into that grid's own builder with numbering from 0.
                            fieldsItem.AddAttribute(2, "ChildContent", (RenderFragment)RenderProfileFields);
                            fieldsItem.CloseComponent();
                        }));
                        columns.CloseComponent();

                        // photo
                        columns.OpenComponent<CsGridItem>(2);
                        columns.AddAttribute(3, "ChildContent", (RenderFragment)(photoItem => RenderAvatarCropper(photoItem, memberName)));
                        columns.CloseComponent();

                        // save button
                        RenderButtonRow(columns, 4, true, "signup-button", SubmitChanges, saveButtonText, errorMessage);
                    }));
                    panel.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes the four textboxes at sequence numbers 0, 2, 4 and 6, because each
        /// RenderProfileTextbox call uses its number and the next one; the checkbox then takes 8
        /// and 9. Field values come from StateService.CurrentUser at render time.
        /// </summary>
        private void RenderProfileFields(RenderTreeBuilder builder)
        {
            RenderProfileTextbox(builder, 0, StateService.CurrentUser.FirstName, "First Name", null, true, "First name is required", value => FirstName = value);
            RenderProfileTextbox(builder, 2, StateService.CurrentUser.LastName, "Last Name", null, true, "Last name is required", value => LastName = value);
            RenderProfileTextbox(builder, 4, StateService.CurrentUser.JobTitle, "Job Title", null, false, null, value => JobTitle = value);
            RenderProfileTextbox(builder, 6, StateService.CurrentUser.Location, "Location", "City, state, or region", false, null, value => Location = value);

            // The notification checkbox appears only when email is in use and the
            // EmailNotifications setting is false. SubmitChanges reads it under the UseEmail test
            // plus a null check.
            if (EmailSettings != null && EmailSettings.UseEmail && EmailSettings.EmailNotifications == false)
            {
                builder.OpenComponent<CsGridItem>(8);
                builder.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<CsCheckbox>(0);
                    item.AddAttribute(1, "Value", StateService.CurrentUser.EmailNotifications);
                    item.AddAttribute(2, "TabpHorizontalLabelColumnWidthRem", 10d);
                    item.AddAttribute(3, "Label", "Email Notifications");
                    item.AddAttribute(4, "TrueLabel", "Yes");
                    item.AddAttribute(5, "FalseLabel", "No");
                    item.AddComponentReferenceCapture(6, reference => EmailNotifications = (CsCheckbox)reference);
                    item.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Writes one grid item holding a CsTextbox; the item takes sequence and sequence + 1 from
        /// the caller. Inside, the numbers are fixed: a null Help or RequiredText is skipped,
        /// leaving slot 4 or 9 unused rather than shifting later ones. capture receives the
        /// component so the caller can store it in its field.
        /// </summary>
        private void RenderProfileTextbox(RenderTreeBuilder builder, int sequence, string value, string label, string help, bool required, string requiredText, Action<CsTextbox> capture)
        {
            builder.OpenComponent<CsGridItem>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsTextbox>(0);
                item.AddAttribute(1, "Value", value);
                item.AddAttribute(2, "TabpHorizontalLabelColumnWidthRem", 10d);
                item.AddAttribute(3, "Label", label);
                if (help != null)
                {
                    item.AddAttribute(4, "Help", help);
                }
                // Every profile field gets length bounds of 3 to 100, passed as strings, and is
                // read-only whenever OktaEnabled is true.
                item.AddAttribute(5, "MinLength", "3");
                item.AddAttribute(6, "MaxLength", "100");
                item.AddAttribute(7, "Required", required);
                item.AddAttribute(8, "ReadOnly", OktaEnabled);
                if (requiredText != null)
                {
                    item.AddAttribute(9, "RequiredText", requiredText);
                }
                item.AddComponentReferenceCapture(10, reference => capture((CsTextbox)reference));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Reads the current user's avatar; with none, the file name and URLs are empty strings.
        /// With one, the same URL is passed twice: with size=original as the crop source and with
        /// size=small as the displayed image.
        /// </summary>
        private void RenderAvatarCropper(RenderTreeBuilder builder, string memberName)
        {
            ContentImage _avatar = StateService.CurrentUser.Avatar.Entity;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrapped");
            builder.OpenComponent<CsImageCropper>(2);
            builder.AddAttribute(3, "TabpHorizontalLabelColumnWidthRem", 10d);
            builder.AddAttribute(4, "OriginalFileName", _avatar != null ? _avatar.Filename : "");
            builder.AddAttribute(5, "OriginalImageUrl", _avatar != null ? _avatar.Url + "?size=original" : "");
            builder.AddAttribute(6, "ImageSource", _avatar != null ? _avatar.Url + "?size=small" : "");
            builder.AddAttribute(7, "Label", "Photo");
            builder.AddAttribute(8, "Help", "Optional photo shown to other " + Strings.PluralizeNoun(memberName.ToLower(), 0));
            builder.AddAttribute(9, "FileTypeExtensions", "jpg,jpeg,png,gif");
            builder.AddAttribute(10, "MaxFileSizeMb", 2);
            // A required aspect ratio of 1 makes the crop square; uploads are limited to the
            // listed extensions and to 2 MB.
            builder.AddAttribute(11, "RequiredAspectRatio", (double?)1d);
            builder.AddAttribute(12, "MaxCanvasWidthRems", 20.75);
            builder.AddAttribute(13, "TabpMaxCanvasWidthRems", 35d);
            builder.AddAttribute(14, "MaxCanvasHeightRems", 17d);
            builder.AddAttribute(15, "TabpMaxCanvasHeightRems", 20.75);
            builder.AddComponentReferenceCapture(16, reference => Avatar = (CsImageCropper)reference);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence 100 so it cannot collide with the profile panel's 0 and 1 in the same
        /// grid. The body shows the current username read-only, then an empty New Username box with
        /// a 5-character minimum, then the button row at 4.
        /// </summary>
        private void RenderUsernamePanel(RenderTreeBuilder builder)
        {
            RenderSystemPanel(builder, 100, "fal fa-id-card", "Change Username", null, body =>
            {
                RenderCurrentValue(body, 0, "Current Username", StateService.CurrentUser.Username);

                body.OpenComponent<CsGridItem>(2);
                body.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<CsTextbox>(0);
                    item.AddAttribute(1, "Value", "");
                    item.AddAttribute(2, "TabpHorizontalLabelColumnWidthRem", 12d);
                    item.AddAttribute(3, "Label", "New Username");
                    item.AddAttribute(4, "MinLength", "5");
                    item.AddAttribute(5, "MaxLength", "100");
                    item.AddAttribute(6, "Required", true);
                    item.AddAttribute(7, "RequiredText", "Username is required");
                    item.AddComponentReferenceCapture(8, reference => Username = (CsTextbox)reference);
                    item.CloseComponent();
                }));
                body.CloseComponent();

                RenderButtonRow(body, 4, false, "change-username-button", SubmitChangeUsername, changeUsernameButtonText, changeUsernameErrorMessage);
            });
        }

        /// <summary>
        /// Uses sequence 200, with three required password boxes at 0, 2 and 4 and the button row
        /// at 6. The boxes are captured into CurrentPassword, Password1 and Password2 for
        /// SubmitChangePassword.
        /// </summary>
        private void RenderPasswordPanel(RenderTreeBuilder builder)
        {
            RenderSystemPanel(builder, 200, "fal fa-key", "Change Password", "If you leave these fields empty your password will not be changed.", body =>
            {
                RenderPasswordTextbox(body, 0, "Current Password", null, "Current password is required", value => CurrentPassword = value);
                RenderPasswordTextbox(body, 2, "New Password", null, "New password is required", value => Password1 = value);
                RenderPasswordTextbox(body, 4, "Just In Case...", "Enter the new password again", "You must confirm the new password", value => Password2 = value);

                RenderButtonRow(body, 6, false, "change-password-button", SubmitChangePassword, changePasswordButtonText, changePasswordErrorMessage);
            });
        }

        /// <summary>
        /// Like RenderProfileTextbox, but with no starting value, a password input, always required
        /// and no length bounds; only Help is optional.
        /// </summary>
        private void RenderPasswordTextbox(RenderTreeBuilder builder, int sequence, string label, string help, string requiredText, Action<CsTextbox> capture)
        {
            builder.OpenComponent<CsGridItem>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsTextbox>(0);
                item.AddAttribute(1, "TabpHorizontalLabelColumnWidthRem", 12d);
                item.AddAttribute(2, "Label", label);
                if (help != null)
                {
                    item.AddAttribute(3, "Help", help);
                }
                item.AddAttribute(4, "InputType", "password");
                item.AddAttribute(5, "Required", true);
                item.AddAttribute(6, "RequiredText", requiredText);
                item.AddComponentReferenceCapture(7, reference => capture((CsTextbox)reference));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence 300. The New Email box uses an email input with a 6 to 100 length range,
        /// and the button row gets no id.
        /// </summary>
        private void RenderEmailPanel(RenderTreeBuilder builder)
        {
            RenderSystemPanel(builder, 300, "fal fa-envelope-open-text", "Change Email", "We'll send your new address a confirmation code before making the change.", body =>
            {
                RenderCurrentValue(body, 0, "Current Email", StateService.CurrentUser.Email);

                body.OpenComponent<CsGridItem>(2);
                body.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<CsTextbox>(0);
                    item.AddAttribute(1, "Value", "");
                    item.AddAttribute(2, "TabpHorizontalLabelColumnWidthRem", 12d);
                    item.AddAttribute(3, "Label", "New Email");
                    item.AddAttribute(4, "Help", "We will email a code to the new address to confirm the change");
                    item.AddAttribute(5, "MinLength", "6");
                    item.AddAttribute(6, "MaxLength", "100");
                    item.AddAttribute(7, "InputType", "email");
                    item.AddAttribute(8, "Required", true);
                    item.AddAttribute(9, "RequiredText", "Email is required");
                    item.AddComponentReferenceCapture(10, reference => Email = (CsTextbox)reference);
                    item.CloseComponent();
                }));
                body.CloseComponent();

                RenderButtonRow(body, 4, false, null, ChangeEmail, changeEmailButtonText, changeEmailErrorMessage);
            });
        }

        /// <summary>
        /// Shared frame for the three lower panels: a grid item at sequence and sequence + 1
        /// holding a panel. The panel has an h3 heading, an optional intro paragraph, and a grid
        /// into which the caller's body fragment renders with its own numbering from 0.
        /// </summary>
        private void RenderSystemPanel(RenderTreeBuilder builder, int sequence, string headingIcon, string headingText, string introText, RenderFragment body)
        {
            builder.OpenComponent<CsGridItem>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsGenericPanel>(0);
                item.AddAttribute(1, "CssClass", "cs-system-panel");
                item.AddAttribute(2, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenElement(0, "div");
                    panel.AddAttribute(1, "cs-row", true);
                    panel.OpenComponent<CsHeading>(2);
                    panel.AddAttribute(3, "ShowBottomMargin", true);
                    panel.AddAttribute(4, "HeadingTag", "h3");
                    panel.AddAttribute(5, "HeadingIcon", headingIcon);
                    panel.AddAttribute(6, "HeadingText", headingText);
                    panel.CloseComponent();
                    if (introText != null)
                    {
                        panel.OpenElement(7, "p");
                        panel.AddContent(8, introText);
                        panel.CloseElement();
                    }
                    panel.CloseElement();

                    panel.OpenComponent<CsGrid>(9);
                    panel.AddAttribute(10, "RowGap", "1.5rem");
                    panel.AddAttribute(11, "ChildContent", body);
                    panel.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows an existing value through a CsTextbox in LabelMode; no reference is captured,
        /// since nothing reads it back.
        /// </summary>
        private void RenderCurrentValue(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            builder.OpenComponent<CsGridItem>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<CsTextbox>(0);
                item.AddAttribute(1, "Label", label);
                item.AddAttribute(2, "Value", value);
                item.AddAttribute(3, "TabpHorizontalLabelColumnWidthRem", 12d);
                item.AddAttribute(4, "LabelMode", true);
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes a grid item with a button followed by the result markup. With spanAllColumns, the
        /// item runs from the first column line to the last (-1). buttonText and resultMessage both
        /// go in as MarkupString, which is why the spinner HTML shows as an icon.
        /// </summary>
        private void RenderButtonRow(RenderTreeBuilder builder, int sequence, bool spanAllColumns, string buttonId, Func<Task> onClick, string buttonText, string resultMessage)
        {
            builder.OpenComponent<CsGridItem>(sequence);
            if (spanAllColumns)
            {
                builder.AddAttribute(sequence + 1, "ColStart", "1");
                builder.AddAttribute(sequence + 1, "ColEnd", "-1");
            }
            builder.AddAttribute(sequence + 1, "CssClass", "button-row");
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenElement(0, "button");
                if (buttonId != null)
                {
                    row.AddAttribute(1, "id", buttonId);
                }
                // Creating the callback with this as receiver makes Blazor re-render this
                // component when onClick's task completes, in addition to the StateHasChanged
                // calls inside the handlers.
                row.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                row.AddContent(3, (MarkupString)buttonText);
                row.CloseElement();
                row.AddContent(4, (MarkupString)resultMessage);
            }));
            builder.CloseComponent();
        }
        #endregion

        #region " life cycle events "
        #endregion

        #region " event handlers "
        #endregion
        #endregion
    }
}
