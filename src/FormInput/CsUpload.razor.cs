/*
 * A Blazor form control that takes picked or dropped files from an input element, checks their
 * type, size and count, and reads each accepted file's bytes into memory while tracking per-file
 * read progress. The reader reference is only created after the first render, so the input
 * handlers depend on that render having happened. OnInputChange runs RefreshFileList, which
 * validates the files and, if they pass, calls UploadFiles. UploadFiles reads them chunk by chunk
 * into FileSourceBytes and re-renders after each chunk. The CSS classes, ErrorMessage,
 * WrapperAttributes and Valid together hold the error and drag state that SetErrorState,
 * SetDragState and ClearState switch between.
 */
using Garmerio.Core.Models;
using FSI = Garmerio.API.Models;
using global::Microsoft.AspNetCore.Http;
using global::Microsoft.AspNetCore.Components;
using global::Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Halide;
using Tewr.Blazor.FileReader;
using static Halide.Temporal;
using Garmerio.Shared.Services;

namespace Garmerio.Components.FormInput
{
    public partial class CsUpload : CsFormControl
    {
        [Parameter]
        public string CssClass { get; set; } = "";

        [Parameter]
        public int MaxFileCount { get; set; }

        [Parameter]
        public int MaxFileSizeMb { get; set; } = 1;

        [Parameter]
        public List<string> FileTypes { get; set; }

        [Parameter]
        public bool Required { get; set; }

        [Parameter]
        public string RequiredText { get; set; } = "";

        /// <summary>
        /// May be null, which is why it is cleared with ?. whenever files are read or the control
        /// is cleared.
        /// </summary>
        [Parameter]
        public List<(string, long)> InitialFiles { get; set; }

        public List<IFileInfo> FileList { get; set; } = new List<IFileInfo>();
        /// <summary>
        /// Holds one array per file, in the order the reader lists them; a zero-length file gets an
        /// empty array.
        /// </summary>
        public List<byte[]> FileSourceBytes { get; } = new List<byte[]>();
        /// <summary>
        /// Maps the key from MakeFileId to a read percentage between 0 and 100.
        /// </summary>
        private Dictionary<string, decimal> FileProgress { get; } = new Dictionary<string, decimal>();
        [Inject] protected HttpClient HttpClient { get; set; }
        [Inject]
        protected IFileReaderService fileReaderService { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }

        const string dropTargetDragClass = "droptarget-drag";
        const string errorStateClass = "error-state";

        /// <summary>
        /// Stays null until OnAfterRenderAsync runs for the first time.
        /// </summary>
        private IFileReaderRef ipReference;
        ElementReference dropTargetInput;

        public string EndpointUrl { get; set; } = "";

        public string ChunkFieldName { get; set; } = "files";

        public Dictionary<string, string> AdditionalFormContent { get; set; } = new Dictionary<string, string>();

        public bool Busy { get; set; }
        public bool UploadDone { get; set; }


        private readonly List<string> _ipdropClasses = new List<string>();

        /// <summary>
        /// The list joined with spaces so it can be used as a class attribute value.
        /// </summary>
        private string IpDropClass => string.Join(" ", _ipdropClasses);


        public string OpenClass = "";

        public bool Valid { get; set; } = true;

        private string ErrorMessage = "";

        /// <summary>
        /// ClearState rebuilds this with just the class entry, and SetErrorState adds an invalid
        /// entry.
        /// </summary>
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();



        public async Task OnInputChange(EventArgs e)
        {
            await RefreshFileList();
        }

