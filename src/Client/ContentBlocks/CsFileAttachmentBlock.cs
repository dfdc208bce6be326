/*
 * Renders one attached file as a two-column grid: an icon, then a column with the display name,
 * size, type name and links. The icon comes from a lowercase extension table first, then from
 * suffix matches on the file's type name, and otherwise stays the generic file icon. An Open link
 * appears only for extensions in openableTypes. The Download link runs a client-side
 * JsHelpers.download call with the escaped URL and stored filename. The outer div is always
 * emitted, so a missing Content or file entity yields an empty div instead of nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsFileAttachmentBlock : CsRenderComponent
    {
        /// <summary>
        /// Its File.Entity must be set for the file row to render; Content.File itself is
        /// dereferenced without a check.
        /// </summary>
        [Parameter]
        public FileAttachmentUnit Content { get; set; }

        [Parameter]
        public bool Signed { get; set; }

        protected override async Task OnInitializedAsync() => await base.OnInitializedAsync();
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "cs-file-attachment-block", true);
            __builder.AddMarkupContent(2, "\r\n");

            if (Content != null && Content.File.Entity != null)
            {
                // Rebuilt on every render. Lookups use the default case-sensitive comparer against
                // an already-lowercased extension, so new keys must be lowercase. The "*" key is
                // the generic fallback.
                Dictionary<string, string> FileIcons = new Dictionary<string, string>()
                {
                    { "*", "fal fa-file" },
                    { "zip", "fal fa-file-archive" },
                    { "rar", "fal fa-file-archive" },
                    { "7z", "fal fa-file-archive" },
                    { "pdf", "fal fa-file-pdf" },
                    { "doc", "fal fa-file-word" },
                    { "docx", "fal fa-file-word" },
                    { "dot", "fal fa-file-word" },
                    { "wbk", "fal fa-file-word" },
                    { "docm", "fal fa-file-word" },
                    { "dotx", "fal fa-file-word" },
                    { "dotm", "fal fa-file-word" },
                    { "docb", "fal fa-file-word" },
                    { "xls", "fal fa-file-excel" },
                    { "xlsx", "fal fa-file-excel" },
                    { "xlt", "fal fa-file-excel" },
                    { "xlm", "fal fa-file-excel" },
                    { "xlsm", "fal fa-file-excel" },
                    { "xltx", "fal fa-file-excel" },
                    { "xltm", "fal fa-file-excel" },
                    { "xlsb", "fal fa-file-excel" },
                    { "xla", "fal fa-file-excel" },
                    { "xlam", "fal fa-file-excel" },
                    { "xlw", "fal fa-file-excel" },
                    { "ppt", "fal fa-file-powerpoint" },
                    { "pptx", "fal fa-file-powerpoint" },
                    { "pot", "fal fa-file-powerpoint" },
                    { "pps", "fal fa-file-powerpoint" },
                    { "pptm", "fal fa-file-powerpoint" },
                    { "potx", "fal fa-file-powerpoint" },
                    { "potm", "fal fa-file-powerpoint" },
                    { "ppam", "fal fa-file-powerpoint" },
                    { "ppsx", "fal fa-file-powerpoint" },
                    { "ppsm", "fal fa-file-powerpoint" },
                    { "sldx", "fal fa-file-powerpoint" },
                    { "sldm", "fal fa-file-powerpoint" },
                    { "wav", "fal fa-file-audio" },
                    { "mp3", "fal fa-file-audio" },
                    { "wma", "fal fa-file-audio" },
                    { "m4a", "fal fa-file-audio" },
                    { "mp4", "fal fa-file-video" },
                    { "mov", "fal fa-file-video" },
                    { "m4v", "fal fa-file-video" },
                    { "wmv", "fal fa-file-video" },
                    { "jpg", "fal fa-file-image" },
                    { "jpeg", "fal fa-file-image" },
                    { "png", "fal fa-file-image" },
                    { "gif", "fal fa-file-image" },
                    { "tif", "fal fa-file-image" },
                    { "tiff", "fal fa-file-image" },
                    { "bmp", "fal fa-file-image" },
                    { "psd", "fal fa-file-image" },
                    { "psb", "fal fa-file-image" },
                    { "ai", "fal fa-file-image" },
                    { "eps", "fal fa-file-image" }
                };

                // Only extensions in this list get an Open link and its separator; every other
                // file shows Download alone.
                List<string> openableTypes = new List<string>() { "pdf", "jpg", "jpeg", "png", "gif" };
                // Lowercased so an upper-case extension such as "PDF" still finds the "pdf"
                // entries in the icon table and openableTypes.
                string fileExt = Content.File.Entity.Filename.FileExtension().ToLower();
                string fileIcon = FileIcons["*"];
                // This type name serves both as the fallback for icon selection and as visible
                // text after the file size.
                string fileType = Content.File.Entity.Filename.GetFileTypeName();

                // An exact extension match wins over any type-name rule. The suffix checks run in
                // order and each needs a leading space and exact case, since EndsWith(string) is a
                // case-sensitive, culture-aware comparison. A type name ending " video" gets the
                // video icon; one ending "Video" or none of these suffixes keeps the generic icon.
                if (FileIcons.ContainsKey(fileExt))
                {
                    fileIcon = FileIcons[fileExt];
                }
                else if (fileType.EndsWith(" image"))
                {
                    fileIcon = "fal fa-file-image";
                }
                else if (fileType.EndsWith(" video"))
                {
                    fileIcon = "fal fa-file-video";
                }
                else if (fileType.EndsWith(" audio"))
                {
                    fileIcon = "fal fa-file-audio";
                }
                else if (fileType.EndsWith(" archive"))
                {
                    fileIcon = "fal fa-file-archive";
                }
                else if (fileType.EndsWith(" document"))
                {
                    // The document suffix maps to "fal fa-file-alt", an icon that appears nowhere
                    // in the extension table.
                    fileIcon = "fal fa-file-alt";
                }

                __builder.AddContent(3, "        ");
                // "min-content auto" keeps the icon column as narrow as the icon and gives the
                // remaining width to the text column.
                __builder.OpenComponent<Garmerio.Components.UI.CsGrid>(4);
                __builder.AddAttribute(5, "Cols", "min-content auto");
                __builder.AddAttribute(6, "ColGap", "1rem");
                __builder.AddAttribute(7, "CssClass", "file");
                __builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(9, "\r\n            ");
                    __builder2.OpenComponent<Garmerio.Components.UI.CsGridItem>(10);
                    __builder2.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddMarkupContent(12, "\r\n                ");
                        __builder3.OpenElement(13, "span");
                        __builder3.AddAttribute(14, "class", "file-icon");
                        __builder3.OpenElement(15, "i");
                        __builder3.AddAttribute(16, "class", fileIcon);
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(17, "\r\n            ");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(18, "\r\n            ");
                    __builder2.OpenComponent<Garmerio.Components.UI.CsGridItem>(19);
                    __builder2.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddMarkupContent(21, "\r\n                ");
                        __builder3.OpenElement(22, "div");
                        __builder3.AddAttribute(23, "class", "file-name");
                        // Shows Content.FileName when HasValue() holds for it, otherwise the
                        // stored entity filename.
                        __builder3.AddContent(24, Content.FileName.HasValue() ? Content.FileName : Content.File.Entity.Filename);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(25, "\r\n                ");
                        __builder3.OpenElement(26, "div");
                        __builder3.AddAttribute(27, "class", "file-type");
                        // Renders as the formatted size, a single space, then the type name from
                        // GetFileTypeName.
                        __builder3.AddContent(28, Content.File.Entity.FileSize.FormatBytes(true));
                        __builder3.AddContent(29, " ");
                        __builder3.AddContent(30, fileType);
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(31, "\r\n                ");
                        __builder3.OpenElement(32, "div");
                        __builder3.AddAttribute(33, "class", "links");
                        __builder3.AddMarkupContent(34, "\r\n");
                        if (openableTypes.Contains(fileExt))
                        {
                            if (fileExt == "docx" || fileExt == "pptx" || fileExt == "xlsx")
                            {
                                var msFileLink = $"{(fileExt == "docx"  ? "ms-word" : fileExt == "pptx" ? "ms-powerpoint" : "ms-excel")}:ofe|u|{Content.File.Entity.Url}?open=true";

                                __builder3.AddContent(35, "                            ");
                                __builder3.OpenElement(36, "a");
                                __builder3.AddAttribute(37, "href", msFileLink);
                                __builder3.AddContent(38, "Open");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(39, "\r\n");
                            }
                            else
                            {
                                __builder3.AddContent(40, "                            ");
                                __builder3.OpenElement(41, "a");
                                // Opens in a new tab, with "?open=true" appended directly to the
                                // entity URL.
                                __builder3.AddAttribute(42, "href", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Content.File.Entity.Url + "?open=true"));
                                __builder3.AddAttribute(43, "target", "_blank");
                                __builder3.AddContent(44, "Open");
                                __builder3.CloseElement();
                                __builder3.AddMarkupContent(45, "\r\n");
                            }
                            __builder3.AddContent(46, "                        ");
                            // The "|" separator is emitted only together with an Open link, so it
                            // always sits between Open and Download.
                            __builder3.AddMarkupContent(47, "<span>|</span>\r\n");
                        }
                        __builder3.AddContent(48, "                    ");
                        __builder3.OpenElement(49, "a");
                        // A plain string onclick attribute run by the browser, not a .NET event
                        // handler. JavaScriptStringEncode escapes quotes and backslashes so both
                        // values stay inside the single-quoted JavaScript literals. The stored
                        // Filename is passed, not the display name.
                        __builder3.AddAttribute(50, "onclick", "JsHelpers.download('" + System.Web.HttpUtility.JavaScriptStringEncode(Content.File.Entity.Url) + "', '" + System.Web.HttpUtility.JavaScriptStringEncode(Content.File.Entity.Filename) + "');");
                        __builder3.AddContent(51, "Download");
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(52, "\r\n                ");
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(53, "\r\n            ");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(54, "\r\n        ");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(55, "\r\n");
            }

            // Closes the outer div in every case, matching the unconditional OpenElement at the
            // top.
            __builder.CloseElement();
        }
    }
}
