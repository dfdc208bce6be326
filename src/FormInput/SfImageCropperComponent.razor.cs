using Garmerio.Components.UI;
using Garmerio.Models;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tewr.Blazor.FileReader;

namespace Garmerio.Components.FormInput
{
    public class SfImageCropperComponent: SfFormControlComponent
    {
        #region Parameters

        [Inject]
        protected IFileReaderService fileReaderService { get; set; }

        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Inject]
        protected System.Net.Http.HttpClient HttpClient { get; set; }

        /// <summary>
        /// The string to render if required validation is failed.  Defaults to 'Required'.
        /// </summary>
        [Parameter]
        public string RequiredText { get; set; } = "Required";

        /// <summary>
        /// If true, hides the Preview button, and render cropping logic and UI.  Defaults to false.
        /// </summary>
        [Parameter]
        public bool UseSimplePicker { get; set; }

        [Parameter]
        public bool EnableCropping { get; set; } = true;

        [Parameter]
        public int MaxFileSizeKb { get; set; } = 1024;

        [Parameter]
        public bool Required { get; set; }

        /// <summary>
        /// Forces a specific aspect ratio for the crop. Specify 1 for square crop canvas, 1.777 (16:9) for wider canvas.  Values below 1 or above 10 are ignored.  Defaults to null.
        /// </summary>
        [Parameter]
        public double? RequiredAspectRatio { get; set; }

        [Parameter]
        public string OriginalImageUrl { get; set; } = "";

        [Parameter]
        public string FileTypeExtensions { get; set; } = "gif,png,jpg,jpeg";

        private double _PreviewCanvasWidthRems = 10d;
        /// <summary>
        /// If PreviewMode is true, sets the width of the image canvas.  Operates in incremements of 0.5 rem.  Defaults to 10.
        /// </summary>
        [Parameter]
        public double PreviewCanvasWidthRems
        {
            get => _PreviewCanvasWidthRems;
            set => _PreviewCanvasWidthRems = value;
        }

        private double _PreviewCanvasHeightRems = 10d;
        /// <summary>
        /// If PreviewMode is true, sets the height of the image canvas.  Operates in incremements of 0.5 rem.  Defaults ot 10.
        /// </summary>
        [Parameter]
        public double PreviewCanvasHeightRems
        {
            get => _PreviewCanvasHeightRems;
            set => _PreviewCanvasHeightRems = value;
        }

        [Parameter]
        public double MaxCanvasWidthRems { get; set; } = 21d;

        [Parameter]
        public double MaxCanvasHeightRems { get; set; } = 21d;

        [Parameter]
        public double TabpMaxCanvasWidthRems { get; set; } = 35d;

        [Parameter]
        public double TabpMaxCanvasHeightRems { get; set; } = 20.75d;