        private async Task RefreshFileList()
        {
            FileList.Clear();
            FileProgress.Clear();

            UploadDone = false;
            Busy = false;

            ClearState();

            // Checks each file in turn; the first one that fails empties FileList and stops the
            // loop, so one bad file rejects the whole selection.
            foreach (var ipFile in await ipReference.EnumerateFilesAsync())
            {
                var fileInfo = await ipFile.ReadFileInfoAsync();
                // The check uses exact string equality, so the extension has to match a FileTypes
                // entry exactly; a null or empty FileTypes allows any type.
                if (FileTypes != null && FileTypes.Count > 0 && !FileTypes.Contains(fileInfo.Name.FileExtension()))
                {
                    FileList.Clear();
                    SetErrorState("You can only upload these file types: " + string.Join(", ", FileTypes.ToArray()));
                    break;
                }
                if (ExceedsMaxFileSize(fileInfo.Size))
                {
                    FileList.Clear();
                    SetErrorState(MaxFileSizeMessage());
                    break;
                }
                FileList.Add(fileInfo);
            }

            // The count limit is checked only after every file has passed; a MaxFileCount of 0 or
            // less means no limit.
            if (FileList.Count > 0)
            {
                if (MaxFileCount > 0 && FileList.Count > MaxFileCount)
                {
                    FileList.Clear();
                    // With MaxFileCount 1 the message is "You can only upload 1 file at a time.";
                    // with 3 it is "You can only upload up to 3 files at a time."
                    SetErrorState("You can only upload " + (MaxFileCount == 1 ? "" : "up to ") + MaxFileCount + " file" + (MaxFileCount == 1 ? "" : "s") + " at a time.");
                }
                else
                {
                    OpenClass = "open";
                    await UploadFiles();
                }
            }
            else
            {
                OpenClass = "";
            }

            StateHasChanged();
        }

        private void SetDragState()
        {
            _ipdropClasses.Add(dropTargetDragClass);
            _ipdropClasses.Remove(errorStateClass);
            ErrorMessage = "";
        }

        private void SetErrorState(string errorMessage)
        {
            _ipdropClasses.Add(errorStateClass);
            _ipdropClasses.Remove(dropTargetDragClass);
            ErrorMessage = errorMessage;
            WrapperAttributes.Add("invalid", "");
            Valid = false;
        }

        /// <summary>
        /// Puts the wrapper back to a valid state without errors, keeping CssClass as its class.
        /// </summary>
        private void ClearState()
        {
            _ipdropClasses.Remove(dropTargetDragClass);
            _ipdropClasses.Remove(errorStateClass);
            WrapperAttributes.Clear();
            WrapperAttributes.Add("class", CssClass);
            ErrorMessage = "";
            Valid = true;
        }



        /// <summary>
        /// Also clears the input element's value through the reader reference, so it must not be
        /// called before the first render.
        /// </summary>
        protected void ClearFiles()
        {
            ipReference.ClearValue();
            FileList.Clear();
            InitialFiles?.Clear();
            FileSourceBytes.Clear();
            FileProgress.Clear();

            UploadDone = false;
            Busy = false;

            OpenClass = "";

            ClearState();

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

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                // dropTargetInput is bound only once the component has rendered, so the reference
                // can't be created any earlier.
                ipReference = fileReaderService.CreateReference(dropTargetInput);
                await Task.FromResult<object>(null);
            }

        }

        protected async Task UploadClick()
        {
            await UploadFiles();
        }

        /// <summary>
        /// The 1024L factors make the multiplication use long, so it can't overflow int. With
        /// MaxFileSizeMb 1 the limit is 1,048,576 bytes, and a file of exactly that size is
        /// accepted. A value of 0 or less turns the check off.
        /// </summary>
        private bool ExceedsMaxFileSize(long size)
        {
            return MaxFileSizeMb > 0 && size > MaxFileSizeMb * 1024L * 1024L;
        }

        private string MaxFileSizeMessage()
        {
            return "You can only upload files up to " + MaxFileSizeMb + " MB in size.";
        }

        private void RejectOversizedFiles()
        {
            FileList.Clear();
            FileSourceBytes.Clear();
            FileProgress.Clear();
            Busy = false;
            UploadDone = false;
            OpenClass = "";
            // ClearState comes first so that WrapperAttributes does not already hold the invalid
            // key when SetErrorState adds it.
            ClearState();
            SetErrorState(MaxFileSizeMessage());
            StateHasChanged();
        }

