/*
 * Renders a grid holding one CsFileAttachmentBlock per entry in Content.Files, each wrapped in its
 * own CsGridItem. The grid is a single column by default, with a "repeat(3, 1fr)" column layout
 * passed as TabpCols. With a null Content, only the empty outer div is produced.
 */
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsFileAttachmentsBlock : CsRenderComponent
    {
        [Parameter]
        public FileAttachmentsUnit Content { get; set; }

        [Parameter]
        public bool Signed { get; set; }

        protected override async Task OnInitializedAsync() => await base.OnInitializedAsync();
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "cs-file-attachments-block", true);
            __builder.AddMarkupContent(2, "\r\n");

            // Only Content is checked; Content.Files is enumerated directly and must be non-null.
            if (Content != null)
            {
                __builder.AddContent(3, "        ");
                __builder.OpenComponent<Garmerio.Components.UI.CsGrid>(4);
                __builder.AddAttribute(5, "Cols", "1fr");
                __builder.AddAttribute(6, "RowGap", "1.5rem");
                __builder.AddAttribute(7, "TabpCols", "repeat(3, 1fr)");
                __builder.AddAttribute(8, "TabpColGap", "1rem");
                __builder.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(10, "\r\n");
                    // The loop reuses the same sequence numbers on every iteration and sets no
                    // key, so Blazor matches children by position. Inserting or removing a file
                    // mid-list re-pairs the following children with different items. Each
                    // iteration's item is captured separately, so every lambda renders its own
                    // file.
                    foreach (var item in Content.Files)
                    {
                        __builder2.AddContent(11, "            ");
                        __builder2.OpenComponent<Garmerio.Components.UI.CsGridItem>(12);
                        __builder2.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                            __builder3.AddMarkupContent(14, "\r\n                ");
                            __builder3.OpenComponent<CsFileAttachmentBlock>(15);
                            // Each child gets only its file; the child still renders an empty div
                            // when that file has no entity.
                            __builder3.AddAttribute(16, "Content", item);
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(17, "\r\n            ");
                        }
                        ));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(18, "\r\n");
                    }
                    __builder2.AddContent(19, "        ");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(20, "\r\n");
            }

            __builder.CloseElement();
        }
    }
}
