/*
 * Provides a Blazor form control where a user picks or drops an image file. The control checks the
 * file's type and size, converts it to a base64 data URL and hands it to a browser-side
 * CsImageCropper script object for display and cropping. The C# side tracks the source, raw bytes,
 * file name, crop info and a CropperStatus that tells the owning form what changed. The script
 * object keeps the canvas and crop mask, keyed by a Guid parsed from the cropper element's
 * reference id. Setup spans two renders: the first captures that id, and the next creates the file
 * reader reference and starts the script with a .NET reference it can call back through
 * SetImageCrop and ToggleCropDisplay.
 */
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Garmerio.Core.Models;
using Garmerio.Models;
using Tewr.Blazor.FileReader;

namespace Garmerio.Components.FormInput
{
    public class CsImageCropper : CsFormControl
    {
        /// <summary>
        /// Key passed to every CsImageCropper script call and used by ElementId. It is null until
        /// the first render, so ElementId yields ids such as "-imagecropper" until then.
        /// </summary>
        private Guid? CsImageCropperDictId;
        /// <summary>
        /// Reported through Status: New after a crop is saved or set by the script, Deleted after a
        /// stored image is removed, and None otherwise.
        /// </summary>
        private CropperStatus _status = CropperStatus.None;
        public enum CropperStatus
        {
            None, New, Deleted
        }

        /// <summary>
        /// True while the shown image came from the file input rather than the stored image. It
        /// chooses between the Crop and Reset Crop buttons and makes the Revert button appear.
        /// </summary>
        private bool IsNewImage = false;
        [Inject]
        protected IFileReaderService fileReaderService { get; set; }
        [Inject]
        protected IJSRuntime JSRuntime { get; set; }
        [Inject]
        protected HttpClient HttpClient { get; set; }

        /// <summary>
        /// Created during the second render from the file input element and used to enumerate
        /// picked files and to clear the input. It stays null before that render.
        /// </summary>
        private IFileReaderRef ipReference;
        private const string dropTargetDragClass = "droptarget-drag";
        private const string errorStateClass = "error-state";
        private const string RevertButtonMarkup = "<i class=\"fas fa-save\" aria-hidden=\"true\"></i> Revert to Saved Image";
        private const string CropButtonMarkup = "<i class=\"far fa-crop\"></i> Crop";
        private const string RemoveButtonMarkup = "<i class=\"fas fa-times-circle\" aria-hidden=\"true\"></i> Remove";
        /// <summary>
        /// Set on the first render so that exactly one later render runs the script setup, after
        /// which it is cleared.
        /// </summary>
        private bool renderClientObject;
        [Parameter]
        public string CssClass { get; set; } = string.Empty;

        [Parameter]
        public bool UseSimplePicker { get; set; }
        [Parameter]
        public bool Required { get; set; } = false;
        [Parameter]
        public string RequiredText { get; set; } = "Required";
        [Parameter]
        public bool EnableCropping { get; set; } = true;
        [Parameter]
        public int MaxFileSizeMb { get; set; } = 1;
        [Parameter]
        public string OriginalImageUrl { get; set; } = string.Empty;
        [Parameter]
        public string OriginalFileName { get; set; } = string.Empty;
        [Parameter]
        public string FileTypeExtensions { get; set; } = "gif,png,jpg,jpeg";
        /// <summary>
        /// Ratio the crop mask must keep. Values outside 1 to 10 are replaced with null during
        /// initialization and again before script setup, so 0.5 or 12 both end up as free cropping,
        /// while null stays null because comparisons with null are false.
        /// </summary>
        [Parameter]
        public double? RequiredAspectRatio { get; set; } = null;
        [Parameter]
        public double MaxCanvasWidthRems { get; set; } = 21;
        [Parameter]
        public double MaxCanvasHeightRems { get; set; } = 21;
        [Parameter]
        public double TabpMaxCanvasWidthRems { get; set; } = 35;
        [Parameter]
        public double TabpMaxCanvasHeightRems { get; set; } = 20.75;
        private double _PreviewCanvasWidthRems = 10;