        /// <summary>
        /// Builds a key from name, size and last-modified time, joined by "|".
        /// </summary>
        private static string MakeFileId(IFileInfo fileInfo)
        {
            return fileInfo.Name + "|" + fileInfo.Size + "|" + (fileInfo.LastModified != null ? fileInfo.LastModified.ToString() : "");
        }

        /// <summary>
        /// Gets the files again from the reader instead of using FileList, so their sizes are
        /// checked again here.
        /// </summary>
        public async Task UploadFiles()
        {
            Busy = true;
            UploadDone = false;
            FileProgress.Clear();
            FileSourceBytes.Clear();
            InitialFiles?.Clear();

            StateHasChanged();

            foreach (var ipFile in await ipReference.EnumerateFilesAsync())
            {
                var fileInfo = await ipFile.ReadFileInfoAsync();
                var fileContent = new List<byte>();

                // Checks the size the file reports before any of its bytes are read.
                if (ExceedsMaxFileSize(fileInfo.Size))
                {
                    RejectOversizedFiles();
                    return;
                }

                FileProgress.Add(MakeFileId(fileInfo), 0m);


                // Files of zero length are not read at all.
                if (fileInfo.Size > 0)
                {

                    StateHasChanged();

                    using (var fs = await ipFile.OpenReadAsync())
                    {
                        // The buffer is 1,024,000 bytes. A 2,500,000-byte file gives ceil(2.44) =
                        // 3 parts.
                        int bufferSize = 1024 * 1000;
                        byte[] buffer = new byte[bufferSize];
                        int bytesRead;
                        int partNumber = 1;
                        double totalParts = Math.Ceiling(fileInfo.Size / (double)bufferSize);

                        while ((bytesRead = await fs.ReadAsync(buffer.AsMemory(0, buffer.Length))) != 0)
                        {
                            // This also checks the bytes actually read so far, so the limit holds
                            // even if the reported size is too low.
                            if (ExceedsMaxFileSize(fileContent.Count + (long)bytesRead))
                            {
                                RejectOversizedFiles();
                                return;
                            }

                            string partialFilePath = $"{fileInfo.Name}.part_{partNumber++}.{totalParts}";

                            // Works out to 100 × Position / Length. For example, 1,024,000 bytes
                            // read out of 2,048,000 gives 50; the result is capped at 100 below.
                            FileProgress[MakeFileId(fileInfo)] = 100m / ((decimal)fs.Length / (decimal)fs.Position);
                            if (FileProgress[MakeFileId(fileInfo)] > 100)
                            {
                                FileProgress[MakeFileId(fileInfo)] = 100;
                            }

                            // The buffer is reused for each read, so only the first bytesRead
                            // bytes are copied.
                            fileContent.AddRange(buffer.Take(bytesRead));

                            StateHasChanged();
                        }
                    }

                    StateHasChanged();
                }

                FileSourceBytes.Add(fileContent.ToArray());

            }

            Busy = false;

            UploadDone = true;

            // Sets the inherited Dirty flag to mark that the control's value has changed.
            Dirty = true;

            StateHasChanged();
        }

        /// <summary>
        /// Any earlier error is cleared first. A Required control with no files then fails and
        /// shows RequiredText.
        /// </summary>
        public override async Task<bool> Validate()
        {
            ClearState();

            if (Required)
            {
                if (FileList.Count == 0)
                {
                    SetErrorState(RequiredText);
                }
            }

            StateHasChanged();

            return await Task.FromResult(Valid);
        }

        /// <summary>
        /// Fills WrapperAttributes with the class before the first render.
        /// </summary>
        protected override void OnInitialized()
        {
            ClearState();
        }
    }
}
