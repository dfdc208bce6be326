/*
 * Renders a heading inside a CsGrid: an optional icon cell and a text cell, with an optional
 * clickable add icon after the text. The tag name, text and icon class are spliced into markup
 * strings. HeadingTag therefore decides which element is emitted, and HeadingText is inserted as
 * raw HTML.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Halide;

namespace Garmerio.Components.UI {
    public class CsHeading : ComponentBase {

        #region parameters
        [Parameter] public string HeadingTag { get; set; } = "h1";
        [Parameter] public string HeadingText { get; set; } = "Heading";
        [Parameter] public string HeadingIcon { get; set; } = "";

        [Parameter] public bool ShowBottomMargin { get; set; }

        [Parameter] public Action AddFunc { get; set; }
        [Parameter] public string AddIcon { get; set; }
        #endregion parameters

        #region rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-heading", true);
            // With ShowBottomMargin the class is the tag name plus -bottom-margin, e.g.
            // h2-bottom-margin; otherwise the class is empty.
            builder.AddAttribute(2, "class", ShowBottomMargin ? HeadingTag + "-bottom-margin" : "");
            builder.AddMarkupContent(3, "\r\n    ");
            builder.OpenComponent<CsGrid>(4);
            // With an icon, the icon column sizes to its content and the text takes the rest.
            // Without an icon, the single 1fr column holds the text.
            builder.AddAttribute(5, "Cols", HeadingIcon.HasValue() ? "min-content auto" : "1fr");
            builder.AddAttribute(6, "ColGap", "0.65rem");
            builder.AddAttribute(7, "TabpColGap", "0.75rem");
            builder.AddAttribute(8, "CssClass", "heading");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(gridContent => {
                gridContent.AddMarkupContent(10, "\r\n");

                if (HeadingIcon.HasValue()) {
                    gridContent.AddContent(11, "            ");
                    gridContent.OpenComponent<CsGridItem>(12);
                    gridContent.AddAttribute(13, "ChildContent", (RenderFragment)(iconContent => {
                        iconContent.AddMarkupContent(14, "\r\n                ");
                        // The icon's <i> is wrapped in the same heading tag as the text and built
                        // as a raw markup string.
                        iconContent.AddContent(15, new MarkupString("<" + HeadingTag + "><i class=\"" + HeadingIcon + "\"></i></" + HeadingTag + ">"));
                        iconContent.AddMarkupContent(16, "\r\n            ");
                    }));
                    gridContent.CloseComponent();
                    gridContent.AddMarkupContent(17, "\r\n");
                }

                gridContent.AddContent(18, "        ");
                gridContent.OpenComponent<CsGridItem>(19);
                gridContent.AddAttribute(20, "ChildContent", (RenderFragment)(textContent => {
                    textContent.AddMarkupContent(21, "\r\n");

                    if (AddFunc != null) {
                        // With AddFunc set, only h1, h2 and h3 produce a heading. For any other
                        // tag the text cell holds only whitespace.
                        if (HeadingTag == "h1" || HeadingTag == "h2" || HeadingTag == "h3") {
                            textContent.AddContent(22, "                    ");
                            textContent.OpenElement(23, HeadingTag);
                            textContent.AddContent(24, new MarkupString(HeadingText));
                            textContent.OpenElement(25, "a");
                            // Wrapping the Action in an EventCallback with this as receiver runs
                            // AddFunc on click and then re-renders this component.
                            textContent.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddFunc));
                            textContent.OpenElement(27, "i");
                            // AddIcon replaces only the icon name: the fal prefix is always added,
                            // and the name defaults to fa-plus-circle.
                            textContent.AddAttribute(28, "class", "fal " + (AddIcon.HasValue() ? AddIcon : "fa-plus-circle"));
                            // Closes the i, then the a, then the heading element, so the link sits
                            // inside the heading after its text.
                            textContent.CloseElement();
                            textContent.CloseElement();
                            textContent.CloseElement();
                            textContent.AddMarkupContent(29, "\r\n");
                        }
                    }
                    else {
                        // Without AddFunc the heading is one raw markup string, so HeadingText may
                        // carry HTML.
                        textContent.AddContent(46, new MarkupString("<" + HeadingTag + ">" + HeadingText + "</" + HeadingTag + ">"));
                    }

                    textContent.AddContent(47, "        ");
                }));
                gridContent.CloseComponent();
                gridContent.AddMarkupContent(48, "\r\n    ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(49, "\r\n");
            builder.CloseElement();
        }
        #endregion rendering

    }

}
