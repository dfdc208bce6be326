/*
 * A Blazor file-picker component checks the files chosen in a file input against allowed
 * extensions, a per-file size limit and a file count, then lists them with sizes and can read each
 * file's bytes into memory. The input element is captured during rendering, and after the first
 * render it is wrapped in a file-reader reference that RefreshFileList, UploadFiles and ClearFiles
 * all enumerate. FileList, FileProgress, Busy and UploadDone hold the shared state that the render
 * methods read to choose icons, progress text, the summary wording and whether the Upload button
 * shows. Error and drag styling are kept as a list of CSS classes plus an "invalid" wrapper
 * attribute, set and cleared together by three state helpers.
 */
using Garmerio.Components.UI;
using Garmerio.Core;
using Fynydd.Halide;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tewr.Blazor.FileReader;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using static Fynydd.Halide.Constants;
using System.Net.Http;

namespace Garmerio.Components.FormInput
{
    public class SfUploadComponent : SfFormControlComponent
    {
        /// <summary>
        /// Added to the drop wrapper while a drag is over the input, and removed on drag leave, on
        /// error and on reset.
        /// </summary>
        private const string dropTargetDragClass = "droptarget-drag";
        /// <summary>
        /// Added to the drop wrapper when validation fails, alongside the "invalid" wrapper
        /// attribute and an error message.
        /// </summary>
        private const string errorStateClass = "error-state";

        [Parameter] public string Label { get; set; } = "";
        [Parameter] public string Help { get; set; } = "";
        [Parameter] public int MaxFileSizeKb { get; set; } = 1024;
        [Parameter] public int MaxFileCount { get; set; }
        [Parameter] public string FileTypeExtensions { get; set; } = "";
        [Parameter] public bool Required { get; set; }
        [Parameter] public string RequiredText { get; set; } = "";
        [Parameter] public string OriginalFileName { get; set; }
        /// <summary>
        /// Name and byte-size pairs for files shown before anything is picked; they render only
        /// while FileList is empty, and ClearFiles and UploadFiles clear this same list instance,
        /// so the caller's list is emptied too.
        /// </summary>
        [Parameter] public List<(string, long)> InitialFiles { get; set; }


        public List<IFileInfo> FileList { get; set; } = new List<IFileInfo>();

        /// <summary>
        /// One byte array per enumerated file, in enumeration order, filled by UploadFiles; a
        /// zero-byte file still gets an empty array so the positions line up.
        /// </summary>
        public List<byte[]> FileSourceBytes { get; } = new List<byte[]>();
        /// <summary>
        /// Read progress from 0 to 100 per file, keyed by MakeFileId so the render pass can match
        /// entries to FileList items, which come from a separate enumeration of the same input.
        /// </summary>
        private Dictionary<string, decimal> FileProgress { get; } = new Dictionary<string, decimal>();

