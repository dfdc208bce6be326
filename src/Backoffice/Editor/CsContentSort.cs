/*
 * Shows the children of a course-content item as a drag-and-drop list, lets an editor reorder
 * them, and saves the new order. Each render renumbers the children in steps of 10 by their
 * current SortOrder. A drop sets the dragged child to 5 above or below its target, so it falls
 * between two neighbours, and the next render renumbers the list again. The dragged child is held
 * in dragUnit from drag start until OnDrop uses it. Save posts Content, copies the new orders into
 * CsTree on success, reloads the tree and navigates to the edit page.
 */
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Extensions;
using Garmerio.Shared.Services;
using Garmerio.Models;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Editor
{
    public class CsContentSort : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        /// <summary>
        /// Passed with Content to ClientRoutes.GetEditUrl to build the URL opened after a
        /// successful save.
        /// </summary>
        [Parameter]
        public string RootContentId { get; set; }

        [Parameter]
        public DataEntity Content { get; set; }

        /// <summary>
        /// Dereferenced only on a successful save, to copy sort orders into the tree and reload and
        /// expand it.
        /// </summary>
        [Parameter]
        public CsTree CsTree { get; set; }

        public string itemTypeName { get; set; } = "";
        /// <summary>
        /// Stops Save from running again while a save is in progress, and sets the button's
        /// "active" class while true.
        /// </summary>
        bool Saving { get; set; } = false;
        bool SavingError { get; set; } = false;

        /// <summary>
        /// Replaced by the component reference captured in RenderSaveButton, so SetButtonState
        /// updates the rendered button rather than this initial instance.
        /// </summary>
        CsButton SaveButton = new CsButton();
        CourseContent dragUnit { get; set; } = null;

        public async Task OnDragStart(CourseContent item)
        {
            // Takes the item of each new drag start, so a drag that ended without a drop does not
            // keep its item held.
            if (dragUnit != item)
            {
                dragUnit = item;
                Console.WriteLine("DRAG START - " + item.Name);
            }
            // Task.FromResult gives an already completed task, so the handler returns without
            // yielding.
            await Task.FromResult(default(object));
        }

        /// <summary>
        /// Only logs; it leaves dragUnit as it is, because OnDrop clears it and OnDragStart
        /// replaces it.
        /// </summary>
        public async Task OnDragEnd(CourseContent item)
        {
            if (dragUnit != null)
            {
                Console.WriteLine("DRAG END - " + dragUnit.Name + " onto " + item.Name);
            }
            await Task.FromResult(default(object));
        }

        public async Task OnDragEnter(CourseContent item, string position)
        {
            // The element id matches the "{Id}-{position}" id that RenderDropzone gives the zone,
            // so this highlights the zone under the pointer.
            await JS.InvokeVoidAsync("CoreHelpers.addClass", item.Id.ToString() + "-" + position, "active");
        }

        public async Task OnDragLeave(CourseContent item, string position)
        {
            await JS.InvokeVoidAsync("CoreHelpers.removeClass", item.Id.ToString() + "-" + position, "active");
        }


        public async Task OnDrop(CourseContent item, string position)
        {
            // A drop ends the hover, so the highlight is removed here as well as in OnDragLeave.
            await JS.InvokeVoidAsync("CoreHelpers.removeClass", item.Id.ToString() + "-" + position, "active");
            Console.WriteLine("DROPPING " + dragUnit?.Name + " ONTO " + item.Name);

            if (dragUnit != null)
            {
                Console.WriteLine("DROPPED " + dragUnit.Name + " ONTO " + item.Name);
                // A child dropped on one of its own zones keeps its order, but dragUnit is still
                // cleared below.
                if (dragUnit.Id != item.Id)
                {
                    if (position == "bottom")
                    {
                        // With children at 0, 10 and 20, dropping the child at 20 on the top zone
                        // of the child at 10 gives 5, which sorts between 0 and 10. The bottom
                        // zone exists only after the last child, so there the result sorts last,
                        // and a drop on the first child's top zone gives -5, which sorts first.
                        dragUnit.SortOrder = item.SortOrder + 5;
                    }
                    else
                    {
                        dragUnit.SortOrder = item.SortOrder - 5;
                    }
                }
                dragUnit = null;
                // The re-render runs RenderSortList, which writes the new 0, 10, 20 numbering back
                // into the children that Save posts.
                StateHasChanged();
            }
        }


        /// <summary>
        /// Posts Content, including the SortOrder values set while rendering. The button shows
        /// busy, then the result for one second.
        /// </summary>
        async Task Save()
        {
            if (!Saving)
            {
                var postResponse = new API.Models.Response.APIResponse();
                postResponse.Status = new API.Models.Response.Status{Code = 0, Message = "Request failed after initialization"};
                Saving = true;
                SavingError = false;
                await StateService.SetButtonState(SaveButton, "Saving Sort Order...", "busy", () => StateHasChanged());
                // Holds the busy label for one second before the request starts.
                await Task.Delay(1000);

                postResponse = await DataService.PostAsync<DataEntity>(
                    APIRouteService.ContentUrl("Content"),
                    (DataEntity)Content
                    , null
                    , 1
                    , false
                    , null
                    , null
                    , null
                    , async pct => await StateService.SetButtonState(SaveButton, "Saving Sort" + (pct == 0 ? "" : " " + pct + "%"), "busy", () => StateHasChanged())
                    , true
                    , null
                );

                // Only a 200 status refreshes the tree and navigates. Any other code is logged,
                // sets SavingError and shows "Sort Order Not Saved" on the button.
                if (postResponse.Status.Code == 200)
                {
                    var course = Content as CourseContent;
                    if (course != null)
                    {
                        // Copies each posted child's SortOrder into the tree node with the same
                        // Id, so the tree shows the saved order.
                        var tempChildren = course.Children.OrderBy(c => c.SortOrder);
                        foreach (var child in tempChildren)
                        {
                            CsTree.GetItemById(CsTree.RootContent, (Guid)child.Id).SortOrder = child.SortOrder;
                        }
                    }

                    // Purges the cached course content, then reloads the tree and expands it to
                    // the current page before leaving.
                    await DataService.CachePurge("courseContent");
                    await CsTree.Reload();
                    await CsTree.ExpandToCurrentPage();

                    // false is NavigateTo's forceLoad argument, so navigation stays within the app
                    // without a full page load.
                    NavigationManager.NavigateTo(ClientRoutes.GetEditUrl(Content, RootContentId), false);
                }
                else
                {
                    Console.WriteLine($"POST Error {postResponse.Status.Code} - {postResponse.Status.Message}");
                    SavingError = true;
                }

                // Shows the result for one second, then resets the button and clears both flags so
                // Save can run again.
                await StateService.SetButtonState(SaveButton, SavingError ? "Sort Order Not Saved" : "Sort Order Saved", SavingError ? "error" : "done", () => StateHasChanged());
                await Task.Delay(1000);
                await StateService.SetButtonState(SaveButton, () => StateHasChanged());
                SavingError = false;
                Saving = false;
                StateHasChanged();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until Content is set, because RenderSortList reads Content.
            if (Content == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-content-sort", true);
            builder.OpenComponent<CsGrid>(2);
            builder.AddAttribute(3, "RowGap", "2rem");
            builder.AddAttribute(4, "TabpRowGap", "2.25rem");
            builder.AddAttribute(5, "TabpColGap", "1rem");
            builder.AddAttribute(6, "CssClass", "content-sort-component");
            // The grid holds two items, the sort list and the save button, and the button item
            // spans columns 0 to 2 on tablet layouts.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(8);
                grid.AddAttribute(9, "ChildContent", (RenderFragment)RenderSortList);
                grid.CloseComponent();
                grid.OpenComponent<CsGridItem>(10);
                grid.AddAttribute(11, "TabpColStart", "0");
                grid.AddAttribute(12, "TabpColEnd", "2");
                grid.AddAttribute(13, "ChildContent", (RenderFragment)RenderSaveButton);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        void RenderSortList(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsHeading>(0);
            builder.AddAttribute(1, "ShowBottomMargin", true);
            builder.AddAttribute(2, "HeadingTag", "h1");
            builder.AddAttribute(3, "HeadingText", "Sort Content Items");
            builder.CloseComponent();
            builder.OpenElement(4, "p");
            builder.AddMarkupContent(5, "Click and drag <i class=\"fal fa-mouse-pointer\"></i> to order content items for &ldquo;");
            builder.AddContent(6, Content.GetName());
            builder.AddContent(7, "\u201d and then save the changes.");
            builder.CloseElement();

            // Only CourseContent has Children here; any other Content type, or one with no
            // children, gets the "No children to sort" message.
            var course = Content as CourseContent;
            if (course != null && course.Children.Any())
            {
                int sortOrder = 0;
                int count = 0;

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "sort-list");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "parent");
                builder.OpenElement(12, "i");
                builder.AddAttribute(13, "class", Content is Course ? "fal fa-user-graduate" : "fal fa-square");
                builder.CloseElement();
                builder.AddContent(14, " ");
                builder.AddContent(15, course.Name);
                builder.CloseElement();

                // The sequence numbers in this loop stay the same on every pass, which Blazor
                // allows for repeated content built in a loop.
                foreach (var child in course.Children.OrderBy(c => c.SortOrder))
                {
                    // Renumbers in the current order: children at 0, 5 and 10 after a drop become
                    // 0, 10 and 20, so the next drop's ±5 still falls between two neighbours.
                    child.SortOrder = sortOrder;
                    sortOrder += 10;
                    count++;

                    // Each child gets a top zone, and only the last child also gets a bottom zone,
                    // so each gap between items has exactly one drop zone.
                    RenderDropzone(builder, 20, child, "top");

                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "id", child.Id);
                    builder.AddAttribute(32, "draggable", "true");
                    builder.AddAttribute(33, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragStart(child)));
                    builder.AddAttribute(34, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragEnd(child)));
                    builder.OpenElement(35, "i");
                    // The icon shows whether the child has any Units.
                    builder.AddAttribute(36, "class", child != null && child.Units.Count() > 0 ? "fal fa-poll-h" : "fal fa-square");
                    builder.CloseElement();
                    builder.AddContent(37, " ");
                    builder.AddContent(38, child.Name);
                    builder.CloseElement();

                    if (count == course.Children.Count())
                    {
                        RenderDropzone(builder, 40, child, "bottom");
                    }
                }

                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(50, "<p>No children to sort</p>");
            }
        }

        /// <summary>
        /// Uses sequence numbers sequence to sequence+7, so the callers' bases of 20 and 40 do not
        /// overlap the item element's 30 to 38.
        /// </summary>
        void RenderDropzone(RenderTreeBuilder builder, int sequence, CourseContent child, string position)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "dropzone");
            builder.AddAttribute(sequence + 2, "id", child.Id.ToString() + "-" + position);
            // Cancelling dragover is what lets the browser accept a drop on this zone under HTML
            // drag and drop; without it, ondrop would not fire.
            builder.AddAttribute(sequence + 3, "ondragover", "event.preventDefault();");
            builder.AddAttribute(sequence + 4, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragEnter(child, position)));
            builder.AddAttribute(sequence + 5, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragLeave(child, position)));
            builder.AddAttribute(sequence + 6, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDrop(child, position)));
            builder.AddContent(sequence + 7, "drop here");
            builder.CloseElement();
        }

        void RenderSaveButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsButton>(0);
            builder.AddAttribute(1, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Save()));
            // The error class takes precedence over the active class when both flags are set.
            builder.AddAttribute(2, "ButtonClass", SavingError ? "error" : Saving ? "active" : "");
            builder.AddAttribute(3, "DefaultLabel", "Save Sort Order");
            // Keeps SaveButton pointing at the rendered CsButton that Save updates.
            builder.AddComponentReferenceCapture(4, value => SaveButton = (CsButton)value);
            builder.CloseComponent();
        }

    }
}