        [Parameter]
        public double PreviewCanvasWidthRems
        {
            get { return _PreviewCanvasWidthRems; }
            set { _PreviewCanvasWidthRems = value; }
        }

        private double _PreviewCanvasHeightRems = 10;

        [Parameter]
        public double PreviewCanvasHeightRems
        {
            get { return _PreviewCanvasHeightRems; }
            set { _PreviewCanvasHeightRems = value; }
        }

        private string _imageSource = string.Empty;

        [Parameter]
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                // Only a value that differs from the last one accepted is applied. A parent
                // re-sending the same URL on each render therefore leaves alone a data URL the
                // user has since picked, while a genuinely new URL replaces both the shown source
                // and the revert target.
                if (RevertedImageUrl != value)
                {
                    _imageSource = value;
                    RevertedImageUrl = value;
                }
            }
        }
        /// <summary>
        /// Raw bytes of the current image, taken from a picked file or downloaded from the stored
        /// image URL. They are set to null by clear and by both revert paths.
        /// </summary>
        public byte[] ImageSourceBytes { get; set; }

        /// <summary>
        /// Fails when the field is required and has no image, or while the crop mask is open with a
        /// required ratio, so an unsaved crop blocks submission. Both cases show RequiredText.
        /// </summary>
        public override async Task<bool> Validate()
        {
            // Runs first because it rebuilds WrapperAttributes, so the "invalid" key that
            // SetErrorState adds is not already present from an earlier failure.
            ClearState();
            var isValid = true;

            if (Required && ImageSource == string.Empty)
            {
                isValid = false;
            }

            if (IsCropping)
            {
                if (RequiredAspectRatio != null)
                {
                    isValid = false;
                }
            }

            if (isValid)
            {
                ErrorMessage = string.Empty;
            }
            else
            {
                SetErrorState(RequiredText);
            }

            StateHasChanged();

            return await Task.FromResult(isValid);
        }

        public string FileName { get; set; }

        public SfImageCrop ImageCropInfo
        {
            get => imageCropInfo;
            set => imageCropInfo = value;
        }

        public CropperStatus Status => _status;

        public string DefaultImageUrl { get; set; }

        /// <summary>
        /// Captured in BuildInputTemplate. Its Id seeds CsImageCropperDictId on the first render.
        /// </summary>
        private ElementReference ImageCropperRef { get; set; }
        private ElementReference DropTargetInput { get; set; }
        /// <summary>
        /// Mostly kept as the opposite of IsCropping. Together the two pick the "modal" class for
        /// the cropper wrapper.
        /// </summary>
        public bool PreviewMode = true;
        private bool IsCropping = false;
        private bool IsImageLoading = false;
        /// <summary>
        /// CSS classes on the drop wrapper, joined with spaces by IpDropClass.
        /// </summary>
        protected List<string> _ipdropClasses = new List<string>();
        public string OpenClass = string.Empty;
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();
        protected string ErrorMessage = string.Empty;
        /// <summary>
        /// Image URL restored by the Revert button, and the comparison value in the ImageSource
        /// setter.
        /// </summary>
        private string RevertedImageUrl = string.Empty;

        /// <summary>
        /// Guards the toolbar handlers so one script sequence runs before another starts.
        /// </summary>
        private bool Busy { get; set; }

        protected string IpDropClass => string.Join(" ", _ipdropClasses);
        protected bool IsImageCroppedByDefault { get; set; }
        private SfImageCrop imageCropInfo;

        public async Task OnInputChange(EventArgs e)
        {
            await RefreshFileList();
        }

        /// <summary>
        /// Shows the drag highlight and drops any error shown on the drop target.
        /// </summary>
        private void SetDragState()
        {
            _ipdropClasses.Add(dropTargetDragClass);
            _ipdropClasses.Remove(errorStateClass);
            ErrorMessage = "";
        }

        /// <summary>
        /// Adds an "invalid" attribute that is spread onto both the upload and the cropper
        /// wrappers, and swaps the drag class for the error class.
        /// </summary>
        private void SetErrorState(string errorMessage)
        {
            WrapperAttributes.Add("invalid", "");

            _ipdropClasses.Add(errorStateClass);
            _ipdropClasses.Remove(dropTargetDragClass);
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Rebuilds the wrapper attributes so they hold only the class from CssClass, removing any
        /// "invalid" flag.
        /// </summary>
        private void ClearState()
        {
            WrapperAttributes.Clear();
            WrapperAttributes.Add("class", CssClass);
            _ipdropClasses.Remove(dropTargetDragClass);
            _ipdropClasses.Remove(errorStateClass);
            ErrorMessage = "";
        }

        /// <summary>
        /// Empties the file input, the script canvas and all local image state. RevertedImageUrl is
        /// kept, so Revert can still restore the stored image.
        /// </summary>
        protected async Task OnClearFilesClick()
        {
            await ipReference.ClearValue();
            Busy = false;
            OpenClass = "";
            ClearState();
            ImageCropInfo = null;
            IsCropping = false;
            IsImageLoading = false;
            _imageSource = string.Empty;
            ImageSourceBytes = null;
            IsNewImage = false;
            IsImageCroppedByDefault = false;
            await JSRuntime.InvokeVoidAsync("CsImageCropper.clear", CsImageCropperDictId);
            // Deleted is reported only when a stored image existed; removing a never-saved pick
            // leaves nothing for the form to change.
            if (OriginalImageUrl != string.Empty)
            {
                _status = CropperStatus.Deleted;
            }
            else
            {
                _status = CropperStatus.None;
            }
            StateHasChanged();
        }

        public void OnIpDragEnter(EventArgs e)
        {
            SetDragState();
        }

        public void OnIpDragLeave(EventArgs e)
        {
            ClearState();
        }

        /// <summary>
        /// Opens the crop mask. When the shown image is not a new pick and differs from
        /// OriginalImageUrl, the stored image is downloaded and re-sent as a data URL first;
        /// otherwise the script just resets and shows the mask.
        /// </summary>
        protected async Task OnBeginCropImageClick(EventArgs e)
        {
            if (!Busy)
            {
                Busy = true;
                IsImageCroppedByDefault = false;
                if (!IsNewImage)
                {
                    if (OriginalImageUrl != _imageSource)
                    {
                        _imageSource = OriginalImageUrl;
                        await JSRuntime.InvokeVoidAsync("CsImageCropper.forceCrop", CsImageCropperDictId);
                        FileName = OriginalFileName;
                        using (var client = new HttpClient())
                        {
                            // ImageSource reads the OriginalImageUrl just assigned. On a failed
                            // status nothing else happens, and the source stays that URL.
                            using (var response = await client.GetAsync(ImageSource))
                            {
                                if (response.IsSuccessStatusCode)
                                {
                                    var mimeType = response.Content.Headers.ContentType;

                                    ImageSourceBytes = await response.Content.ReadAsByteArrayAsync();
                                    // Builds a data URL from the Content-Type header value and the
                                    // bytes, e.g. "data:image/png;base64,...".
                                    _imageSource = $"data:{mimeType};base64,{Convert.ToBase64String(ImageSourceBytes)}";
                                    await JSRuntime.InvokeVoidAsync("CsImageCropper.setImageSrc", CsImageCropperDictId,
                                        ImageSource);
                                }
                            }
                        }
                    }
                    else
                    {
                        await JSRuntime.InvokeVoidAsync("CsImageCropper.reset", CsImageCropperDictId);
                        // The last argument true shows the mask, sized by the preview dimensions
                        // and constrained by RequiredAspectRatio.
                        await JSRuntime.InvokeVoidAsync("CsImageCropper.toggleCropMaskVisibility", CsImageCropperDictId,
                            PreviewCanvasWidthRems, PreviewCanvasHeightRems, RequiredAspectRatio, true);
                    }
                }
                else
                {
                    await JSRuntime.InvokeVoidAsync("CsImageCropper.reset", CsImageCropperDictId);
                    await JSRuntime.InvokeVoidAsync("CsImageCropper.toggleCropMaskVisibility", CsImageCropperDictId,
                        PreviewCanvasWidthRems, PreviewCanvasHeightRems, RequiredAspectRatio, true);
                }

                IsCropping = true;
                PreviewMode = false;
                StateHasChanged();
                Busy = false;
            }
        }

        /// <summary>
        /// Hides the mask without reading a crop, so ImageCropInfo and Status keep their earlier
        /// values. The EventCallback re-renders the component afterwards.
        /// </summary>
        protected async Task OnCancelCropImageClick(EventArgs e)
        {
            if (!Busy)
            {
                Busy = true;
                await JSRuntime.InvokeVoidAsync("CsImageCropper.toggleCropMaskVisibility", CsImageCropperDictId,
                    PreviewCanvasWidthRems, PreviewCanvasHeightRems, RequiredAspectRatio, false);
                IsCropping = false;
                PreviewMode = true;
                Busy = false;
            }
        }

        /// <summary>
        /// The script first leaves crop mode; getImageDimensions then supplies the crop that is
        /// stored and reported as New.
        /// </summary>
        protected async Task OnSaveCropImageClick(EventArgs e)
        {
            if (!Busy)
            {
                Busy = true;
                await JSRuntime.InvokeAsync<SfImageCrop>("CsImageCropper.exitCropper", CsImageCropperDictId);
                var response = await JSRuntime.InvokeAsync<SfImageCrop>("CsImageCropper.getImageDimensions",
                    CsImageCropperDictId);
                ImageCropInfo = response;
                IsCropping = false;
                PreviewMode = true;
                IsImageCroppedByDefault = false;
                _status = CropperStatus.New;
                Busy = false;
                ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Reopens the mask from a reset state. Only a stored image falls back to None, because a
        /// new pick is still a change the form must save.
        /// </summary>
        protected async Task OnResetCropImageClick(EventArgs e)
        {
            if (!Busy)
            {
                Busy = true;
                await JSRuntime.InvokeVoidAsync("CsImageCropper.reset", CsImageCropperDictId);
                await JSRuntime.InvokeVoidAsync("CsImageCropper.toggleCropMaskVisibility", CsImageCropperDictId,
                    PreviewCanvasWidthRems, PreviewCanvasHeightRems, RequiredAspectRatio, true);
                PreviewMode = false;
                IsCropping = true;
                if (!IsNewImage)
                {
                    _status = CropperStatus.None;
                }

                Busy = false;
            }
        }

        /// <summary>
        /// Returns to RevertedImageUrl and discards the picked bytes and file name, so the form
        /// sees no change (status None).
        /// </summary>
        protected async Task OnRevertCropImageClick(EventArgs e)
        {
            if (!Busy)
            {
                Busy = true;
                await JSRuntime.InvokeVoidAsync("CsImageCropper.exitCropper", CsImageCropperDictId);
                await JSRuntime.InvokeVoidAsync("CsImageCropper.toggleCropMaskVisibility", CsImageCropperDictId,
                    PreviewCanvasWidthRems, PreviewCanvasHeightRems, RequiredAspectRatio, false);
                IsCropping = false;
                PreviewMode = true;
                IsNewImage = false;
                ImageSourceBytes = null;
                _imageSource = RevertedImageUrl;
                await JSRuntime.InvokeVoidAsync("CsImageCropper.setImageSrc", CsImageCropperDictId, ImageSource);
                FileName = OriginalFileName;
                _status = CropperStatus.None;
                Busy = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Called by the owning form after a save: the stored image (DefaultImageUrl) becomes the
        /// saved image, with nothing pending.
        /// </summary>
        public async Task Revert()
        {
            IsCropping = false;
            PreviewMode = true;
            IsNewImage = false;
            ImageSourceBytes = null;
            // DefaultImageUrl, or an empty string when it is null, becomes the shown, revert and
            // stored URL at once. This hides the Revert button and makes the setter ignore the
            // same URL sent again as a parameter.
            _imageSource = RevertedImageUrl = OriginalImageUrl = DefaultImageUrl ?? string.Empty;
            _status = CropperStatus.None;
            await JSRuntime.InvokeVoidAsync("CsImageCropper.setImageSrc", CsImageCropperDictId, ImageSource);
            StateHasChanged();
        }

        /// <summary>
        /// Reads picked files into a data URL. IsImageLoading blocks overlapping change events
        /// while the loading text is shown.
        /// </summary>
        private async Task RefreshFileList()
        {
            if (!IsImageLoading)
            {
                IsImageLoading = true;
                Busy = true;
                PreviewMode = true;
                ClearState();
                // Also removes the CssClass entry that ClearState just added.
                WrapperAttributes.Clear();
                // A rejected file sets the error and stops the loop, leaving the previously shown
                // image in place. When several files are accepted, the last one wins.
                foreach (var file in await ipReference.EnumerateFilesAsync())
                {
                    using (var memoryStream = await file.CreateMemoryStreamAsync())
                    {
                        var fileInfo = await file.ReadFileInfoAsync();

                        if (FileTypeExtensions.HasValue())
                        {
                            // "Png, JPG" becomes ["png", "jpg"]. The picked file's extension is
                            // lowercased before the comparison.
                            var acceptedExtensions = FileTypeExtensions.ToLower().Replace(" ", "")
                                .Split(',', StringSplitOptions.RemoveEmptyEntries);
                            if (!acceptedExtensions.Contains(Strings.FileExtension(fileInfo.Name).ToLower()))
                            {
                                SetErrorState("You can only choose these file types: " +
                                              FileTypeExtensions.ToLower());
                                break;
                            }
                        }

                        // Bytes per megabyte: MaxFileSizeMb 1 gives 1048576, so a 1048577-byte
                        // file is rejected. Zero rejects any non-empty file.
                        var maxFileSizeMb = Math.Round(MaxFileSizeMb * (decimal)1048576.0);
                        if (fileInfo.Size > maxFileSizeMb)
                        {
                            SetErrorState("File too large. Must be " +
                                          (MaxFileSizeMb * 1048576).FormatBytes(false) + " or smaller.");
                            break;
                        }

                        ImageSourceBytes = memoryStream.ToArray();
                        _imageSource = $"data:{fileInfo.Type};base64,{Convert.ToBase64String(ImageSourceBytes)}";
                        // Re-renders mid-loop while IsImageLoading still shows the loading text.
                        StateHasChanged();
                        FileName = fileInfo.Name;
                        IsNewImage = true;

                        // Sent before setImageSrc so the script gets this call ahead of the new
                        // image.
                        await JSRuntime.InvokeVoidAsync("CsImageCropper.enableAspectRatioCheckAfterImageLoaded",
                            CsImageCropperDictId);
                        // With a ratio, setCropState is sent to the script. Both branches leave
                        // the cropper in preview mode.
                        if (RequiredAspectRatio != null && RequiredAspectRatio != 0)
                        {
                            IsCropping = false;
                            PreviewMode = true;
                            await JSRuntime.InvokeVoidAsync("CsImageCropper.setCropState", CsImageCropperDictId);
                        }
                        else
                        {
                            IsCropping = false;
                            PreviewMode = true;
                        }

                        await JSRuntime.InvokeVoidAsync("CsImageCropper.setImageSrc", CsImageCropperDictId,
                            ImageSource);
                    }
                }

                IsImageLoading = false;
                Busy = false;
            }
        }

        /// <summary>
        /// Stores a crop the script chose rather than the user. The flag makes the toolbar offer
        /// Crop instead of Reset Crop for a new image.
        /// </summary>
        public void SaveCropInfo(SfImageCrop imageCropInfo)
        {
            IsCropping = false;
            IsImageCroppedByDefault = true;
            ImageCropInfo = imageCropInfo;
            _status = CropperStatus.New;
            StateHasChanged();
        }

        /// <summary>
        /// Called from script through ToggleCropDisplay. The explicit StateHasChanged is needed
        /// because JS-invoked calls do not trigger a render.
        /// </summary>
        public void ToggleCropDisplayFunc(bool showCropModal)
        {
            if (showCropModal)
            {
                IsCropping = true;
                PreviewMode = false;
                StateHasChanged();
            }
            else
            {
                IsCropping = false;
                PreviewMode = true;
                StateHasChanged();
            }
        }

        /// <summary>
        /// The script calls this under the name "SetImageCrop" through the .NET reference passed in
        /// startRenderWatch.
        /// </summary>
        [JSInvokable("SetImageCrop")]
        public void SetImageCropFunc(SfImageCrop imageCropInfo)
        {
            SaveCropInfo(imageCropInfo);
        }

        [JSInvokable("ToggleCropDisplay")]
        public void ToggleCropDisplay(bool showCropModal)
        {
            ToggleCropDisplayFunc(showCropModal);
        }

        /// <summary>
        /// On the first render the captured cropper reference supplies the Guid, and
        /// StateHasChanged forces a render with the real element ids. The next render then runs the
        /// one-time script setup.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                CsImageCropperDictId = new Guid(ImageCropperRef.Id);
                StateHasChanged();
                renderClientObject = true;
            }
            else
            {
                if (renderClientObject)
                {
                    // Re-applies the 1 to 10 limit, since parameters may have been set again after
                    // initialization.
                    if (RequiredAspectRatio < 1 || RequiredAspectRatio > 10)
                    {
                        RequiredAspectRatio = null;
                    }

                    renderClientObject = false;
                    ipReference = fileReaderService.CreateReference(DropTargetInput);

                    // One reference goes to both startRenderWatch and render, letting the script
                    // call SetImageCrop and ToggleCropDisplay.
                    var dotNetReference = DotNetObjectReference.Create(this);
                    await JSRuntime.InvokeVoidAsync("CsImageCropper.startRenderWatch", CsImageCropperDictId,
                        MaxCanvasWidthRems, TabpMaxCanvasWidthRems, MaxCanvasHeightRems, TabpMaxCanvasHeightRems,
                        PreviewCanvasWidthRems, PreviewCanvasHeightRems, IsCropping, RequiredAspectRatio,
                        UseSimplePicker, dotNetReference);

                    await JSRuntime.InvokeVoidAsync("CsImageCropper.render", CsImageCropperDictId, false,
                        dotNetReference);

                    if (ImageSource != string.Empty)
                    {
                        var fileName = Path.GetFileName(ImageSource);
                        FileName = fileName;
                        StateHasChanged();
                        await JSRuntime.InvokeVoidAsync("CsImageCropper.setImageSrc", CsImageCropperDictId,
                            ImageSource);
                    }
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

        /// <summary>
        /// Puts CssClass into the wrapper attributes before the first render and limits the ratio
        /// to 1 to 10 or null.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            ClearState();
            if (RequiredAspectRatio < 1 || RequiredAspectRatio > 10)
            {
                RequiredAspectRatio = null;
            }
        }

        /// <summary>
        /// Wraps the control in a CsInputLabel, passing the label and layout settings inherited
        /// from CsFormControl and BuildInputTemplate as its input content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-image-cropper", true);
            builder.AddAttribute(2, "cs-form-control", true);

            builder.OpenComponent<CsInputLabel>(3);
            builder.AddAttribute(4, "Content", Content);
            builder.AddAttribute(5, "FieldName", FieldName);
            builder.AddAttribute(6, "Label", Label);
            builder.AddAttribute(7, "Help", Help);
            builder.AddAttribute(8, "Required", Required);
            builder.AddAttribute(9, "HorizontalLabelColumnWidthRem", HorizontalLabelColumnWidthRem);
            builder.AddAttribute(10, "PhabHorizontalLabelColumnWidthRem", PhabHorizontalLabelColumnWidthRem);
            builder.AddAttribute(11, "TabpHorizontalLabelColumnWidthRem", TabpHorizontalLabelColumnWidthRem);
            builder.AddAttribute(12, "TablHorizontalLabelColumnWidthRem", TablHorizontalLabelColumnWidthRem);
            builder.AddAttribute(13, "NoteHorizontalLabelColumnWidthRem", NoteHorizontalLabelColumnWidthRem);
            builder.AddAttribute(14, "DeskHorizontalLabelColumnWidthRem", DeskHorizontalLabelColumnWidthRem);
            builder.AddAttribute(15, "ElasHorizontalLabelColumnWidthRem", ElasHorizontalLabelColumnWidthRem);
            builder.AddAttribute(16, "HorizontalColGap", HorizontalColGap);
            builder.AddAttribute(17, "PhabHorizontalColGap", PhabHorizontalColGap);
            builder.AddAttribute(18, "TabpHorizontalColGap", TabpHorizontalColGap);
            builder.AddAttribute(19, "TablHorizontalColGap", TablHorizontalColGap);
            builder.AddAttribute(20, "NoteHorizontalColGap", NoteHorizontalColGap);
            builder.AddAttribute(21, "DeskHorizontalColGap", DeskHorizontalColGap);
            builder.AddAttribute(22, "ElasHorizontalColGap", ElasHorizontalColGap);
            builder.AddAttribute(23, "HorizontalRowGap", HorizontalRowGap);
            builder.AddAttribute(24, "PhabHorizontalRowGap", PhabHorizontalRowGap);
            builder.AddAttribute(25, "TabpHorizontalRowGap", TabpHorizontalRowGap);
            builder.AddAttribute(26, "TablHorizontalRowGap", TablHorizontalRowGap);
            builder.AddAttribute(27, "NoteHorizontalRowGap", NoteHorizontalRowGap);
            builder.AddAttribute(28, "DeskHorizontalRowGap", DeskHorizontalRowGap);
            builder.AddAttribute(29, "ElasHorizontalRowGap", ElasHorizontalRowGap);
            builder.AddAttribute(30, "InputTemplate", new RenderFragment(BuildInputTemplate));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Prefixes a suffix with the cropper Guid so the script can find this instance's elements.
        /// </summary>
        private string ElementId(string suffix) => CsImageCropperDictId + "-" + suffix;

        /// <summary>
        /// Renders two sibling blocks: the upload drop target, hidden once an image is set, and the
        /// cropper, hidden while empty or loading. Sequence numbers are fixed constants, which
        /// Blazor's diffing needs; keep them unique and unchanged when editing.
        /// </summary>
        private void BuildInputTemplate(RenderTreeBuilder builder)
        {
            // Upload drop target
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-upload", true);
            builder.AddAttribute(2, "cs-form-control", true);
            builder.AddMultipleAttributes(3, WrapperAttributes);
            builder.AddAttribute(4, "class", ImageSource.HasValue() ? "hide" : "");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "cs-wrapper", true);
            builder.AddAttribute(7, "class", IpDropClass);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "content " + OpenClass);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "cloud");

            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "file");
            // Drag enter and leave only toggle CSS classes; the file itself arrives through
            // onchange, which runs RefreshFileList.
            builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChange));
            builder.AddAttribute(15, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, OnIpDragEnter));
            builder.AddAttribute(16, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, OnIpDragLeave));
            builder.AddElementReferenceCapture(17, reference => DropTargetInput = reference);
            builder.CloseElement();

            if (IsImageLoading)
            {
                builder.AddMarkupContent(18, "<i class=\"fas fa-circle-notch fa-spin\"></i>");
                builder.AddMarkupContent(19, "<p>Loading image...</p>");
            }
            else
            {
                builder.AddMarkupContent(20, "<i class=\"fal fa-image\"></i>");
                builder.AddMarkupContent(21, "<p>Click or drop file to upload</p>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The Revert button appears only when a stored image exists and has been replaced by a
            // pick or removed.
            if (OriginalImageUrl != string.Empty && (IsNewImage || Status == CropperStatus.Deleted))
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "cs-toolbar", true);
                AddToolbarButton(builder, 24, null,
                    EventCallback.Factory.Create<MouseEventArgs>(this, OnRevertCropImageClick), RevertButtonMarkup);
                builder.CloseElement();
            }

            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "cs-validation-message", true);
            builder.AddContent(27, ErrorMessage);
            builder.CloseElement();

            builder.CloseElement();

            // Cropper
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "cs-image-cropper", true);
            builder.AddAttribute(30, "cs-form-control", true);
            builder.AddMultipleAttributes(31, WrapperAttributes);
            // Empty or loading gives "hide", cropping outside preview gives "modal", and otherwise
            // no class.
            builder.AddAttribute(32, "class",
                ImageSource.IsEmpty() || IsImageLoading ? "hide" : IsCropping && !PreviewMode ? "modal" : "");
            builder.AddAttribute(33, "id", ElementId("imagecropper"));
            builder.AddElementReferenceCapture(34, reference => ImageCropperRef = reference);

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "cs-wrapper", true);

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "image-container");
            builder.AddAttribute(39, "id", ElementId("imagecontainer"));

            builder.OpenElement(40, "img");
            builder.AddAttribute(41, "id", ElementId("imagetemp"));
            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "crop-mask");
            builder.AddAttribute(44, "id", ElementId("cropmask"));

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "node");
            builder.AddAttribute(47, "id", ElementId("cropnode"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "cs-toolbar", true);

            // The full toolbar offers crop, reset, revert and remove; the simple picker offers
            // only revert and remove.
            if (!UseSimplePicker)
            {
                if (IsCropping)
                {
                    builder.AddMarkupContent(50,
                        "<small>Drag the crop area to move it, and resize the crop area by dragging the tiny box in the corner.</small>");
                    AddToolbarButton(builder, 51, "save",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveCropImageClick),
                        "<i class=\"fas fa-check-circle\"></i> Save Crop");
                }

                if (!IsCropping && ImageSource != string.Empty)
                {
                    if (IsNewImage)
                    {
                        // A crop set by the script offers Crop; a crop saved by the user offers
                        // Reset Crop.
                        if (IsImageCroppedByDefault)
                        {
                            AddToolbarButton(builder, 52, null,
                                EventCallback.Factory.Create<MouseEventArgs>(this, OnBeginCropImageClick),
                                CropButtonMarkup);
                        }
                        else
                        {
                            AddToolbarButton(builder, 53, null,
                                EventCallback.Factory.Create<MouseEventArgs>(this, OnResetCropImageClick),
                                "<i class=\"fal fa-undo\"></i> Reset Crop");
                        }
                    }
                    else
                    {
                        AddToolbarButton(builder, 54, null,
                            EventCallback.Factory.Create<MouseEventArgs>(this, OnBeginCropImageClick),
                            CropButtonMarkup);
                    }

                    if (!IsCropping && OriginalImageUrl != string.Empty &&
                        (IsNewImage || Status == CropperStatus.Deleted))
                    {
                        AddToolbarButton(builder, 55, null,
                            EventCallback.Factory.Create<MouseEventArgs>(this, OnRevertCropImageClick),
                            RevertButtonMarkup);
                    }
                }

                // Remove stays hidden while the crop mask is open.
                if ((!IsCropping || UseSimplePicker) && ImageSource != string.Empty)
                {
                    AddToolbarButton(builder, 56, "remove",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnClearFilesClick), RemoveButtonMarkup);
                }
            }
            else
            {
                if (OriginalImageUrl != string.Empty && (IsNewImage || Status == CropperStatus.Deleted))
                {
                    AddToolbarButton(builder, 57, null,
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnRevertCropImageClick),
                        RevertButtonMarkup);
                }

                if (UseSimplePicker && ImageSource != string.Empty)
                {
                    AddToolbarButton(builder, 58, "remove",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnClearFilesClick), RemoveButtonMarkup);
                }
            }

            builder.CloseElement();

            builder.OpenElement(59, "span");
            builder.AddAttribute(60, "cs-validation-message", true);
            builder.AddContent(61, ErrorMessage);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one toolbar button inside its own region, so the inner sequence numbers 0 to 3
        /// do not clash with the caller's. The caller's sequence must be unique per call site, and
        /// the class attribute is left out when cssClass is null.
        /// </summary>
        private static void AddToolbarButton(RenderTreeBuilder builder, int sequence, string cssClass,
            EventCallback<MouseEventArgs> onClick, string markup)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            builder.AddAttribute(2, "onclick", onClick);
            builder.AddMarkupContent(3, markup);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
