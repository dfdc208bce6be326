/*
 * Renders and runs a signed-in account's profile page with three panels: profile details with a
 * cropped avatar, a password change, and an email change request. The render methods capture
 * references to the textbox and cropper components, and the three click handlers read those
 * references, validate them and send requests through DataService. Before the profile and password
 * handlers write any fields, they clone StateService.CurrentUser into a working copy whose type
 * (Member or User) also picks the endpoint, so SetMemberOrUser must run before anything is written
 * through GetMemberOrUser. Each handler swaps its button caption for a spinner, stores a result
 * markup string, and later fades and clears it. After the first render the access token is checked
 * again and the cached current user is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Garmerio;
using Garmerio.Services;
using Garmerio.Core.Models;
using Garmerio.API.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Components;
using Garmerio.Components.UI;
using Garmerio.Components.FormInput;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using Tewr.Blazor.FileReader;
using User = Garmerio.API.Models.User.User;

namespace Garmerio.Components.Authentication
{
    /// <summary>
    /// The component builds its render tree directly in code. All visible state lives in fields, so
    /// calling StateHasChanged is enough to show progress captions and results.
    /// </summary>
    public class ProfileComponent : ComponentBase
    {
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

        private Guid WrapperId = Guid.NewGuid();

        /// <summary>
        /// Captions are rendered as raw markup. Each handler saves its caption, replaces it with a
        /// spinner icon snippet while it works, and puts the saved caption back afterwards.
        /// </summary>
        public string saveButtonText = "Update Profile";
        public string changeEmailButtonText = "Use New Email Address";
        public string changePasswordButtonText = "Change Password";

        /// <summary>
        /// These references are set by AddComponentReferenceCapture when the panels render. They
        /// stay null until the authenticated branch of BuildRenderTree has rendered once, so the
        /// click handlers rely on that render having happened.
        /// </summary>
        SfTextboxComponent Email { get; set; }
        SfTextboxComponent FirstName { get; set; }
        SfTextboxComponent LastName { get; set; }
        SfTextboxComponent JobTitle { get; set; }
        SfTextboxComponent Location { get; set; }
        SfTextboxComponent CurrentPassword { get; set; }
        SfTextboxComponent Password1 { get; set; }
        SfTextboxComponent Password2 { get; set; }
        SfImageCropperComponent Avatar { get; set; }

        /// <summary>
        /// This working copy is posted when the current user is a Member. OnInitializedAsync sets
        /// it to an empty instance, and each profile or password submit replaces it with a clone.
        /// </summary>
        Member ChangedMember { get; set; }
        
        /// <summary>
        /// This working copy is posted for any current user that is not a Member, and it follows
        /// the same lifecycle as ChangedMember.
        /// </summary>
        User ChangedUser { get; set; }

        /// <summary>
        /// Each string holds result markup from StateService.CreateResult and is rendered under its
        /// panel's button. When the string contains "result hide", the handlers skip the timed
        /// fade-out.
        /// </summary>
        string errorMessage { get; set; }
        string changeEmailErrorMessage { get; set; }
        string changePasswordErrorMessage { get; set; }
        
        /// <summary>
        /// Turns the cropper's status into the avatar entity on the working copy, writing through
        /// GetMemberOrUser, so it must run after SetMemberOrUser. Unchanged leaves the cloned
        /// avatar alone, Deleted clears the entity and the cropper's default URL, and any other
        /// status builds a new ContentImage.
        /// </summary>
        void PreprocessImages()
        {
            if(Avatar.Status != SfImageCropperComponent.CropperStatus.Unchanged)
            {
                if(Avatar.Status == SfImageCropperComponent.CropperStatus.Deleted)
                {
                    Avatar.DefaultImageUrl = string.Empty;
                    GetMemberOrUser().Avatar.Entity = null;
                }
                else
                {
                    ContentImage newImage = new ContentImage();
                    // A newly picked file name wins. If none was picked and the image was only
                    // re-cropped, the cropper's original file name is kept.
                    newImage.Filename = Avatar.FileName.HasValue() ? Avatar.FileName : Avatar.OriginalFileName;
                    // The crop rectangle is stored as left, top, width, height from the cropper's
                    // natural crop mask. For example, a 400 by 400 mask at offset 50, 20 gives
                    // {50, 20, 400, 400}.
                    newImage.ImageCrop = new[]
                    {
                        Avatar.ImageCropInfo.NaturalCropMaskLeft, 
                        Avatar.ImageCropInfo.NaturalCropMaskTop, 
                        Avatar.ImageCropInfo.NaturalCropMaskWidth,
                        Avatar.ImageCropInfo.NaturalCropMaskHeight
                    };
                    // The source bytes and the crop values are sent together inside the posted
                    // entity.
                    newImage.FileData = Avatar.ImageSourceBytes;

                    GetMemberOrUser().Avatar.Entity = newImage;                
                }
            }
        }

        /// <summary>
        /// Runs only after a successful profile save. It points the cropper at the working copy's
        /// avatar URL and calls Revert on it. The URL comes from the local entity, not from the
        /// entity in the API response.
        /// </summary>
        async Task PostprocessImages()
        {
            if(GetMemberOrUser().Avatar.Entity is not null)
            {
                Avatar.DefaultImageUrl = GetMemberOrUser().Avatar.Entity.Url;
                await Avatar.Revert();
            }
        }

        /// <summary>
        /// Returns ChangedMember when the current user is a Member and ChangedUser otherwise. If
        /// SetMemberOrUser has not run yet, this is the empty placeholder created in
        /// OnInitializedAsync.
        /// </summary>
        UserBase GetMemberOrUser()
        {
            UserBase userBase;
            if(StateService.CurrentUser is Member) 
            { 
                userBase = ChangedMember;
            } 
            else 
            { 
                userBase = ChangedUser;
            }
            return userBase;
        }

        /// <summary>
        /// Replaces the matching working copy with Clone() of the current user, so edits go onto
        /// the clone rather than onto StateService.CurrentUser itself. Anything that is not a
        /// Member is cast to User.
        /// </summary>
        void SetMemberOrUser()
        {
            if(StateService.CurrentUser is Member) 
            { 
                ChangedMember = ((Member)StateService.CurrentUser).Clone();
            } 
            else 
            { 
                ChangedUser = ((User)StateService.CurrentUser).Clone();
            }
        }

        /// <summary>
        /// Saves the profile panel in this order: clear the result, show the spinner, validate five
        /// inputs, clone, apply the avatar and text fields, post, and on status 200 refresh the
        /// cache and the current user from the response.
        /// </summary>
        private async Task SubmitChanges()
        {
            bool valid = true;

            string buttonText = saveButtonText;
            string resultId = Guid.NewGuid().ToString();

            // Clears the previous result so an old message is not shown next to the spinner.
            errorMessage = StateService.CreateResult(IStateService.ResultType.None, string.Empty, string.Empty);

            saveButtonText = "<i class=\"far fa-sync fa-spin\"></i> Saving";

            // Renders now so the spinner shows before the first await on validation.
            StateHasChanged();

            // The await comes before && valid, so every field runs its own validation and shows
            // its own message even after an earlier field has failed.
            valid = await FirstName.Validate() && valid;
            valid = await LastName.Validate() && valid;
            valid = await JobTitle.Validate() && valid;
            valid = await Location.Validate() && valid;

            valid = await Avatar.Validate() && valid;
            
            if (valid)
            {
                // The clone has to exist before PreprocessImages and the field assignments below,
                // because both write through GetMemberOrUser.
                SetMemberOrUser();

                PreprocessImages();

                GetMemberOrUser().FirstName = FirstName.Value;
                GetMemberOrUser().LastName = LastName.Value;
                GetMemberOrUser().JobTitle = JobTitle.Value;
                GetMemberOrUser().Location = Location.Value;
                
                try 
                {
                    APIResponse response;   

                    // The same runtime type test as GetMemberOrUser picks both the URL and the
                    // generic payload type, so the posted object and the endpoint always match.
                    if(StateService.CurrentUser is Member) 
                    {
                        // The final lambda reports progress. It adds the percentage to the
                        // caption, so pct 45 gives "Saving 45%" and pct 0 shows no number, and it
                        // re-renders on every report. The other arguments are passed as they
                        // stand.
                        response = await DataService.PostAsync<Member>(APIRouteService.MemberUrl(),
                            ChangedMember, 
                            null,
                            0,
                            true,
                            null,
                            null,
                            async (int pct) => 
                            {
                                saveButtonText = "<i class=\"far fa-sync fa-spin\"></i> Saving" + (pct == 0 ? string.Empty : " " + pct.ToString() + "%");

                                StateHasChanged();

                                // The body has no real asynchronous work, and awaiting an already
                                // finished task only satisfies the async lambda's signature.
                                await Task.FromResult<object?>(null);                        
                            });
                    } 
                    else 
                    {
                        // Same as the Member branch, but with ChangedUser sent to the user URL.
                        response = await DataService.PostAsync<User>(APIRouteService.UserUrl(),
                            ChangedUser, 
                            null,
                            0,
                            true,
                            null,
                            null,
                            async (int pct) => 
                            {
                                saveButtonText = "<i class=\"far fa-sync fa-spin\"></i> Saving" + (pct == 0 ? string.Empty : " " + pct.ToString() + "%");

                                StateHasChanged();

                                await Task.FromResult<object?>(null);                        
                            });
                    } 

                    // A null response and a non-200 status each give a Failure result. Exceptions
                    // go to the catch below.
                    if(response is not null)
                    {
                        if(response.Status.Code == 200)
                        {
                            // Runs only on success, so after a failed save the cropper still holds
                            // the pending edit.
                            await PostprocessImages();
                            
                            // The user returned by the server, not the working copy, replaces the
                            // "user" entry under "authContent" and becomes the saved current user.
                            // The old entry is removed first, then the new one is added.
                            UserBase _member = (UserBase)response.Result;
                            
                            await DataService.CacheRemove("authContent", "user");
                            await DataService.CacheAdd("authContent", "user", _member);
                            await DataService.SetCurrentUser(_member, save: true);

                            // resultId ties this markup to the later FadeOutResult call for the
                            // same result.
                            errorMessage = StateService.CreateResult(IStateService.ResultType.Success, "Profile updated!", resultId);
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
                catch
                {
                    // Any exception from the post or from the success steps, such as the cast or
                    // the cache calls, is reported as the server being unavailable.
                    errorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The server is unavailable", resultId);
                }
            }

            // The saved caption is restored on every path, including a failed validation where
            // nothing was sent.
            saveButtonText = buttonText;
            
            StateHasChanged();

            // Refreshes the header state after the current user may have been replaced.
            StateService.UpdateHeaderState();

            // Unless the result contains "result hide", the result stays for 3 seconds,
            // FadeOutResult runs for resultId, 1 more second passes, and then the result is reset
            // to None and rendered again.
            if(!errorMessage.Contains("result hide"))
            {
                await Task.Delay(3000);
                await StateService.FadeOutResult(resultId);
                await Task.Delay(1000);
                errorMessage = StateService.CreateResult(IStateService.ResultType.None, string.Empty, string.Empty);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Checks the current password by authenticating again with it, then posts the working copy
        /// carrying the new password. It uses the same spinner and result pattern as SubmitChanges.
        /// </summary>
        private async Task SubmitChangePassword()
        {
            bool valid = true;

            string buttonText = changePasswordButtonText;
            string resultId = Guid.NewGuid().ToString();

            changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.None, string.Empty, string.Empty);

            changePasswordButtonText = "<i class=\"far fa-sync fa-spin\"></i> Changing";

            StateHasChanged();

            valid = await CurrentPassword.Validate() && valid;
            valid = await Password1.Validate() && valid;
            // The match rule reads Password1.Value at validation time, so "abc123" against
            // "abc124" fails with "Passwords do not match".
            valid = await Password2.Validate(new SfTextboxComponent.SfTextboxOptions
            {
                MustMatchValue = Password1.Value,
                MustMatchText = "Passwords do not match"
            }) && valid;
            
            if (valid)
            {
                // Only Password is changed on the clone. Every other field is posted as it stands
                // on the current user.
                SetMemberOrUser();

                GetMemberOrUser().Password = Password1.Value;
                
                try 
                {
                    APIResponse? reponse;
                    
                    // Authenticates with the current email and the typed current password, with 99
                    // passed as given. A 200 here is taken as proof that the current password is
                    // right.
                    reponse = await DataService.GetAsync(APIRouteService.AuthenticateUrl(),
                        new Dictionary<string, object> {
                            { "email", StateService.CurrentUser.Email },
                            { "password", CurrentPassword.Value }
                        },
                        99);
                    
                    if(reponse is not null)
                    {
                        if(reponse.Status.Code == 200)
                        {
                            // The returned user and access token are signed in before the post
                            // below is sent.
                            AuthResult<UserBase> authResult = (AuthResult<UserBase>)reponse.Result;

                            await StateService.SetSignedIn(authResult.User, authResult.AccessToken);

                            // This test reads CurrentUser after SetSignedIn, so the branch follows
                            // the newly signed-in user's type, while the working copy was cloned
                            // before that.
                            if(StateService.CurrentUser is Member) 
                            {
                                reponse = await DataService.PostAsync<Member>(APIRouteService.MemberUrl(),
                                    ChangedMember, 
                                    null,
                                    0,
                                    true,
                                    null,
                                    null,
                                    async (int pct) => 
                                    {
                                        // Progress text works the same way as in SubmitChanges,
                                        // for example pct 30 gives "Changing 30%".
                                        changePasswordButtonText = "<i class=\"far fa-sync fa-spin\"></i> Changing" + (pct == 0 ? string.Empty : " " + pct.ToString() + "%");

                                        StateHasChanged();

                                        await Task.FromResult<object?>(null);                        
                                    });
                            } 
                            else 
                            {
                                reponse = await DataService.PostAsync<User>(APIRouteService.UserUrl(),
                                    ChangedUser, 
                                    null,
                                    0,
                                    true,
                                    null,
                                    null,
                                    async (int pct) => 
                                    {
                                        changePasswordButtonText = "<i class=\"far fa-sync fa-spin\"></i> Changing" + (pct == 0 ? string.Empty : " " + pct.ToString() + "%");

                                        StateHasChanged();

                                        await Task.FromResult<object?>(null);                        
                                    });
                            } 

                            // Only this second response decides between "Password changed!" and
                            // the server's message.
                            if(reponse is not null)
                            {
                                if(reponse.Status.Code == 200)
                                {
                                    changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Success, "Password changed!", resultId);
                                }
                                else 
                                {
                                    changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, reponse.Status.Message, resultId);
                                }
                            }
                            else
                            {
                                changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "Server did not respond", resultId);
                            }                            
                        }
                        else
                        {
                            // Any non-200 from the authentication call is reported as the current
                            // password not being verified, and the password post is never sent.
                            changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "Could not verify current password", resultId);
                        }
                    }
                }
                catch
                {
                    // Catches exceptions from either request and from the AuthResult cast.
                    changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The request failed", resultId);
                }
            }

            // Restored on every path, including a failed validation.
            changePasswordButtonText = buttonText;
            
            StateHasChanged();

            // Same fade-out sequence as SubmitChanges, keyed by this call's resultId.
            if(!changePasswordErrorMessage.Contains("result hide"))
            {
                await Task.Delay(3000);
                await StateService.FadeOutResult(resultId);
                await Task.Delay(1000);
                changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.None, string.Empty, string.Empty);
                StateHasChanged();
            }
        }

        /// <summary>
        /// Asks the API to start an email change for the typed address. On status 200 it navigates
        /// to the change-email page. Unlike the other handlers, the reset and the validation also
        /// run inside the try.
        /// </summary>
        private async Task ChangeEmail()
        {
            bool valid = true;

            string buttonText = changeEmailButtonText;
            string resultId = Guid.NewGuid().ToString();

            try 
            {
                changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.None, string.Empty, string.Empty);

                changeEmailButtonText = "<i class=\"far fa-sync fa-spin\"></i> Requesting";

                StateHasChanged();

                // With one field, valid simply ends up equal to the Email validation result.
                valid = await Email.Validate() && valid;
                
                if (valid)
                {
                    // The address is encrypted with Secrets.Encrypt using the given key and salt
                    // arguments before it is sent as the "email" parameter.
                    string userEmail = Secrets.Encrypt(Email.Value, 
                        "<secret-key-bytes>", 
                        "<encrypt-salt-bytes>");

                    APIResponse? response = await DataService.GetAsync(APIRouteService.RequestEmailChangeUrl(),
                        new Dictionary<string, object> { { "email", userEmail } });

                    if(response is not null)
                    {
                        // Set whenever any response arrives, before the status is checked, so
                        // NewEmail holds the typed address even when the request was refused.
                        StateService.NewEmail = Email.Value;

                        if(response.Status.Code == 200)
                        {
                            // The code after the try still runs after NavigateTo returns,
                            // restoring the caption and re-rendering.
                            NavigationManager.NavigateTo(ClientRouteService.ChangeEmailUrl());
                        }
                        else
                        {
                            changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, response.Status.Message, resultId);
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
                // Catches exceptions from validation, encryption and the request alike.
                changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.Failure, "The server is unavailable", resultId);
            }

            changeEmailButtonText = buttonText;
            
            StateHasChanged();

            // Same fade-out sequence as the other handlers, keyed by this call's resultId.
            if(!changeEmailErrorMessage.Contains("result hide"))
            {
                await Task.Delay(3000);
                await StateService.FadeOutResult(resultId);
                await Task.Delay(1000);
                changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.None, string.Empty, string.Empty);
                StateHasChanged();
            }
        }
        
        /// <summary>
        /// Works only on the first render, after the loading view has shown.
        /// EnsureUserAuthenticated is told not to throw. If the user is authenticated, the token is
        /// validated, and on status 200 the returned user replaces the cached entry and the current
        /// user. StateHasChanged then switches the view to the panels.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {            
                await StateService.EnsureUserAuthenticated(throwException: false);

                if(StateService.IsAuthenticated)
                {
                    APIResponse? response = await DataService.GetAsync(APIRouteService.ValidateTokenUrl());

                    if(response is not null)
                    {
                        if(response.Status.Code == 200)
                        {   
                            // The result is cast to Garmerio.Core.Models.User, not to the User
                            // alias used elsewhere in this file, and then passed on as UserBase.
                            Garmerio.Core.Models.User _member = (Garmerio.Core.Models.User)response.Result;
                            
                            await DataService.CacheRemove("authContent", "user");
                            await DataService.CacheAdd("authContent", "user", _member);
                            await DataService.SetCurrentUser((UserBase)_member, save: true);
                        }
                    }
                    
                    // Re-renders whenever the user is authenticated, even if token validation
                    // returned nothing or a non-200 status.
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Passes straight through to the base implementation and adds nothing.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Gives the working copies and result strings non-null starting values before the first
        /// render reads the results.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            
            ChangedMember = new Member();
            ChangedUser = new User();
            errorMessage = StateService.CreateResult(IStateService.ResultType.None, string.Empty, string.Empty);
            changeEmailErrorMessage = StateService.CreateResult(IStateService.ResultType.None, string.Empty, string.Empty);
            changePasswordErrorMessage = StateService.CreateResult(IStateService.ResultType.None, string.Empty, string.Empty);
        }

        /// <summary>
        /// When the user is authenticated, builds a wrapper div with a form role and a grid holding
        /// three items, each filled by one panel builder; otherwise it shows LoadingComponent.
        /// Sequence numbers are fixed per source position and are used for render diffing. Each
        /// panel owns its own range (11–84, 88–128, 132–165) between the grid item numbers, so any
        /// new frame needs a number that is unused in its range.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if(StateService.IsAuthenticated)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "profile-component");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "role", "form");
                builder.OpenComponent<SfGridComponent>(4);
                builder.AddAttribute(5, "RowGap", "1.5rem");
                builder.AddAttribute(6, "TabpRowGap", "1.5rem");
                builder.AddAttribute(7, "TabpColGap", "5%");
                // The grid's ChildContent is a RenderFragment lambda that receives the grid's own
                // builder.
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<SfGridItemComponent>(9);
                    // The method group is cast to RenderFragment, so BuildProfilePanel runs with
                    // the grid item's builder.
                    gridBuilder.AddAttribute(10, "ChildContent", (RenderFragment)BuildProfilePanel);
                    gridBuilder.CloseComponent();

                    gridBuilder.OpenComponent<SfGridItemComponent>(86);
                    gridBuilder.AddAttribute(87, "ChildContent", (RenderFragment)BuildChangePasswordPanel);
                    gridBuilder.CloseComponent();

                    gridBuilder.OpenComponent<SfGridItemComponent>(130);
                    gridBuilder.AddAttribute(131, "ChildContent", (RenderFragment)BuildChangeEmailPanel);
                    gridBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<LoadingComponent>(166);
                builder.AddAttribute(167, "NoPadding", true);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Seeds the profile textboxes from StateService.CurrentUser on every render and captures
        /// references to them and to the cropper for SubmitChanges.
        /// </summary>
        void BuildProfilePanel(RenderTreeBuilder builder)
        {
            // Expects CurrentUser and its Avatar to be non-null. Only Entity may be null, and that
            // case is handled below with empty strings.
            ContentImage currentAvatar = StateService.CurrentUser.Avatar.Entity;

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "panel");
            builder.AddMarkupContent(13, "<sf-row><h1>Profile</h1></sf-row>");

            builder.OpenElement(14, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(15);
            builder.AddAttribute(16, "Value", StateService.CurrentUser.FirstName);
            builder.AddAttribute(17, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(18, "Label", "First Name");
            // Length limits are passed as strings and enforced when Validate is called, so a
            // two-letter first name fails.
            builder.AddAttribute(19, "MinLength", "3");
            builder.AddAttribute(20, "MaxLength", "100");
            builder.AddAttribute(21, "Width", "20rem");
            builder.AddAttribute(22, "Required", true);
            builder.AddAttribute(23, "RequiredText", "First name is required");
            builder.AddComponentReferenceCapture(24, value => FirstName = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(26, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(27);
            builder.AddAttribute(28, "Value", StateService.CurrentUser.LastName);
            builder.AddAttribute(29, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(30, "Label", "Last Name");
            builder.AddAttribute(31, "MinLength", "3");
            builder.AddAttribute(32, "MaxLength", "100");
            builder.AddAttribute(33, "Width", "20rem");
            builder.AddAttribute(34, "Required", true);
            builder.AddAttribute(35, "RequiredText", "Last name is required");
            builder.AddComponentReferenceCapture(36, value => LastName = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(38, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(39);
            builder.AddAttribute(40, "Value", StateService.CurrentUser.JobTitle);
            builder.AddAttribute(41, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(42, "Label", "Job Title");
            builder.AddAttribute(43, "MinLength", "3");
            builder.AddAttribute(44, "MaxLength", "100");
            builder.AddAttribute(45, "Width", "20rem");
            builder.AddAttribute(46, "Required", false);
            builder.AddComponentReferenceCapture(47, value => JobTitle = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(49, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(50);
            builder.AddAttribute(51, "Value", StateService.CurrentUser.Location);
            builder.AddAttribute(52, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(53, "Label", "Location");
            builder.AddAttribute(54, "Help", "City, state, region");
            builder.AddAttribute(55, "MinLength", "3");
            builder.AddAttribute(56, "MaxLength", "100");
            builder.AddAttribute(57, "Width", "20rem");
            builder.AddAttribute(58, "Required", false);
            builder.AddComponentReferenceCapture(59, value => Location = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(61, "sf-row");
            builder.OpenComponent<SfImageCropperComponent>(62);
            builder.AddAttribute(63, "TabpHorizontalLabelColumnWidthPct", 20d);
            // All three values come from the one avatar URL. For example, a URL "/a" gives
            // "/a?size=original" for the original image and "/a?size=small" for the displayed
            // source.
            builder.AddAttribute(64, "OriginalFileName", currentAvatar != null ? currentAvatar.Filename : string.Empty);
            builder.AddAttribute(65, "OriginalImageUrl", currentAvatar != null ? currentAvatar.Url + "?size=original" : string.Empty);
            builder.AddAttribute(66, "ImageSource", currentAvatar != null ? currentAvatar.Url + "?size=small" : string.Empty);
            builder.AddAttribute(67, "Label", "Photo");
            builder.AddAttribute(68, "Help", "Optional photo for your profile");
            builder.AddAttribute(69, "FileTypeExtensions", "jpg,jpeg,png,gif");
            builder.AddAttribute(70, "MaxFileSizeKb", 2000);
            // An aspect ratio of 1 means width equals height, which is a square crop.
            builder.AddAttribute(71, "RequiredAspectRatio", (double?)1d);
            // Canvas limits are in rem units, with Tabp-prefixed values passed next to the plain
            // ones.
            builder.AddAttribute(72, "MaxCanvasWidthRems", 20.75);
            builder.AddAttribute(73, "TabpMaxCanvasWidthRems", 35d);
            builder.AddAttribute(74, "MaxCanvasHeightRems", 17d);
            builder.AddAttribute(75, "TabpMaxCanvasHeightRems", 20.75);
            builder.AddComponentReferenceCapture(76, value => Avatar = (SfImageCropperComponent)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(78, "sf-row");
            builder.OpenElement(79, "button");
            builder.AddAttribute(80, "id", "signup-button");
            // Creating the callback with this as the receiver makes Blazor re-render this
            // component when the handler's task finishes, on top of the handler's own
            // StateHasChanged calls.
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitChanges));
            // Cast to MarkupString so the spinner's i element renders as HTML rather than as
            // escaped text.
            builder.AddContent(82, (MarkupString)saveButtonText);
            builder.CloseElement();
            builder.CloseElement();

            // The profile result markup is rendered raw under the button.
            builder.AddContent(84, (MarkupString)errorMessage);
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the password panel. These textboxes get no Value attribute, and their references
        /// are read by SubmitChangePassword.
        /// </summary>
        void BuildChangePasswordPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "panel");
            // Static markup, so the heading and note are a single frame.
            builder.AddMarkupContent(90, "<sf-row><h3 class=\"section\">Change Password</h3>\r\n<p>If you leave these fields empty your password will not be changed.</p></sf-row>");

            builder.OpenElement(91, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(92);
            builder.AddAttribute(93, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(94, "Width", "20rem");
            builder.AddAttribute(95, "Label", "Current Password");
            builder.AddAttribute(96, "InputType", "password");
            builder.AddAttribute(97, "Required", true);
            builder.AddAttribute(98, "RequiredText", "Current password is required");
            builder.AddComponentReferenceCapture(99, value => CurrentPassword = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(101, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(102);
            builder.AddAttribute(103, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(104, "Width", "20rem");
            builder.AddAttribute(105, "Label", "New Password");
            builder.AddAttribute(106, "InputType", "password");
            builder.AddAttribute(107, "Required", true);
            builder.AddAttribute(108, "RequiredText", "New password is required");
            builder.AddComponentReferenceCapture(109, value => Password1 = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(111, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(112);
            builder.AddAttribute(113, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(114, "Width", "20rem");
            builder.AddAttribute(115, "Label", "Just In Case...");
            builder.AddAttribute(116, "Help", "Enter the new password again");
            builder.AddAttribute(117, "InputType", "password");
            builder.AddAttribute(118, "Required", true);
            builder.AddAttribute(119, "RequiredText", "You must confirm the new password");
            builder.AddComponentReferenceCapture(120, value => Password2 = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(122, "sf-row");
            builder.OpenElement(123, "button");
            builder.AddAttribute(124, "id", "change-password-button");
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitChangePassword));
            builder.AddContent(126, (MarkupString)changePasswordButtonText);
            builder.CloseElement();
            builder.CloseElement();

            // The password result markup is rendered raw under its button.
            builder.AddContent(128, (MarkupString)changePasswordErrorMessage);
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the email panel: a box showing the current address, the new address input and the
        /// request button, all nested inside a form-control div.
        /// </summary>
        void BuildChangeEmailPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "panel");
            builder.AddMarkupContent(134, "<sf-row><h3 class=\"section\">Change Email</h3></sf-row>");

            builder.OpenElement(135, "sf-row");
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "sf-form-control", true);

            builder.OpenElement(138, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(139);
            builder.AddAttribute(140, "Label", "Current Email");
            // No reference is captured for this box. It only shows StateService.CurrentUser.Email
            // with LabelMode set.
            builder.AddAttribute(141, "Value", StateService.CurrentUser.Email);
            builder.AddAttribute(142, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(143, "Width", "20rem");
            builder.AddAttribute(144, "LabelMode", true);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(146, "sf-row");
            builder.OpenComponent<SfTextboxComponent>(147);
            // The new email box starts from an empty Value, and the typed text is read through the
            // Email reference in ChangeEmail.
            builder.AddAttribute(148, "Value", string.Empty);
            builder.AddAttribute(149, "TabpHorizontalLabelColumnWidthPct", 20d);
            builder.AddAttribute(150, "Label", "New Email");
            builder.AddAttribute(151, "Help", "We will email a code to the new address to confirm the change");
            builder.AddAttribute(152, "MinLength", "6");
            builder.AddAttribute(153, "MaxLength", "100");
            builder.AddAttribute(154, "InputType", "email");
            builder.AddAttribute(155, "Width", "20rem");
            builder.AddAttribute(156, "Required", true);
            builder.AddAttribute(157, "RequiredText", "Email is required");
            builder.AddComponentReferenceCapture(158, value => Email = (SfTextboxComponent)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(160, "sf-row");
            builder.OpenElement(161, "button");
            // Like the other buttons, the callback's receiver is this component, so Blazor
            // re-renders it when ChangeEmail finishes.
            builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeEmail));
            builder.AddContent(163, (MarkupString)changeEmailButtonText);
            builder.CloseElement();
            builder.CloseElement();

            // The result markup sits inside the form-control div, not directly inside the panel.
            builder.AddContent(165, (MarkupString)changeEmailErrorMessage);
            // Closes the form-control div, its row and then the panel div, in reverse order of
            // opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