        public string EndpointUrl { get; set; } = "";
        [InjectAttribute] protected HttpClient HttpClient { get; set; }
        [InjectAttribute] protected IFileReaderService fileReaderService { get; set; }
        [InjectAttribute] protected IJSRuntime JS { get; set; }
        /// <summary>
        /// Null until the first render has finished, so the file-handling methods only work after
        /// OnAfterRenderAsync has run.
        /// </summary>
        IFileReaderRef ipReference;
        public string ChunkFieldName { get; set; } = "files";
        public Dictionary<string, string> AdditionalFormContent { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Busy is true while UploadFiles is reading; together with UploadDone it picks the summary
        /// word "Uploading", "DONE! Uploaded" or "Selected".
        /// </summary>
        public bool Busy { get; set; }
        public bool UploadDone { get; set; }

        private ElementReference dropTargetInput { get; set; }
        /// <summary>
        /// Classes joined by spaces into IpDropClass for the wrapper div; only the drag and error
        /// classes are ever added or removed.
        /// </summary>
        private readonly List<string> _ipdropClasses = new List<string>();
        /// <summary>
        /// Becomes "open" when a valid selection exists and is appended to the content div's class,
        /// so styling can expand the area.
        /// </summary>
        public string OpenClass = "";
        public async Task OnInputChange(System.EventArgs e)
        {
            await RefreshFileList();
        }
        /// <summary>
        /// Rebuilds FileList from the input's current files, resetting progress and error state
        /// first, so each change replaces the previous selection instead of adding to it.
        /// </summary>
        private async Task RefreshFileList()
        {
            FileList.Clear();
            FileProgress.Clear();
            UploadDone = false;
            Busy = false;

            // Runs before any SetErrorState below, which relies on the "invalid" attribute already
            // being removed.
            ClearState();

            foreach (var file in await ipReference.EnumerateFilesAsync())
            {
                var fileInfo = await file.ReadFileInfoAsync();

                // Spaces are stripped before splitting on commas, so "jpg, png" becomes the
                // entries "jpg" and "png"; Contains compares with the default string comparer, so
                // the file's extension must match an entry exactly, including case.
                if (FileTypeExtensions.HasValue() && !FileTypeExtensions.Replace(" ", "").Split(char.Parse(","), System.StringSplitOptions.RemoveEmptyEntries).Contains(fileInfo.Name.FileExtension()))
                {
                    // One bad file clears everything gathered so far and stops the loop, so
                    // nothing from the selection is kept.
                    FileList.Clear();
                    SetErrorState("You can only upload these file types: " + FileTypeExtensions);
                    break;
                }

                // A MaxFileSizeKb of zero or less means there is no size limit. A single oversized
                // file rejects the whole selection.
                if (MaxFileSizeKb > 0 && fileInfo.Size > MaxFileSizeKb * 1024L)
                {
                    FileList.Clear();
                    SetErrorState("You can only upload files up to " + MaxFileSizeKb.ToString() + " KB each.");
                    break;
                }

                FileList.Add(fileInfo);
            }

            // The count limit is checked only after every file has passed the type and size
            // checks; a count of zero or less means no count limit.
            if (FileList.Count > 0)
            {

                if (MaxFileCount > 0 && FileList.Count > MaxFileCount)
                {
                    FileList.Clear();
                    // With MaxFileCount 1 this reads "You can only upload 1 file at a time."; with
                    // 3 it reads "You can only upload up to 3 files at a time."
                    SetErrorState("You can only upload " + (MaxFileCount > 1 ? "up to " : "") + MaxFileCount.ToString() + " file" + (MaxFileCount == 1 ? "" : "s") + " at a time.");
                }
                else
                {
                    OpenClass = "open";
                }
            }
            else
            {
                OpenClass = "";
            }

            // Forces a re-render, because the awaits above mean the file list may change after the
            // event's own render has already happened.
            StateHasChanged();
        }

        #region Manage Drag State
        /// <summary>
        /// Entering a drag also clears any shown error, so the error class and message give way to
        /// the drag highlight.
        /// </summary>
        private void SetDragState()
        {
            _ipdropClasses.Add(dropTargetDragClass);
            _ipdropClasses.Remove(errorStateClass);
            ErrorMessage = "";
        }

        /// <summary>
        /// Sets both the CSS error class and the "invalid" wrapper attribute and marks the control
        /// invalid; callers run ClearState first so the attribute key is free.
        /// </summary>
        private void SetErrorState(string errorMessage)
        {
            _ipdropClasses.Add(errorStateClass);
            _ipdropClasses.Remove(dropTargetDragClass);
            ErrorMessage = errorMessage;
            WrapperAttributes.Add("invalid", "");
            Valid = false;
        }

        /// <summary>
        /// Puts the control back to its neutral, valid look; OnInitialized, drag leave,
        /// RefreshFileList, ClearFiles and Validate all start from here.
        /// </summary>
        private void ClearState()
        {
            _ipdropClasses.Remove(dropTargetDragClass);
            _ipdropClasses.Remove(errorStateClass);
            WrapperAttributes.Remove("invalid");
            ErrorMessage = "";
            Valid = true;
        }

        /// <summary>
        /// Resets the input element's value as well as all held file data, so the browser selection
        /// and the component state are both emptied.
        /// </summary>
        private void ClearFiles()
        {
            ipReference.ClearValue();

            FileList.Clear();
            if (InitialFiles != null)
            {
                InitialFiles.Clear();
            }

            FileSourceBytes.Clear();
            FileProgress.Clear();

            UploadDone = false;
            Busy = false;

            OpenClass = "";

            ClearState();

            StateHasChanged();
        }

        /// <summary>
        /// Bound to the input's dragenter event in BuildUploadArea; the drag event data is not
        /// used.
        /// </summary>
        public void OnIpDragEnter(System.EventArgs e)
        {
            SetDragState();
        }

        /// <summary>
        /// Leaving a drag fully resets the error state as well, not just the drag class.
        /// </summary>
        public void OnIpDragLeave(System.EventArgs e)
        {
            ClearState();
        }
        #endregion

        private string IpDropClass => string.Join(" ", _ipdropClasses);

        /// <summary>
        /// The input's ElementReference is only valid after it has been rendered, so the reader
        /// reference is created on the first render and not in OnInitialized.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                ipReference = fileReaderService.CreateReference(dropTargetInput);

                await Task.FromResult<object>(null);
            }
        }