        private string _imageSource = "";
        [Parameter]
        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                // The incoming value is compared with RevertedImageUrl rather than with the
                // current source. A parent re-render that passes the same URL again therefore
                // leaves a newly picked or cropped image in place. Only a different URL replaces
                // the shown image and also becomes the new revert target.
                if (this.RevertedImageUrl != value)
                {
                    this._imageSource = value;
                    this.RevertedImageUrl = value;
                }
            }
        }

        [Parameter]
        public string OriginalFileName { get; set; }

        [Parameter]
        public string Label { get; set; } = "";

        [Parameter]
        public string Help { get; set; } = "";

        public bool PreviewMode = true;
        private List<string> _ipdropClasses = new List<string>();
        public string OpenClass = "";

        #endregion

        #region Member State

        /// <summary>
        /// Status tells the owner what to do with the stored image on submit. None leaves it
        /// unchanged, New uploads ImageSourceBytes using ImageCropInfo, and Deleted removes the
        /// saved image.
        /// </summary>
        public enum CropperStatus
        {
            None,
            New ,
            Deleted
        }

        private string ErrorMessage = string.Empty;

        private string RevertedImageUrl = "";

        // SfImageCropper instance's js-side events dictionary id
        private Guid? SfImageCropperDictId;

        private CropperStatus _status = CropperStatus.None;

        private bool IsNewImage;

        private IFileReaderRef ipReference;

        private bool renderClientObject;

        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();

        public byte[] ImageSourceBytes { get; set; }

        public override async Task<bool> Validate()
        {
            // Earlier error state is cleared first so that a passing validation leaves no stale
            // error attribute or class behind.
            this.ClearState();

            bool Valid = true;

            // A required field passes only if ImageSource is non-empty. After Remove it becomes
            // string.Empty, so a removed image fails validation.
            if (this.Required && this.ImageSource == string.Empty)
            {
                Valid = false;
            }

            // While the crop mask is open with a forced aspect ratio, the field counts as invalid.
            // The user must save or cancel the crop first. The message shown in that case is
            // RequiredText.
            if (this.IsCropping)
            {
                if (this.RequiredAspectRatio.HasValue)
                {
                    Valid = false;
                }
            }

            if (Valid)
            {
                this.ErrorMessage = string.Empty;
            }
            else
            {
                this.SetErrorState(this.RequiredText);
            }

            this.StateHasChanged();

            return await Task.FromResult(Valid);
        }

        public string FileName { get; set; }

        private SfImageCrop imageCropInfo;
        public SfImageCrop ImageCropInfo
        {
            get
            {
                return this.imageCropInfo;
            }
            set
            {
                this.imageCropInfo = value;
            }
        }

        public CropperStatus Status
        {
            get 
            { 
                return this._status; 
            }
        }

        /// <summary>
        /// DefaultImageURL if there is one (only set if there is no ImageSource).
        /// </summary>
        public string DefaultImageUrl { get; set; }

        #endregion

        #region UI State

        // Reference to the image cropper element (its id is combined with -imagecropper)
        private ElementReference ImageCropperRef { get; set; }

        private ElementReference DropTargetInput { get; set; }

        /// <summary>
        /// Busy keeps the toolbar handlers from overlapping while their interop calls are awaited.
        /// Each handler sets it on entry and clears it on exit.
        /// </summary>
        private bool Busy { get; set; }
        private bool IsCropping { get; set; }
        private bool IsImageLoading { get; set; }  // true while a newly selected image file is being loaded

        // Gets css classes for current image file drag state
        private string IpDropClass
        {
            get
            {
                return string.Join(" ", this._ipdropClasses);
            }
        }

        private bool IsImageCroppedByDefault { get; set; }

        #endregion

        #region Events

        // Invoked when image file input changes
        public async Task OnInputChange(EventArgs e)
        {
            await this.RefreshFileList();
        }

        // Invoked when a new file directly through browse or via drag and drop
        private void SetDragState()
        {
            // The drag and error classes are kept mutually exclusive on the drop target.
            this._ipdropClasses.Add("droptarget-drag");
            this._ipdropClasses.Remove("error-state");

            this.ErrorMessage = "";
        }

        // Invoked when a new file is in an error state
        private void SetErrorState(string errorMessage)
        {
            this.WrapperAttributes.Add("invalid", "");
            this._ipdropClasses.Add("error-state");
            this._ipdropClasses.Remove("droptarget-drag");

            this.ErrorMessage = errorMessage;
        }

        // Removed previous drag and error state
        private void ClearState()
        {
            this.WrapperAttributes.Clear();
            this._ipdropClasses.Remove("droptarget-drag");
            this._ipdropClasses.Remove("error-state");
            this.ErrorMessage = "";
        }

        // Invoked when new image is to be cleared from new image state back to whatever state it was before the new image
        private async Task OnClearFilesClick()
        {
            // The file input is cleared so that picking the same file again still raises a change
            // event.
            await this.ipReference.ClearValue();
            this.Busy = false;
            this.OpenClass = "";

            // Revert all member state and UI states
            this.ClearState();
            this.ImageCropInfo = null;
            this.IsCropping = false;
            this.IsImageLoading = false;
            this._imageSource = string.Empty;
            this.ImageSourceBytes = null;
            this.IsNewImage = false;
            this.IsImageCroppedByDefault = false;

            // Reset image editor
            await JSRuntime.InvokeVoidAsync("SfImageCropper.clear", this.SfImageCropperDictId);

            // Set status based on whether an original image existed or not, so same state is rendered
            if(this.OriginalImageUrl != string.Empty)
            {
                // Removing an image that had been saved before is recorded as Deleted so that the
                // owner can delete it on submit, and so the "Revert to Saved Image" button
                // appears. With no saved image there is nothing to delete, so the status is None.
                this._status = CropperStatus.Deleted;
            }
            else
            {
                this._status = CropperStatus.None;
            }

            // Rerender (revert) UI state
            this.StateHasChanged();
        }

        // Invoked when new file is dragged to the image file drop surface (shows drag style)
        public void OnIpDragEnter(EventArgs e)
        {
            this.SetDragState();
        }

        // Invoked when new file is draggeds off the image file drop surface (shows original style)
        public void OnIpDragLeave(EventArgs e)
        {
            this.ClearState();
        }

        // Invokes when image cropping begins for a new file
        protected async Task OnBeginCropImageClick(EventArgs e)
        {
            
            if (!this.Busy)
            {
                this.Busy = true;
                this.IsImageCroppedByDefault = false;

                // A freshly uploaded image already has its bytes in memory, so no fetch is needed
                // and only the cropper is reset.
                if (!this.IsNewImage)
                {
                    // If reverting to ant original file:
                    // Set the new image's file path
                    // Fetch its bytes from the server (fetch will include both new image files and previously saved files)
                    // Feed the bytes into the image cropper for editing
                    if(this.OriginalImageUrl != this._imageSource)
                    {
                        this._imageSource = this.OriginalImageUrl;

                        // When reverting from the "deleted" state, we need to force an actual update of the cropper container img src 
                        // propery, because we removed it and set to empty string when the file was deleted.  By calling this, we
                        // ensure the src property is null so the next time we set it, it will actually render the image on its img element.
                        await JSRuntime.InvokeVoidAsync("SfImageCropper.forceCrop", this.SfImageCropperDictId);

                        this.FileName = this.OriginalFileName;

                        // The saved image is downloaded and turned into a data URL so the cropper
                        // always works on in-memory bytes. This keeps the path the same as for a
                        // freshly uploaded file. For example, a PNG with bytes AAEC becomes
                        // "data:image/png;base64,AAEC".
                        using (var client = new System.Net.Http.HttpClient())
                        {
                            using (var response = await client.GetAsync(this.ImageSource))
                            {
                                if (response.IsSuccessStatusCode)
                                {
                                    // If the response has no content-type header, GetValues throws, so
                                    // the fetch relies on the server sending one.
                                    string mimeType = response.Content.Headers.GetValues("content-type").FirstOrDefault();
                                    this.ImageSourceBytes = await response.Content.ReadAsByteArrayAsync();

                                    this._imageSource = "data:" + mimeType + ";base64," + Convert.ToBase64String(this.ImageSourceBytes);

                                    await JSRuntime.InvokeVoidAsync("SfImageCropper.setImageSrc", this.SfImageCropperDictId, this.ImageSource);
                                }
                            }
                        }
                    }
                    else
                    {
                        // If we have not yet deleted, we revert to normal edit

                        // Set the cropper back to its original state, in case it had been cropped and saved before
                        // (sets the file path back to the original image)
                        await JSRuntime.InvokeVoidAsync("SfImageCropper.reset", this.SfImageCropperDictId);

                        // ...then shows the crop preview mask over the image
                        await JSRuntime.InvokeVoidAsync("SfImageCropper.toggleCropMaskVisibility", this.SfImageCropperDictId, this.PreviewCanvasWidthRems, this.PreviewCanvasHeightRems, this.RequiredAspectRatio, true);
                    }
                }
                else
                {
                    // If this is a new image, then just reset the preview (which will set back to its newly uploaded state), and then show the initial crop mask
                    await JSRuntime.InvokeVoidAsync("SfImageCropper.reset", this.SfImageCropperDictId);
                    await JSRuntime.InvokeVoidAsync("SfImageCropper.toggleCropMaskVisibility", this.SfImageCropperDictId, this.PreviewCanvasWidthRems, this.PreviewCanvasHeightRems, this.RequiredAspectRatio, true);
                }
                
                // Set member and UI states accordingly
                this.IsCropping = true;
                // The crop modal is shown by leaving preview mode while IsCropping is true, as
                // checked in RenderCropper.
                this.PreviewMode = false;

                this.StateHasChanged();
                this.Busy = false;
            }
        }

        // Invokes when image cropping is initiated
        protected async Task OnCancelCropImageClick(EventArgs e)
        {
            if (!this.Busy)
            {
                // Hiding the mask here keeps any crop values saved earlier. Only the editing state
                // is left.
                this.Busy = true;

                // Hides the crop mask
                await JSRuntime.InvokeVoidAsync("SfImageCropper.toggleCropMaskVisibility", this.SfImageCropperDictId, this.PreviewCanvasWidthRems, this.PreviewCanvasHeightRems, this.RequiredAspectRatio, false);

                // Set member and UI states accordingly
                this.IsCropping = false;
                this.PreviewMode = true;

                this.Busy = false;
            }
            

        }

        // Invokes when image cropping is confirmed and image file should be cropped.
        // Upon return, sets image crop values which then us promted to actually crop when sent to the server and image is cropped during the upload event
        protected async Task OnSaveCropImageClick(EventArgs e)
        {
            if (!this.Busy)
            {
                this.Busy = true;

                // Exit the cropper to ensure the latest values are provisioned
                await JSRuntime.InvokeAsync<SfImageCrop>("SfImageCropper.exitCropper", this.SfImageCropperDictId);

                // Now retrieve image crop values
                SfImageCrop NewImageCrop = await JSRuntime.InvokeAsync<SfImageCrop>("SfImageCropper.getImageDimensions", this.SfImageCropperDictId);

                this.ImageCropInfo = NewImageCrop;

                // Set member and UI states accordingly
                this.IsCropping = false;
                this.PreviewMode = true;
                this.IsImageCroppedByDefault = false;
                // A saved crop marks the image as New, even when it is the previously saved image,
                // so the crop values get applied on upload.
                this._status = CropperStatus.New;
                this.Busy = false;
                this.ErrorMessage = string.Empty; // Clear any image cropper error state
            }
        }

        // Invoked when current image crop is reset back to its original crop expression
        protected async Task OnResetCropImageClick(EventArgs e)
        {
            if (!this.Busy)
            {
                this.Busy = true;

                // The cropper is restored to its loaded image before the mask is shown again, so
                // any earlier crop is discarded.
                await JSRuntime.InvokeVoidAsync("SfImageCropper.reset", this.SfImageCropperDictId);
                await JSRuntime.InvokeVoidAsync("SfImageCropper.toggleCropMaskVisibility", this.SfImageCropperDictId, this.PreviewCanvasWidthRems, this.PreviewCanvasHeightRems, this.RequiredAspectRatio, true);

                this.PreviewMode = false;
                this.IsCropping = true;

                // A new image keeps status New after a reset because its upload is still pending.
                // A saved image goes back to None until a crop is saved again.
                if (!this.IsNewImage)
                {
                    this._status = CropperStatus.None;
                }

                this.Busy = false;
            }
        }

        // Invoked when md revert when not in the edit state.  This lets us go back to the original image
        protected async Task OnRevertCropImageClick(EventArgs e)
        {
            if (!this.Busy)
            {
                this.Busy = true;

                // Exit the cropper, in case save had been clicked and it was still in the cropper mode
                await JSRuntime.InvokeVoidAsync("SfImageCropper.exitCropper", this.SfImageCropperDictId);

                // Hides the crop mask
                await JSRuntime.InvokeVoidAsync("SfImageCropper.toggleCropMaskVisibility", this.SfImageCropperDictId, this.PreviewCanvasWidthRems, this.PreviewCanvasHeightRems, this.RequiredAspectRatio, false);

                this.IsCropping = false;
                this.PreviewMode = true;
                this.IsNewImage = false;
                this.ImageSourceBytes = null;
                // The source returns to the last URL received through the ImageSource parameter,
                // not necessarily to OriginalImageUrl.
                this._imageSource = this.RevertedImageUrl;

                // Set the fake SfImageCropperContainer file path to reflect the original image, and clear image crop values
                await JSRuntime.InvokeVoidAsync("SfImageCropper.setImageSrc", this.SfImageCropperDictId, this.ImageSource);

                this.FileName = this.OriginalFileName;

                // After reverting there is nothing to upload or delete, so the status is None.
                this._status = CropperStatus.None;

                this.Busy = false;

                this.StateHasChanged();

            }
        }

        public async Task Revert()
        {
            await Task.CompletedTask;
        }

        #endregion

        #region Methods

        // Shows new file preview(s) by using C# FileReaderService to retrieve uploaded file bytes
        private async Task RefreshFileList()
        {
            // This guard ignores a second change event while a file is still being read, so two
            // loads cannot interleave.
            if (!this.IsImageLoading)
            {
                // Indicates we are handling the upload/drag/drop event, and the file data has not yet been loaded
                this.IsImageLoading = true;
                this.Busy = true;

                // Always show the preview mode first when a new file is selected
                this.PreviewMode = true;

                // Revert back to no error or drag state
                this.ClearState();
                this.WrapperAttributes.Clear();

                IEnumerable<IFileReference> uploadedFiles = await this.ipReference.EnumerateFilesAsync();

                // Every selected file is processed in turn, and the last valid one wins. The first
                // invalid file stops the loop with its error, and nothing after it is loaded.
                foreach (IFileReference file in uploadedFiles)
                {
                    using (MemoryStream memoryStream = await file.CreateMemoryStreamAsync())
                    {
                        IFileInfo fileInfo = await file.ReadFileInfoAsync();

                        // Validate file type
                        if (Strings.HasValue(this.FileTypeExtensions) && !(this.FileTypeExtensions.ToLower().Replace(" ", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Contains(Strings.FileExtension(fileInfo.Name).ToLower())))
                        {
                            this.SetErrorState("You can only choose these file types: " + this.FileTypeExtensions.ToLower());
                            break;
                        }

                        // Validate file size
                        decimal maxBytes = Math.Round((decimal)this.MaxFileSizeKb * 1024);

                        if (fileInfo.Size > maxBytes)
                        {
                            this.SetErrorState("File too large");
                            break;
                        }
                        
                        // The whole file is already in memory at this point. The size check only
                        // decides whether it is kept.
                        this.ImageSourceBytes = memoryStream.ToArray();
                        this._imageSource = "data:" + fileInfo.Type + ";base64," + Convert.ToBase64String(this.ImageSourceBytes);

                        this.StateHasChanged();

                        this.FileName = fileInfo.Name;
                        this.IsNewImage = true;

                        // Once the image has loaded, the script side checks its aspect ratio. It
                        // may then call SetImageCrop with a default crop, which sets
                        // IsImageCroppedByDefault.
                        await JSRuntime.InvokeVoidAsync("SfImageCropper.enableAspectRatioCheckAfterImageLoaded", this.SfImageCropperDictId);

                        // With a ratio of null or 0, no crop state is set on the script side. With
                        // a ratio set, the cropper is primed so a fitting default crop can be
                        // produced.
                        if(this.RequiredAspectRatio != null && this.RequiredAspectRatio != 0)
                        {
                            this.IsCropping = false;
                            this.PreviewMode = true;

                            await JSRuntime.InvokeVoidAsync("SfImageCropper.setCropState", this.SfImageCropperDictId);
                        }
                        else
                        {
                            this.IsCropping = false;
                            this.PreviewMode = true;
                        }

                        // The src is set last, after the crop state is prepared, so the load event
                        // sees the right mode.
                        await JSRuntime.InvokeVoidAsync("SfImageCropper.setImageSrc", this.SfImageCropperDictId, this.ImageSource);
                    }
                }

                // On a validation break these flags are still reset here, so the picker becomes
                // usable again.
                this.IsImageLoading = false;
                this.Busy = false;
            }
        }

        // Used to insert image crop values from JS invokeable function
        public void SaveCropInfo(SfImageCrop imageCropInfo)
        {
            this.IsCropping = false;
            // A crop that arrives from script is an automatic one. The toolbar then offers "Crop"
            // instead of "Reset Crop".
            this.IsImageCroppedByDefault = true;
            this.ImageCropInfo = imageCropInfo;
            this._status = CropperStatus.New;
            this.StateHasChanged();
        }

        // Used to toggle crop mask visibility from JS invokeable function
        public void ToggleCropDisplayFunc(bool showCropModal)
        {
            if (showCropModal)
            {
                this.IsCropping = true;
                this.PreviewMode = false;
                // Opening or closing the mask comes from script, outside a Blazor event, so each
                // branch requests a re-render explicitly.
                this.StateHasChanged();
            } else
            {
                this.IsCropping = false;
                this.PreviewMode = true;
                this.StateHasChanged();
            }
        }

        #endregion

        #region JSInvokeables

        /// <summary>
        /// This name is the identifier the script side uses, so renaming it breaks the callback.
        /// </summary>
        [JSInvokable("SetImageCrop")]
        public void SetImageCropFunc(SfImageCrop imageCropInfo)
        {
            this.SaveCropInfo(imageCropInfo);
        }

        /// <summary>
        /// This name is the identifier the script side uses, so renaming it breaks the callback.
        /// </summary>
        [JSInvokable("ToggleCropDisplay")]
        public void ToggleCropDisplay(bool showCropModal)
        {
            this.ToggleCropDisplayFunc(showCropModal);
        }

        #endregion

        #region Lifecycle

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                // Get and store id of this instance of SfImageCropper, 
                // because the js side uses that key in its SfImageCropper dictionary
                this.SfImageCropperDictId = new Guid(this.ImageCropperRef.Id);

                // This forces a second render pass. The element ids built in RenderCropper embed
                // SfImageCropperDictId, and they only carry the real id once this pass has
                // rendered them.
                this.StateHasChanged();

                // The script-side object is created on the next render, once the ids carrying the
                // dictionary key are in the DOM.
                renderClientObject = true;

            }
            else if (renderClientObject) // Set on first render so the client object is rendered on the next render
            {
                // The aspect ratio is checked again here because it is a parameter and may have
                // been reassigned after OnInitializedAsync. Only values from 1 to 10 inclusive
                // reach the script side, and anything else becomes null.
                if(this.RequiredAspectRatio != null && (this.RequiredAspectRatio < 1 || this.RequiredAspectRatio > 10))
                {
                    this.RequiredAspectRatio = null;
                }

                renderClientObject = false;

                // The file reader reference needs the captured input element, which only exists
                // after a render. It must be in place before any change event calls
                // RefreshFileList or OnClearFilesClick.
                this.ipReference = this.fileReaderService.CreateReference(this.DropTargetInput);

                // The script side uses this reference to call back into SetImageCrop and
                // ToggleCropDisplay.
                var dotNetReference = DotNetObjectReference.Create(this);

                // The argument order must match the script function's parameters exactly. Interop
                // arguments are positional, so swapping width and height values here would go
                // unnoticed at compile time.
                await JSRuntime.InvokeVoidAsync("SfImageCropper.startRenderWatch",
                                this.SfImageCropperDictId,
                                this.MaxCanvasWidthRems,
                                this.TabpMaxCanvasWidthRems,
                                this.MaxCanvasHeightRems,
                                this.TabpMaxCanvasHeightRems,
                                this.PreviewCanvasWidthRems,
                                this.PreviewCanvasHeightRems,
                                this.IsCropping,
                                this.RequiredAspectRatio,
                                this.UseSimplePicker,
                                dotNetReference);

                await JSRuntime.InvokeVoidAsync("SfImageCropper.render",
                                this.SfImageCropperDictId, 
                                false,
                                dotNetReference);

                // An initial image passed as a parameter is pushed to the cropper only after the
                // script object exists. Its file name is taken from the last segment of the URL
                // path.
                if (this.ImageSource != string.Empty)
                {
                    this.FileName = Path.GetFileName(this.ImageSource);
                    this.StateHasChanged();

                    await JSRuntime.InvokeVoidAsync("SfImageCropper.setImageSrc",
                            this.SfImageCropperDictId,
                            this.ImageSource);
                }
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
        }


        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            // Validate some optional parameters
            await base.OnInitializedAsync();

            // Ratios below 1 or above 10 are dropped, which allows from square up to 10:1 wide.
            // For example, 0.5 becomes null and the crop is free.
            if (this.RequiredAspectRatio != null && (this.RequiredAspectRatio < 1 || this.RequiredAspectRatio > 10))
            {
                RequiredAspectRatio = null;
            }
        }
        #endregion

        #region Rendering

        // Builds a grid column template from the label column width percentage
        private static string GetGridCols(double labelColumnWidthPct)
        {
            // Splits 100 fractional units between the label and the control. For example, 25 gives
            // "25fr 75fr". Zero or negative values give an empty template, so the grid uses its
            // default.
            return labelColumnWidthPct > 0d ? labelColumnWidthPct.ToString() + "fr " + (100d - labelColumnWidthPct).ToString() + "fr" : "";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers must stay unique and stable per position. Blazor diffs renders by
            // them, so renumbering or reusing one can make it update the wrong node.
            builder.OpenComponent<SfGridComponent>(0);
            builder.AddAttribute(1, "Cols", GetGridCols(this.HorizontalLabelColumnWidthPct));
            builder.AddAttribute(2, "PhabCols", GetGridCols(this.PhabHorizontalLabelColumnWidthPct));
            builder.AddAttribute(3, "TabpCols", GetGridCols(this.TabpHorizontalLabelColumnWidthPct));
            builder.AddAttribute(4, "TablCols", GetGridCols(this.TablHorizontalLabelColumnWidthPct));
            builder.AddAttribute(5, "NoteCols", GetGridCols(this.NoteHorizontalLabelColumnWidthPct));
            builder.AddAttribute(6, "DeskCols", GetGridCols(this.DeskHorizontalLabelColumnWidthPct));
            builder.AddAttribute(7, "ElasCols", GetGridCols(this.ElasHorizontalLabelColumnWidthPct));
            builder.AddAttribute(8, "RowGap", this.HorizontalRowGap);
            builder.AddAttribute(9, "PhabRowGap", this.PhabHorizontalRowGap);
            builder.AddAttribute(10, "TabpRowGap", this.TabpHorizontalRowGap);
            builder.AddAttribute(11, "TablRowGap", this.TablHorizontalRowGap);
            builder.AddAttribute(12, "NoteRowGap", this.NoteHorizontalRowGap);
            builder.AddAttribute(13, "DeskRowGap", this.DeskHorizontalRowGap);
            builder.AddAttribute(14, "ElasRowGap", this.ElasHorizontalRowGap);
            builder.AddAttribute(15, "ColGap", this.HorizontalColGap);
            builder.AddAttribute(16, "PhabColGap", this.PhabHorizontalColGap);
            builder.AddAttribute(17, "TabpColGap", this.TabpHorizontalColGap);
            builder.AddAttribute(18, "TablColGap", this.TablHorizontalColGap);
            builder.AddAttribute(19, "NoteColGap", this.NoteHorizontalColGap);
            builder.AddAttribute(20, "DeskColGap", this.DeskHorizontalColGap);
            builder.AddAttribute(21, "ElasColGap", this.ElasHorizontalColGap);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)this.RenderGridContent);
            builder.CloseComponent();
        }

        // Renders the optional label/help column and the image picker column
        private void RenderGridContent(RenderTreeBuilder builder)
        {
            if (Strings.HasValue(this.Label) || Strings.HasValue(this.Help))
            {
                // The label column is only emitted when there is text to show. Otherwise the
                // picker is the sole grid item.
                builder.OpenComponent<SfGridItemComponent>(23);
                builder.AddAttribute(24, "VerticalAlignItems", "flex-start");
                builder.AddAttribute(25, "ChildContent", (RenderFragment)this.RenderLabelWidget);
                builder.CloseComponent();
            }

            builder.OpenComponent<SfGridItemComponent>(41);
            builder.AddAttribute(42, "VerticalAlignItems", "flex-start");
            builder.AddAttribute(43, "ChildContent", (RenderFragment)this.RenderImagePicker);
            builder.CloseComponent();
        }

        // Renders the label and help text
        private void RenderLabelWidget(RenderTreeBuilder builder)
        {
            builder.OpenElement(26, "sf-widget");
            builder.AddMultipleAttributes(27, this.WrapperAttributes);
            builder.OpenComponent<SfGridComponent>(28);
            builder.AddAttribute(29, "RowGap", "0.25rem");
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(labelBuilder =>
            {
                if (Strings.HasValue(this.Label))
                {
                    labelBuilder.OpenComponent<SfGridItemComponent>(31);
                    labelBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenElement(33, "label");
                        itemBuilder.AddAttribute(34, "sf-control-label", true);
                        // Label and help text are rendered as raw markup, so callers may pass
                        // HTML.
                        itemBuilder.AddContent(35, (MarkupString)this.Label);
                        itemBuilder.CloseElement();
                    }));
                    labelBuilder.CloseComponent();
                }

                if (Strings.HasValue(this.Help))
                {
                    labelBuilder.OpenComponent<SfGridItemComponent>(36);
                    labelBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenElement(38, "small");
                        itemBuilder.AddAttribute(39, "sf-control-label", true);
                        itemBuilder.AddContent(40, (MarkupString)this.Help);
                        itemBuilder.CloseElement();
                    }));
                    labelBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Renders the file drop target and the image cropper
        private void RenderImagePicker(RenderTreeBuilder builder)
        {
            // The uploader and the cropper are both always rendered and switched with the hide
            // class. This way the captured element references stay valid across state changes.
            this.RenderUploader(builder);
            builder.AddMarkupContent(72, "\n");
            this.RenderCropper(builder);
        }

        // Renders the file drop target shown while there is no image
        private void RenderUploader(RenderTreeBuilder builder)
        {
            builder.OpenElement(44, "sf-upload");
            builder.AddMultipleAttributes(45, this.WrapperAttributes);
            // The drop target is hidden whenever an image source exists. The cropper takes its
            // place.
            builder.AddAttribute(46, "class", Strings.HasValue(this.ImageSource) ? "hide" : "");

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "sf-wrapper", true);
            builder.AddAttribute(49, "class", this.IpDropClass);

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "content " + this.OpenClass);

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "cloud");

            builder.OpenElement(54, "input");
            builder.AddAttribute(55, "type", "file");
            builder.AddAttribute(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, new Func<ChangeEventArgs, Task>(this.OnInputChange)));
            builder.AddAttribute(57, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, new Action<DragEventArgs>(this.OnIpDragEnter)));
            builder.AddAttribute(58, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, new Action<DragEventArgs>(this.OnIpDragLeave)));
            builder.AddElementReferenceCapture(59, value => this.DropTargetInput = value);
            builder.CloseElement();

            if (this.IsImageLoading)
            {
                builder.AddMarkupContent(60, "<i class=\"fas fa-circle-notch fa-spin\"></i>\n");
                builder.AddMarkupContent(61, "<p>Loading image...</p>");
            }
            else
            {
                builder.AddMarkupContent(62, "<i class=\"fal fa-image\"></i>\n");
                builder.AddMarkupContent(63, "<p>Click or drop</p>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Revert is offered only when a saved image exists and it has been replaced by a new
            // image or removed.
            if (this.OriginalImageUrl != string.Empty && (this.IsNewImage || this.Status == CropperStatus.Deleted))
            {
                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "sf-toolbar", true);
                builder.OpenElement(66, "button");
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(this.OnRevertCropImageClick)));
                builder.AddMarkupContent(68, "<i class=\"fas fa-save\" aria-hidden=\"true\"></i> Revert to Saved Image");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "sf-validation-message", true);
            builder.AddContent(71, this.ErrorMessage);
            builder.CloseElement();

            builder.CloseElement();
        }

        // Renders the image cropper with its crop mask and toolbar
        private void RenderCropper(RenderTreeBuilder builder)
        {
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "sf-image-cropper", true);
            builder.AddMultipleAttributes(75, this.WrapperAttributes);
            // The cropper is hidden while there is no image or one is still loading. It shows as a
            // modal only while cropping outside preview mode.
            builder.AddAttribute(76, "class", Strings.IsEmpty(this.ImageSource) || this.IsImageLoading ? "hide" : this.IsCropping && !this.PreviewMode ? "modal" : "");
            // These ids combine the dictionary key with fixed suffixes. The script side locates
            // elements this way, so the suffixes must match it.
            builder.AddAttribute(77, "id", this.SfImageCropperDictId.ToString() + "-imagecropper");
            builder.AddElementReferenceCapture(78, value => this.ImageCropperRef = value);

            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "sf-wrapper", true);

            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "image-container");
            builder.AddAttribute(83, "id", this.SfImageCropperDictId.ToString() + "-imagecontainer");

            builder.OpenElement(84, "img");
            builder.AddAttribute(85, "id", this.SfImageCropperDictId.ToString() + "-imagetemp");
            builder.CloseElement();

            builder.AddMarkupContent(86, "\n");

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "crop-mask");
            builder.AddAttribute(89, "id", this.SfImageCropperDictId.ToString() + "-cropmask");
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "node");
            builder.AddAttribute(92, "id", this.SfImageCropperDictId.ToString() + "-cropnode");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(93, "\n");

            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "sf-toolbar", true);

            if (!this.UseSimplePicker)
            {
                if (this.IsCropping)
                {
                    builder.AddMarkupContent(96, "<small>Drag the crop area to move it, and resize the crop area by dragging the tiny box in the corner.</small>\n");
                    builder.OpenElement(97, "button");
                    builder.AddAttribute(98, "class", "save");
                    builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(this.OnSaveCropImageClick)));
                    builder.AddMarkupContent(100, "<i class=\"fas fa-check-circle\"></i> Save Crop");
                    builder.CloseElement();
                }

                if (!this.IsCropping && this.ImageSource != string.Empty)
                {
                    if (this.IsNewImage)
                    {
                        // An automatic default crop offers "Crop" to start editing. A crop the
                        // user saved offers "Reset Crop" instead.
                        if (this.IsImageCroppedByDefault)
                        {
                            builder.OpenElement(101, "button");
                            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(this.OnBeginCropImageClick)));
                            builder.AddMarkupContent(103, "<i class=\"far fa-crop\"></i> Crop");
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(104, "button");
                            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(this.OnResetCropImageClick)));
                            builder.AddMarkupContent(106, "<i class=\"fal fa-undo\"></i> Reset Crop");
                            builder.CloseElement();
                        }
                    }
                    else
                    {
                        builder.OpenElement(107, "button");
                        builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(this.OnBeginCropImageClick)));
                        builder.AddMarkupContent(109, "<i class=\"far fa-crop\"></i> Crop");
                        builder.CloseElement();
                    }

                    if (!this.IsCropping && this.OriginalImageUrl != string.Empty && (this.IsNewImage || this.Status == CropperStatus.Deleted))
                    {
                        builder.OpenElement(110, "button");
                        builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(this.OnRevertCropImageClick)));
                        builder.AddMarkupContent(112, "<i class=\"fas fa-save\" aria-hidden=\"true\"></i> Revert to Saved Image");
                        builder.CloseElement();
                    }
                }

                // Remove is hidden during cropping so a crop in progress is not discarded with the
                // image.
                if ((!this.IsCropping || this.UseSimplePicker) && this.ImageSource != string.Empty)
                {
                    builder.OpenElement(113, "button");
                    builder.AddAttribute(114, "class", "remove");
                    builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(this.OnClearFilesClick)));
                    builder.AddMarkupContent(116, "<i class=\"fas fa-times-circle\" aria-hidden=\"true\"></i> Remove");
                    builder.CloseElement();
                }
            }
            else
            {
                if (this.OriginalImageUrl != string.Empty && (this.IsNewImage || this.Status == CropperStatus.Deleted))
                {
                    builder.OpenElement(117, "button");
                    builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(this.OnRevertCropImageClick)));
                    builder.AddMarkupContent(119, "<i class=\"fas fa-save\" aria-hidden=\"true\"></i> Revert to Saved Image");
                    builder.CloseElement();
                }

                if (this.UseSimplePicker && this.ImageSource != string.Empty)
                {
                    builder.OpenElement(120, "button");
                    builder.AddAttribute(121, "class", "remove");
                    builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(this.OnClearFilesClick)));
                    builder.AddMarkupContent(123, "<i class=\"fas fa-times-circle\" aria-hidden=\"true\"></i> Remove");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();

            builder.AddMarkupContent(124, "\n");

            builder.OpenElement(125, "span");
            builder.AddAttribute(126, "sf-validation-message", true);
            builder.AddContent(127, this.ErrorMessage);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
