/*
 * Drives a first-run form that creates a super admin account and signs it in. After the first
 * render it asks the API whether a super user exists: a 200 status sends the browser to the site
 * root, and any other status reveals the form. SubmitSetup hides the form and validates the fields
 * in sequence. It then builds a user with SuperAdmin set, attaches avatar data through
 * PreprocessImages, and posts it. It then authenticates with the same username and password and
 * stores the signed-in state before moving to the dashboard. A failure at each stage sets
 * ErrorMessage, and the form is made visible again when every submission ends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;

using Halide;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;

namespace Garmerio.Components.Backoffice
{
  public partial class CsSetup : ComponentBase
  {
    // Inject dependencies
    [Inject]
    protected IDataService DataService { get; set; }
    [Inject]
    protected NavigationManager NavigationManager { get; set; }
    [Inject]
    protected IAPIRouteService APIRouteService { get; set; }
    [Inject]
    protected IClientRouteService ClientRouteService { get; set; }
    [Inject]
    protected IClientRoutes ClientRoutes { get; set; }
    [Inject]
    protected IStateService StateService { get; set; }

    // Properties
    protected bool ShowSetup { get; set; }
    /// <summary>
    /// Holds an HTML fragment with a colour class rather than plain text; status messages from the
    /// server are HTML-encoded before they are placed inside it.
    /// </summary>
    protected string ErrorMessage { get; set; }
    /// <summary>
    /// Input components that SubmitSetup validates and reads values from, and that PreprocessImages
    /// reads crop data from.
    /// </summary>
    private FormInput.CsTextbox FirstName { get; set; }
    private FormInput.CsTextbox LastName { get; set; }
    private FormInput.CsImageCropper Avatar { get; set; }
    private FormInput.CsTextbox Username { get; set; }
    private FormInput.CsTextbox Email { get; set; }
    private FormInput.CsTextbox Password1 { get; set; }
    private FormInput.CsTextbox Password2 { get; set; }

    // Methods

    /// <summary>
    /// Not much here, but we do these things because the cropper is on a canvas, and thus presentational representation of image data,
    /// and it can be user-interactive.  So we work with the native values in the image crop from the component and set as needed.
    /// </summary>
    private void PreprocessImages(Garmerio.API.Models.User.User user)
    {
      // Check status
      if (Avatar.Status != FormInput.CsImageCropper.CropperStatus.None)
      {
        // Marked for deletion?
        if (Avatar.Status == FormInput.CsImageCropper.CropperStatus.Deleted)
        {
          Avatar.DefaultImageUrl = string.Empty;
          user.Avatar.Entity = null; // Peer objects cannot be null, but can be entity=null
        }
        else
        {
          // Replacement
          ContentImage avatar = new ContentImage()
          {
            Filename = Strings.HasValue(Avatar.FileName) ? Avatar.FileName : Avatar.OriginalFileName,
            ImageCrop = new int[] { Avatar.ImageCropInfo.NaturalCropMaskLeft, Avatar.ImageCropInfo.NaturalCropMaskTop, Avatar.ImageCropInfo.NaturalCropMaskWidth, Avatar.ImageCropInfo.NaturalCropMaskHeight },
            FileData = Avatar.ImageSourceBytes
          };
          // The crop array is ordered left, top, width, height in the image's natural pixels, not
          // canvas pixels. The filename falls back to OriginalFileName when FileName is empty.
          // With status None, user.Avatar is left as the User constructor set it.
          user.Avatar.Entity = avatar;
        }
      }
    }

    protected async Task SubmitSetup()
    {
      // Trigger
      ErrorMessage = "";
      // Hiding the form and forcing a render before any await keeps it hidden while validation and
      // the API calls are pending.
      ShowSetup = false;
      StateHasChanged();

      // Validate
      bool valid = await Username.Validate();
      // Each check runs only if every earlier one passed, so validation stops at the first failing
      // field in the order Username, Email, FirstName, LastName, Avatar, Password1, Password2.
      if (valid) valid = await Email.Validate();
      // A value that passes the textbox's own validation but fails Identify.IsEmail still stops
      // submission, without any message being set here.
      if (valid && !Identify.IsEmail(Email.Value)) valid = false;
      if (valid) valid = await FirstName.Validate();
      if (valid) valid = await LastName.Validate();
      if (valid) valid = await Avatar.Validate();
      if (valid) valid = await Password1.Validate();
      // Password2 is checked against the current Password1 value, and the given text is used when
      // they differ.
      if (valid) valid = await Password2.Validate(new FormInput.CsTextbox.CsTextboxOptions { MustMatchValue = Password1.Value, MustMatchText = "Passwords do not match" });

      // Valid?
      if (valid)
      {

        // Every account created here is flagged SuperAdmin.
        Garmerio.API.Models.User.User user = new Garmerio.API.Models.User.User()
        {
          Username = Username.Value,
          Email = Email.Value,
          FirstName = FirstName.Value,
          LastName = LastName.Value,
          Password = Password1.Value,
          SuperAdmin = true
        };

        // Images payload
        PreprocessImages(user);

        // An exception from either API call or from the result casts ends up in the catch and
        // shows its message.
        try
        {
          // API call
          APIResponse response = await DataService.PostAsync<Garmerio.API.Models.User.User>(APIRouteService.CreateSuperUserUrl(), user);

          // Response?
          if (response != null)
          {

            // Success?
            if (response.Status.Code == 200)
            {
              // Reconstitute returned user object
              user = (Garmerio.API.Models.User.User)response.Result;

              // Authenticate
              Dictionary<string, object> authParameters = new Dictionary<string, object>()
              {
                { "username", Username.Value }, { "password", Password1.Value }
              };
              // Sign-in uses the typed form values, not fields from the returned user.
              response = await DataService.GetAsync(APIRouteService.AuthenticateUrl(), authParameters);
              if (response != null)
              {
                // A non-200 status and a result whose User is not an API User both give the same
                // yield-coloured message; the account has already been created by this point.
                if (response.Status.Code == 200)
                {
                  // AuthResult
                  AuthResult<UserBase> result = (AuthResult<UserBase>)response.Result;

                  // User?
                  if (result.User is Garmerio.API.Models.User.User)
                  {
                    // Enter with glory, headed to the next phase after dashboard stuff
                    await StateService.SetSignedIn(result.User, result.AccessToken);
                    // The sign-in state is stored first, then the browser moves to the dashboard.
                    NavigationManager.NavigateTo(ClientRoutes.DashboardUrl());
                  }
                  else ErrorMessage = "<p class=\"sf-color-yield\"><strong>There was an issue signing in the new user</strong></p>";
                }
                else ErrorMessage = "<p class=\"sf-color-yield\"><strong>There was an issue signing in the new user</strong></p>";
              }
            }
            else ErrorMessage = $"<p class=\"sf-color-danger\"><strong>{System.Net.WebUtility.HtmlEncode(response.Status.Message)}</strong></p>";
          }
          else ErrorMessage = $"<p class=\"sf-color-danger\"><strong>Server did not respond</strong></p>";
        }
        catch (Exception ex) { ErrorMessage = $"<p class=\"sf-color-danger\"><strong>{ex.Message}</strong></p>"; }
      }

      // Good times, finish up
      ShowSetup = true;
      // Runs on every path, including after a successful navigation.
      StateHasChanged();
    }

    // Lifecycles
    protected override async Task OnAfterRenderAsync(bool isFirstRender)
    {
      await base.OnAfterRenderAsync(isFirstRender);

      // Check if a superuser already exists
      if (isFirstRender)
      {
        // Already is?
        APIResponse response = await DataService.GetAsync(APIRouteService.HasSuperUserUrl());
        // A 200 status means a super user already exists, so setup is refused; any other status
        // shows the form.
        if (response.Status.Code == 200)
        {
          // Redirect to homepage - can't do setup
          NavigationManager.NavigateTo("/");
        }
        else
        {
          // Okay to show!
          ShowSetup = true;
          // Changing state inside OnAfterRenderAsync does not trigger a render by itself, so one
          // is requested explicitly.
          this.StateHasChanged();
        }
      }
    }
  }
}
