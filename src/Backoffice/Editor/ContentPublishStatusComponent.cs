/*
 * Shows a publish-status banner inside a grid item for a piece of editable content, but only while
 * its current version is unpublished. The wording is chosen from the content's Published and
 * PublishedChangesPending flags: either published with pending changes, published and live, or not
 * yet published and hidden.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Core.Constants;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using System.Linq;

namespace Garmerio.Components.Backoffice.Editor
{
    public class ContentPublishStatusComponent : ComponentBase
    {
        [Parameter]
        public EditableContent CourseContent { get; set; }

        /// <summary>
        /// Re-renders on demand, so a holder of this instance can refresh the banner after changing
        /// CourseContent in place, because such changes do not reassign the parameter.
        /// </summary>
        public void Update()
        {
            StateHasChanged();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Nothing renders when the content is null or its current version is published.
            if (CourseContent != null && !CourseContent.VersionPublished)
            { 
            
                __builder.OpenComponent<SfGridItemComponent>(0);
                __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenElement(2, "div");
                    // Here VersionPublished is false, so the suffix becomes "pending" when changes
                    // are pending and is empty otherwise.
                    __builder2.AddAttribute(3, "class", "unit-publish-status " + (CourseContent.VersionPublished ? "published" : CourseContent.PublishedChangesPending ? "pending" : ""));
                    if (CourseContent.Published)
                    {
                        __builder2.OpenElement(4, "div");
                        __builder2.AddMarkupContent(5, "This item is <i class=\"fas fa-check-circle\"></i> ");
                        __builder2.AddMarkupContent(6, "<strong>published</strong>");
                        // Casting to MarkupString makes the icon and strong tags render as HTML
                        // instead of escaped text.
                        __builder2.AddContent(7, CourseContent.PublishedChangesPending ? (MarkupString)($@" but these <i class=""far fa-check-circle""></i> <strong>changes are pending</strong>") : (MarkupString)" and live for members");
                        __builder2.AddContent(8, ".");
                        __builder2.CloseElement();
                    }
                    else if (!CourseContent.Published)
                    {
                        __builder2.AddMarkupContent(9, "<div>This item is <i class=\"fas fa-pen-square\"></i> <strong>not yet published</strong> and is hidden from members.</div>");
                    }
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
        }
    }
}