        private async Task UploadClick()
        {
            await UploadFiles();
        }

        /// <summary>
        /// Builds a key from name, size and last-modified time, e.g. "a.png|2048|" when no
        /// timestamp exists; the same file read in two enumerations gives the same key.
        /// </summary>
        private string MakeFileId(IFileInfo fileInfo)
        {
            return fileInfo.Name + "|" + fileInfo.Size.ToString() + "|" + (fileInfo.LastModified.HasValue ? fileInfo.LastModified.ToString() : "");
        }

        /// <summary>
        /// Reads every selected file into memory and fills FileSourceBytes, updating FileProgress
        /// and re-rendering as it goes so the per-file progress text moves.
        /// </summary>
        public async Task UploadFiles()
        {
            Busy = true;
            UploadDone = false;
            FileProgress.Clear();
            FileSourceBytes.Clear();
            // Previously shown initial files are dropped once a new read starts.
            if (InitialFiles != null)
            {
                InitialFiles.Clear();
            }
            StateHasChanged();

            foreach (var file in await ipReference.EnumerateFilesAsync())
            {
                IFileInfo fileInfo = await file.ReadFileInfoAsync();
                List<byte> fileContent = new List<byte>();

                // Starting at zero makes the file render as "preparing" until its first chunk
                // arrives.
                FileProgress.Add(MakeFileId(fileInfo), 0m);

                if (fileInfo.Size > 0)
                {
                    StateHasChanged();

                    using (AsyncDisposableStream fs = await file.OpenReadAsync())
                    {
                        // Chunks are 1,024,000 bytes; a 2,500,000-byte file gives totalParts =
                        // ceil(2.44) = 3 reads.
                        int chunkSize = 1024 * 1000;
                        byte[] buffer = new byte[chunkSize];

                        int partNumber = 1;
                        double totalParts = Math.Ceiling(Convert.ToDouble(fileInfo.Size) / Convert.ToDouble(chunkSize));

                        long endOfFile;
                        // ReadAsync returns how many bytes it filled, and zero ends the loop at
                        // end of stream; the last chunk is usually shorter than the buffer.
                        while ((endOfFile = await fs.ReadAsync(buffer, 0, buffer.Length)) != 0)
                        {
                            string fileName = fileInfo.Name + ".part_" + (partNumber++).ToString() + "." + totalParts.ToString();

                            // Progress is 100 divided by Length/Position, which equals 100 ×
                            // Position / Length; after the first chunk of 2,500,000 bytes that is
                            // 100 / 2.44140625 = 40.96.
                            FileProgress[MakeFileId(fileInfo)] = 100m / ((decimal)fs.Length / (decimal)fs.Position);
                            // Capped so the display never goes past 100, and the render pass can
                            // test for exactly 100 to show the check icon.
                            if (FileProgress[MakeFileId(fileInfo)] > 100m)
                            {
                                FileProgress[MakeFileId(fileInfo)] = 100m;
                            }

                            // Only the bytes actually read are copied, so a short final chunk does
                            // not bring in stale bytes left from the previous one.
                            fileContent.AddRange(buffer.Take((int)endOfFile));

                            StateHasChanged();
                        }
                    }

                    StateHasChanged();
                }

                FileSourceBytes.Add(fileContent.ToArray());
            }

            // Set only after every file has been read, so the summary switches to "DONE! Uploaded"
            // at the end.
            Busy = false;
            UploadDone = true;
            StateHasChanged();
        }

