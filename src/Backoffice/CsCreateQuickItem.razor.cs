/*
 * Backoffice form logic that creates a quick item. Create checks each form input, builds a
 * QuickItem from their values, and attaches a cropped thumbnail, an optional card thumbnail and an
 * uploaded file when they are present. It posts the item to the content API and shows upload
 * progress on the create button. On success it opens the new item's edit page; otherwise it shows
 * an error message. The Creating flag stops a second submission while one is already running.
 */
using Garmerio.API.Models;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Microsoft.AspNetCore.Components;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Garmerio.Components.Backoffice
{
    public partial class CsCreateQuickItem : ComponentBase
    {
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected NavigationManager NavigationManager { get; set; }        
        [Inject] protected IAPIRouteService APIRouteService { get; set; }        
        [Inject] protected IClientRouteService ClientRouteService { get; set; }        
        [Inject] protected IClientRoutes ClientRoutes { get; set; }        
        [Inject] protected IStateService StateService { get; set; }        

        /// <summary>
        /// Copied unchanged into the new item's ItemType.
        /// </summary>
        [Parameter] public Type ItemType { get; set; }
        protected bool Creating = false;
        /// <summary>
        /// Null means no error message is shown; Create clears it at the start of each attempt.
        /// </summary>
        protected string CreateError = null;

        protected CsTextbox Name;
        protected CsTextbox Excerpt;
        /// <summary>
        /// Description, CardThumbnail and Instructor may be null. Create treats them as optional,
        /// while the other inputs are always validated and read.
        /// </summary>
        protected CsRichTextEditor Description;
        protected CsTagInput Category;
        protected CsTagInput Instructor;
        protected CsImageCropper Thumbnail;
        protected CsImageCropper CardThumbnail;
        protected CsRichTextEditor IntroText;
        protected CsUpload File;
        
        protected CsButton CreateButton;

        protected async Task Create()
        {
            // A second click while a request is in flight does nothing, because Creating stays
            // true until that attempt fails.
            if (!Creating)
            {
                Creating = true;
                CreateError = null;
                // Re-renders before the first await so that an old error disappears and the busy
                // state shows straight away.
                StateHasChanged();

                // The && chain stops at the first field that fails, so the fields after it are not
                // validated during this attempt. The order of the chain decides which field is
                // reported first.
                bool valid = await Name.Validate()
                    && await Excerpt.Validate()
                    && await Category.Validate(true)
                    && await Thumbnail.Validate()
                    && await IntroText.Validate()
                    && await File.Validate()
                    && (CardThumbnail == null || await CardThumbnail.Validate())
                    && (Description == null || await Description.Validate())
                    && (Instructor == null || await Instructor.Validate(true));

                if (valid)
                {
                    QuickItem Item = new QuickItem
                    {
                        ItemType = ItemType,
                        Name = Name.Value,
                        Category = Category?.Value,
                        Instructor = Instructor?.Value,
                        Excerpt = Excerpt.Value,
                        Description = Description?.Value,
                        IntroText = IntroText.Value
                    };

                    // If an Thumbnail has been given, add it
                    if (Thumbnail.Status == CsImageCropper.CropperStatus.New)
                    {
                        // The crop is stored as left, top, width, height from the cropper's
                        // natural crop mask. No thumbnail entity is set unless the cropper status
                        // is New.
                        Item.Thumbnail.Entity = new API.Models.Content.ContentImage
                        {
                            Filename = Thumbnail.FileName,
                            ImageCrop = new int[4]
                            {
                                Thumbnail.ImageCropInfo.NaturalCropMaskLeft,
                                Thumbnail.ImageCropInfo.NaturalCropMaskTop,
                                Thumbnail.ImageCropInfo.NaturalCropMaskWidth,
                                Thumbnail.ImageCropInfo.NaturalCropMaskHeight
                            },
                            FileData = Thumbnail.ImageSourceBytes
                        };
                    }

                    // If a card Thumbnail has been given, add it
                    if (CardThumbnail != null && CardThumbnail.Status == CsImageCropper.CropperStatus.New)
                    {
                        Item.CardThumbnail.Entity = new API.Models.Content.ContentImage
                        {
                            Filename = CardThumbnail.FileName,
                            ImageCrop = new int[4]
                            {
                                CardThumbnail.ImageCropInfo.NaturalCropMaskLeft,
                                CardThumbnail.ImageCropInfo.NaturalCropMaskTop,
                                CardThumbnail.ImageCropInfo.NaturalCropMaskWidth,
                                CardThumbnail.ImageCropInfo.NaturalCropMaskHeight
                            },
                            FileData = CardThumbnail.ImageSourceBytes
                        };
                    }

                    // If a file has been given, add it
                    if (File.FileSourceBytes.Count > 0)
                    {
                        Item.File.Entity = new API.Models.Content.ContentFile
                        {
                            Filename = File.FileList.First().Name,
                            FileData = File.FileSourceBytes.First()
                        };
                    }

                    API.Models.Response.APIResponse Response = await DataService.PostAsync<QuickItem>(
                        APIRouteService.ContentUrl("QuickItem"),
                        Item,
                        progressDelegateMethod: async pct => {
                            // A pct of 0 shows plain "Creating..."; a pct of 45 shows "Creating...
                            // 45%".
                            await StateService.SetButtonState(CreateButton, "Creating..." + (pct == 0 ? "" : $" {pct}%"), "busy", () => StateHasChanged());
                        }
                    );

                    // Any status code other than 200 counts as a failure, including other 2xx
                    // codes.
                    if (Response.Status.Code != 200)
                    {
                        await StateService.SetButtonState(CreateButton, "Progress Not Saved", "error", () => StateHasChanged());
                        CreateError = Response.Status.Message;
                        // Resets the flag so the user can fix the problem and submit again.
                        Creating = false;
                        StateHasChanged();
                    }
                    else
                    {
                        // Creating stays true here, so the button stays locked while the page
                        // moves to the new item's edit page.
                        NavigationManager.NavigateTo(ClientRoutes.EditUrl(Response.Result.Id));
                    }
                }
                else
                {
                    // Validation failed before anything was sent: unlock the form and show a
                    // general message.
                    Creating = false;
                    CreateError = "Some form fields require your attention.";
                    StateHasChanged();
                }
            }
        }
	}
}
