/*
 * Renders a status banner for an editable content item whose current version is not published,
 * wrapped in a grid item styled "no-line". The text depends on whether any version is live and
 * whether changes are pending, and names the member content type taken from the state service.
 * Callers that change the bound content in place can call Update to redraw it.
 */
using Garmerio.API.Models;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Garmerio.Components.Backoffice.Editor
{
    public class CsContentPublishStatus : ComponentBase
    {
        [Inject] protected IStateService StateService { get; set; }
        [Parameter] public EditableContent CourseContent { get; set; }

        /// <summary>
        /// Lets an owner force a re-render when CourseContent is changed in place, since changing
        /// properties of the same object does not by itself trigger a render.
        /// </summary>
        public void Update()
        {
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders when no content is bound or the current version is already
            // published, so the banner appears only for unpublished versions.
            if (CourseContent == null || CourseContent.VersionPublished)
                return;

            var memberName = StateService.GetContentName(typeof(Member), false);

            // Sequence numbers are fixed literals per source position so the render diff can match
            // frames across renders, and they must stay unique and constant.
            builder.OpenComponent<CsGridItem>(0);
            builder.AddAttribute(1, "CssClass", "no-line");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "cs-content-publish-status", true);

                // When published changes are pending, the outer div gets the "pending" class;
                // otherwise it gets no extra class.
                var statusClass = CourseContent.VersionPublished
                    ? "published"
                    : CourseContent.PublishedChangesPending ? "pending" : "";

                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "unit-publish-status " + statusClass);

                if (CourseContent.Published)
                {
                    content.OpenElement(7, "div");
                    content.AddMarkupContent(8, "This item is <i class=\"fas fa-check-circle\"></i> ");
                    content.AddMarkupContent(9, "<strong>published</strong>");
                    // Wrapping the text in MarkupString makes it render as raw HTML, whereas the
                    // plain string added later is HTML-encoded.
                    content.AddContent(10, CourseContent.PublishedChangesPending
                        ? new MarkupString(" but these <i class=\"far fa-check-circle\"></i> <strong>changes are pending</strong>")
                        : new MarkupString(" and live for " + Strings.PluralizeNoun(memberName.ToLower(), 0)));
                    content.AddContent(11, ".");
                    content.CloseElement();
                }
                else
                {
                    content.OpenElement(12, "div");
                    content.AddMarkupContent(13, "This item is <i class=\"fas fa-pen-square\"></i> ");
                    content.AddMarkupContent(14, "<strong>not yet published</strong> and is hidden from ");
                    content.AddContent(15, Strings.PluralizeNoun(memberName.ToLower(), 0));
                    content.AddContent(16, ".");
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