        /// <summary>
        /// Fails only when Required is set and no file passed the checks; the error shown is
        /// RequiredText as given.
        /// </summary>
        public override async Task<bool> Validate()
        {
            ClearState();

            if (Required && FileList.Count == 0)
            {
                SetErrorState(RequiredText);
            }

            StateHasChanged();

            return await Task.FromResult(Valid);
        }

        private string ErrorMessage = "";
        public bool Valid { get; set; } = true;
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();

        protected override void OnInitialized()
        {
            ClearState();
        }

        #region Rendering
        /// <summary>
        /// Turns a label width percentage into a two-column grid template, e.g. 30 gives "30fr
        /// 70fr"; zero or below gives an empty string, so no template is set.
        /// </summary>
        private static string ColumnTemplate(double labelWidthPct)
        {
            return labelWidthPct > 0d ? labelWidthPct.ToString() + "fr " + (100d - labelWidthPct).ToString() + "fr" : "";
        }

        private bool HasInitialFiles => InitialFiles != null && InitialFiles.Count > 0;

        /// <summary>
        /// Sequence numbers are fixed literals tied to source positions, which Blazor's diffing
        /// relies on; new elements need numbers not yet used in this builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "sf-upload");
            // The "invalid" attribute added by SetErrorState reaches the outer element here.
            builder.AddMultipleAttributes(1, WrapperAttributes);
            builder.OpenComponent<SfGridComponent>(2);
            builder.AddAttribute(3, "Cols", ColumnTemplate(HorizontalLabelColumnWidthPct));
            builder.AddAttribute(4, "PhabCols", ColumnTemplate(PhabHorizontalLabelColumnWidthPct));
            builder.AddAttribute(5, "TabpCols", ColumnTemplate(TabpHorizontalLabelColumnWidthPct));
            builder.AddAttribute(6, "TablCols", ColumnTemplate(TablHorizontalLabelColumnWidthPct));
            builder.AddAttribute(7, "NoteCols", ColumnTemplate(NoteHorizontalLabelColumnWidthPct));
            builder.AddAttribute(8, "DeskCols", ColumnTemplate(DeskHorizontalLabelColumnWidthPct));
            builder.AddAttribute(9, "ElasCols", ColumnTemplate(ElasHorizontalLabelColumnWidthPct));
            builder.AddAttribute(10, "RowGap", HorizontalRowGap);
            builder.AddAttribute(11, "PhabRowGap", PhabHorizontalRowGap);
            builder.AddAttribute(12, "TabpRowGap", TabpHorizontalRowGap);
            builder.AddAttribute(13, "TablRowGap", TablHorizontalRowGap);
            builder.AddAttribute(14, "NoteRowGap", NoteHorizontalRowGap);
            builder.AddAttribute(15, "DeskRowGap", DeskHorizontalRowGap);
            builder.AddAttribute(16, "ElasRowGap", ElasHorizontalRowGap);
            builder.AddAttribute(17, "ColGap", HorizontalColGap);
            builder.AddAttribute(18, "PhabColGap", PhabHorizontalColGap);
            builder.AddAttribute(19, "TabpColGap", TabpHorizontalColGap);
            builder.AddAttribute(20, "TablColGap", TablHorizontalColGap);
            builder.AddAttribute(21, "NoteColGap", NoteHorizontalColGap);
            builder.AddAttribute(22, "DeskColGap", DeskHorizontalColGap);
            builder.AddAttribute(23, "ElasColGap", ElasHorizontalColGap);
            // Grid contents come from BuildGridContent as a child fragment, so the label area and
            // the upload area become its grid items.
            builder.AddAttribute(24, "ChildContent", (RenderFragment)BuildGridContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildGridContent(RenderTreeBuilder builder)
        {
            // The label column is left out when there is neither a label nor help text, leaving
            // the upload area as the only grid item.
            if (Label.HasValue() || Help.HasValue())
            {
                builder.OpenComponent<SfGridItemComponent>(25);
                builder.AddAttribute(26, "VerticalAlignItems", "flex-start");
                builder.AddAttribute(27, "ChildContent", (RenderFragment)BuildLabelArea);
                builder.CloseComponent();
            }

            builder.OpenComponent<SfGridItemComponent>(41);
            builder.AddAttribute(42, "VerticalAlignItems", "flex-start");
            builder.AddAttribute(43, "ChildContent", (RenderFragment)BuildUploadArea);
            builder.CloseComponent();
        }

        private void BuildLabelArea(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfGridComponent>(28);
            builder.AddAttribute(29, "RowGap", "0.25rem");
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(labelBuilder =>
            {
                if (Label.HasValue())
                {
                    labelBuilder.OpenComponent<SfGridItemComponent>(31);
                    labelBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenElement(33, "label");
                        itemBuilder.AddAttribute(34, "sf-control-label", true);
                        // Label and Help are wrapped in MarkupString, so their text renders as
                        // HTML markup, not as escaped text.
                        itemBuilder.AddContent(35, new MarkupString(Label));
                        itemBuilder.CloseElement();
                    }));
                    labelBuilder.CloseComponent();
                }

                if (Help.HasValue())
                {
                    labelBuilder.OpenComponent<SfGridItemComponent>(36);
                    labelBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenElement(38, "small");
                        itemBuilder.AddAttribute(39, "sf-control-label", true);
                        itemBuilder.AddContent(40, new MarkupString(Help));
                        itemBuilder.CloseElement();
                    }));
                    labelBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void BuildUploadArea(RenderTreeBuilder builder)
        {
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "sf-wrapper", true);
            builder.AddAttribute(46, "class", IpDropClass);

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "content " + OpenClass);

            builder.OpenElement(49, "div");
            // The click-or-drop prompt is hidden by a class, not removed, so the input stays in
            // the tree and its captured reference stays valid.
            builder.AddAttribute(50, "class", "cloud " + (FileList.Count > 0 || HasInitialFiles ? "hidden" : ""));
            builder.OpenElement(51, "input");
            builder.AddAttribute(52, "type", "file");
            builder.AddAttribute(53, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, new Func<ChangeEventArgs, Task>(OnInputChange)));
            builder.AddAttribute(54, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, new Action<DragEventArgs>(OnIpDragEnter)));
            builder.AddAttribute(55, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, new Action<DragEventArgs>(OnIpDragLeave)));
            builder.AddAttribute(56, "multiple", true);
            // Captures the input so OnAfterRenderAsync can build the file-reader reference from
            // it.
            builder.AddElementReferenceCapture(57, reference => dropTargetInput = reference);
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n<i class=\"fal fa-cloud-upload\"></i>\r\n");
            builder.AddMarkupContent(59, "<p>Click or drag and drop files here to upload</p>");
            builder.CloseElement();

            // A fresh selection takes priority over initial files; the initial list shows only
            // when nothing is selected.
            if (FileList.Count > 0)
            {
                BuildSelectedFiles(builder);
            }
            else if (HasInitialFiles)
            {
                BuildInitialFiles(builder);
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(118, "\r\n");
            builder.OpenElement(119, "span");
            builder.AddAttribute(120, "sf-validation-message", true);
            // Shows the message from SetErrorState, or nothing after ClearState.
            builder.AddContent(121, ErrorMessage);
            builder.CloseElement();
        }

        private void BuildSelectedFiles(RenderTreeBuilder builder)
        {
            // Stays true only if every listed file has a progress entry equal to 100; any missing
            // or partial entry makes it false.
            bool allUploaded = true;
            int fileCount = 0;
            long totalBytes = 0;

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "files");

            foreach (IFileInfo fileInfo in FileList)
            {
                string progressMarkup = "";
                string iconMarkup = "<i class=\"fas fa-file-plus\"></i>";

                fileCount++;
                totalBytes += fileInfo.Size;

                string fileId = MakeFileId(fileInfo);

                // Files with no progress entry have not been read yet and keep the default
                // "file-plus" icon with no progress text.
                if (FileProgress.ContainsKey(fileId))
                {
                    if (FileProgress[fileId] == 100m)
                    {
                        progressMarkup = "";
                        iconMarkup = "<i class=\"fas fa-check-circle\"></i>";
                    }
                    else if (FileProgress[fileId] == 0m)
                    {
                        allUploaded = false;
                        progressMarkup = "<span class=\"progress\"><i class=\"far fa-sync fa-spin\"></i>preparing</span>";
                    }
                    else
                    {
                        allUploaded = false;
                        progressMarkup = "<span class=\"progress\">Uploading: " + Strings.FormatNumber(FileProgress[fileId], NumberFormats.Percentage) + " complete</span>";
                    }
                }
                else
                {
                    allUploaded = false;
                }

                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "file");
                builder.OpenElement(64, "div");
                builder.AddContent(65, new MarkupString(iconMarkup));
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "class", "filename");
                builder.AddContent(68, fileInfo.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "size");
                builder.AddContent(71, Strings.FormatBytes(fileInfo.Size, true));
                builder.CloseElement();
                builder.AddContent(72, new MarkupString(progressMarkup));
                builder.CloseElement();
            }

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "summary");
            builder.OpenElement(75, "strong");
            builder.AddContent(76, UploadDone ? "DONE! Uploaded" : Busy ? "Uploading" : "Selected");
            builder.AddContent(77, " ");
            builder.AddContent(78, fileCount);
            builder.AddContent(79, " file");
            builder.AddContent(80, fileCount == 1 ? "" : "s");
            builder.AddContent(81, " (");
            builder.AddContent(82, Strings.FormatBytes(totalBytes, true));
            builder.AddContent(83, ")");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(84, "\r\n\r\n");
            builder.OpenElement(85, "div");
            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ClearFiles)));
            builder.AddContent(88, "Clear Selections");
            builder.CloseElement();
            builder.AddMarkupContent(89, " &nbsp; \r\n");

            // Once every file reads 100, the Upload button is dropped and only the clear button
            // stays.
            if (!allUploaded)
            {
                builder.OpenElement(90, "button");
                builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(UploadClick)));
                builder.AddContent(92, "Upload");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the name-and-size pairs from InitialFiles with a count and byte total; it has no
        /// progress state and offers only the clear button.
        /// </summary>
        private void BuildInitialFiles(RenderTreeBuilder builder)
        {
            long totalBytes = 0;

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "files");

            foreach ((string fileName, long fileSize) in InitialFiles)
            {
                totalBytes += fileSize;

                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "file");
                builder.OpenElement(97, "div");
                builder.OpenElement(98, "span");
                builder.AddAttribute(99, "class", "filename");
                builder.AddContent(100, fileName);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(101, "span");
                builder.AddAttribute(102, "class", "size");
                builder.AddContent(103, Strings.FormatBytes(fileSize, true));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "summary");
            builder.OpenElement(106, "strong");
            builder.AddContent(107, InitialFiles.Count);
            builder.AddContent(108, " file");
            builder.AddContent(109, InitialFiles.Count == 1 ? "" : "s");
            builder.AddContent(110, " (");
            builder.AddContent(111, Strings.FormatBytes(totalBytes, true));
            builder.AddContent(112, ")");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(113, "\r\n\r\n");
            builder.OpenElement(114, "div");
            builder.OpenElement(115, "button");
            builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ClearFiles)));
            builder.AddContent(117, "Clear Selections");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion
    }
}
