/*
 * Shows the children of a content item as a drag-and-drop list, lets the user reorder them, and
 * posts the parent with its children back to the API. Each render renumbers the children by their
 * current SortOrder in steps of 10. A drop moves the dragged child to 5 above or below its target,
 * so the next render places it between neighbours. dragUnit carries the dragged child from
 * OnDragStart to OnDrop. Save blocks re-entry with Saving, reports progress on the button, and on
 * success syncs the tree, reloads it and navigates to the edit page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using Halide;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Components.Navigation;
using Garmerio.Models;
using Garmerio.Services;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Newtonsoft.Json;
using Garmerio.Core.Extensions;
using Microsoft.AspNetCore.Components.Web;

namespace Garmerio.Components.Backoffice.Editor
{
    public class ContentSortComponent : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        
        [Parameter] public string RootContentId { get; set; }
        [Parameter] public EditableContent Content { get; set; }
        [Parameter] public TreeComponent TreeComponent { get; set; }
        
        public string itemTypeName { get; set; } = "";
        
        /// <summary>
        /// Placeholder instance until BuildSaveButton captures the rendered button, so StateService
        /// label changes reach the button on screen.
        /// </summary>
        private SfButtonComponent SaveButton  = new SfButtonComponent();
        
        private bool Saving { get; set; }
        private bool SavingError { get; set; }
        
        /// <summary>
        /// Child being dragged. OnDragStart sets it and OnDrop clears it; when it is null, a drop
        /// changes nothing.
        /// </summary>
        private CourseContent dragUnit { get; set; }

    
    	public async Task OnDragStart(CourseContent item)
        {
            // Each drag start records the item being dragged, replacing any item left over from
            // a drag that ended without a drop.
            dragUnit = item;
            if (dragUnit != null) {
                
                System.Console.WriteLine("DRAG START - " + dragUnit.Name);
            }
            // Awaits an already completed task, so the method does no asynchronous work.
            await Task.FromResult((object) null);
        }

        /// <summary>
        /// Only logs. dragUnit is left for OnDrop to consume and clear.
        /// </summary>
        public async Task OnDragEnd(CourseContent item)
        {
            if (dragUnit != null) {
            	System.Console.WriteLine("DRAG END - " + dragUnit.Name + " onto " + item.Name);
            }
            await Task.FromResult((object) null);
        }

        /// <summary>
        /// Builds the dropzone id as the child's id plus "-top" or "-bottom", matching the ids
        /// written in BuildSortList, then highlights that zone through a JS helper.
        /// </summary>
        public async Task OnDragEnter(CourseContent item, string position)
        {
            await JS.InvokeVoidAsync("SfHelpers.addClassById", item.Id.ToString() + "-" + position, "active");
        }

        public async Task OnDragLeave(CourseContent item, string position)
        {
            await JS.InvokeVoidAsync("SfHelpers.removeClassById", item.Id.ToString() + "-" + position, "active");
        }

        public async Task OnDrop(CourseContent item, string position)
        {
            // Removes the highlight added in OnDragEnter, since the drop ends the hover over this
            // zone.
            await JS.InvokeVoidAsync("SfHelpers.removeClassById", item.Id.ToString() + "-" + position, "active");
            
            System.Console.WriteLine("DROPPING " + dragUnit?.Name + " ONTO " + item.Name);

            if (dragUnit != null) {
            	System.Console.WriteLine("DROPPED " + dragUnit.Name + " ONTO " + item.Name);
                
                // Dropping an item on its own zone keeps its SortOrder.
                if (dragUnit.Id != item.Id) {
	                // Targets sit at multiples of 10 after a render. With a target at 20, "bottom"
	                // gives 25 (between 20 and 30) and "top" gives 15 (between 10 and 20).
	                if (position == "bottom") {
		                dragUnit.SortOrder = item.SortOrder + 5;
	                } else {
		                dragUnit.SortOrder = item.SortOrder - 5;
	                }	
                	
                }
	            dragUnit = null;
	            // Re-rendering renumbers the children in steps of 10, which restores the gaps the
	            // next drop relies on.
	            base.StateHasChanged();
            }
        }
        
        private async Task Save()
        {
	        // A click while a save is running does nothing.
	        if (!Saving) {
		        APIResponse apiResponse = new APIResponse {
			        Status = new Status {
				        Code = 0,
				        Message = "Request failed after initialization"
			        }
		        };
		        
		        Saving = true;
		        SavingError = false;
				
				await StateService.SetButtonState(SaveButton, "Saving Sort Order...", "busy", () => { base.StateHasChanged(); });
		        // Waits one second after showing the busy label, before posting.
		        await Task.Delay(1000);
		        
		        // Post data to API to save
		        apiResponse = await DataService.PostAsync<EditableContent>(
			        APIRouteService.ContentUrl(Content is Garmerio.API.Models.Content.Course ? "Course" : "Lesson"),
			        Content,
			        uploadProgressIsPercent: true,
			        uploadProgressCallback: async (_pct) => {
				        // Shows the upload percentage on the button. At 0 it shows only "Saving
				        // Sort".
				        await StateService.SetButtonState(SaveButton, "Saving Sort" + (_pct == 0 ? "" : " " + _pct.ToString() + "%"), "busy", () => { base.StateHasChanged(); });
			        }
		        );
				
		        // Save successful
		        if (apiResponse.Status.Code == 200) {
					// Only CourseContent subclasses have Children. Each child's saved SortOrder is
					// copied onto the tree item with the same Id, so the tree shows the new order.
					if (Content.GetType().IsSubclassOf(typeof(CourseContent)))
					{
						foreach (var l in ((CourseContent)Content).Children.OrderBy(c => c.SortOrder)) {
							var item = TreeComponent.GetItemById(TreeComponent.RootContent, (Guid) l.Id);
							item.SortOrder = l.SortOrder;
						};
					}
					
					// SAVE Successful, Reload the Backoffice Tree to confirm and establish new sort order
					await DataService.CachePurge("courseContent");
			        // Runs after the cache purge, so the reload does not reuse cached course
			        // content.
			        await TreeComponent.Reload();
			        await TreeComponent.ExpandToCurrentPage();
			        
			        // Passes null as the item id when the edited content is the root itself,
			        // otherwise the content's Id. false leaves forceLoad off, so navigation stays
			        // inside the app.
			        NavigationManager.NavigateTo(ClientRouteService.EditUrl(Guid.Parse(RootContentId), Content.ParentId, Content.Id.ToString() == RootContentId ? null : Content.Id), false);
		        }
		        else {
			        Console.WriteLine(string.Format("POST Error {0} - {1}", apiResponse.Status.Code, apiResponse.Status.Message));
			        // Sets the error label and the "error" class on the button until the next save
			        // starts.
			        SavingError = true;
		        }
		        
				// REGARDLESS OF STATUS Update button state
				await StateService.SetButtonState(SaveButton, SavingError ? "Sort Order Not Saved" : "Sort Order Saved", SavingError ? "error" : "done", () => { base.StateHasChanged(); });
		        // Keeps the result label visible for one second, then resets the button to its
		        // default state.
		        await Task.Delay(1000);
				await StateService.SetButtonState(SaveButton, () => { base.StateHasChanged(); });
		        Saving = false;
		        
		        base.StateHasChanged();
	        }
        }

        /// <summary>
        /// Renders nothing until Content is set. Otherwise it builds a grid with two items: the
        /// sort list and the save button.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content != null) {
                builder.OpenComponent<SfGridComponent>(0);
                builder.AddAttribute(1, "RowGap", "2rem");
                builder.AddAttribute(2, "TabpRowGap", "2.25rem");
                builder.AddAttribute(3, "TabpColGap", "5%");
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(gridBuilder => {
                    gridBuilder.OpenComponent<SfGridItemComponent>(5);
                    gridBuilder.AddAttribute(6, "ChildContent", (RenderFragment)BuildSortList);
                    gridBuilder.CloseComponent();
                    // Sequence numbers are fixed per source position so the renderer can diff
                    // trees. BuildSortList uses 7–45 and BuildSaveButton uses 51–55, so the ranges
                    // do not overlap.
                    gridBuilder.AddMarkupContent(46, "\r\n        ");
                    gridBuilder.OpenComponent<SfGridItemComponent>(47);
                    gridBuilder.AddAttribute(48, "TabpColStart", "0");
                    gridBuilder.AddAttribute(49, "TabpColEnd", "2");
                    gridBuilder.AddAttribute(50, "ChildContent", (RenderFragment)BuildSaveButton);
                    gridBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        private void BuildSortList(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(7, "<h1>Sort Content Items</h1>\r\n            ");
            builder.OpenElement(8, "p");
            builder.AddMarkupContent(9, "Click and drag <i class=\"fal fa-mouse-pointer\"></i> to order content items for &ldquo;");
            builder.AddContent(10, Content.Name);
            builder.AddContent(11, "” and then save the changes.");
            builder.CloseElement();

            // The list appears only for a CourseContent subclass with at least one child.
            // Otherwise the "No children to sort" message is shown.
            if (Content.GetType().IsSubclassOf(typeof(CourseContent)) && ((CourseContent)Content).Children.Any()) {
                int sortOrder = 0;
                int index = 0;

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "sort-list");

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "parent");
                builder.OpenElement(16, "i");
                builder.AddAttribute(17, "class", Content is Garmerio.API.Models.Content.Course ? "fal fa-user-graduate" : "fal fa-square");
                builder.CloseElement();
                builder.AddMarkupContent(18, "\r\n                        ");
                builder.AddContent(19, Content.Name);
                builder.CloseElement();

                // Renumbers the model objects themselves, so Save posts these values. For example,
                // orders 15, 20, 10 sort to 10, 15, 20 and become 0, 10, 20.
                foreach (var child in ((CourseContent)Content).Children.OrderBy(c => c.SortOrder)) {
                    child.SortOrder = sortOrder;
                    sortOrder += 10;
                    index++;

                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "dropzone");
                    // A top drop zone goes before every child. Calling preventDefault on dragover
                    // lets the browser accept a drop there.
                    builder.AddAttribute(22, "id", child.Id.ToString() + "-top");
                    builder.AddAttribute(23, "ondragover", "event.preventDefault();");
                    builder.AddAttribute(24, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragEnter(child, "top")));
                    builder.AddAttribute(25, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragLeave(child, "top")));
                    builder.AddAttribute(26, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDrop(child, "top")));
                    builder.AddContent(27, "drop here");
                    builder.CloseElement();

                    // The draggable row itself. Its handlers record or log the drag but do not
                    // take drops.
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "id", child.Id);
                    builder.AddAttribute(30, "draggable", "true");
                    builder.AddAttribute(31, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragStart(child)));
                    builder.AddAttribute(32, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragEnd(child)));
                    builder.OpenElement(33, "i");
                    // The icon depends on whether the child has any Units.
                    builder.AddAttribute(34, "class", child != null && child.Units.Count() > 0 ? "fal fa-poll-h" : "fal fa-square");
                    builder.CloseElement();
                    builder.AddMarkupContent(35, "\r\n                            ");
                    builder.AddContent(36, child.Name);
                    builder.CloseElement();

                    // A bottom zone is added only after the last child, which is the only way to
                    // drop an item at the end of the list.
                    if (index == ((CourseContent)Content).Children.Count()) {
                        builder.OpenElement(37, "div");
                        builder.AddAttribute(38, "class", "dropzone");
                        builder.AddAttribute(39, "id", child.Id.ToString() + "-bottom");
                        builder.AddAttribute(40, "ondragover", "event.preventDefault();");
                        builder.AddAttribute(41, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragEnter(child, "bottom")));
                        builder.AddAttribute(42, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragLeave(child, "bottom")));
                        builder.AddAttribute(43, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDrop(child, "bottom")));
                        builder.AddContent(44, "drop here");
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
                // Returning here skips the empty-list message.
                return;
            }

            builder.AddMarkupContent(45, "<p>No children to sort</p>");
        }

        private void BuildSaveButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfButtonComponent>(51);
            // The button's click starts Save. Repeated clicks during a save are ignored by the
            // Saving check.
            builder.AddAttribute(52, "OnClickEvent", EventCallback.Factory.Create<MouseEventArgs>(this, () => Save()));
            // "error" takes precedence over "active". The class is empty when idle.
            builder.AddAttribute(53, "ButtonClass", SavingError ? "error" : Saving ? "active" : "");
            builder.AddAttribute(54, "DefaultLabel", "Save Sort Order");
            // Replaces the placeholder in SaveButton with the rendered instance on every render.
            builder.AddComponentReferenceCapture(55, value => { SaveButton = (SfButtonComponent)value; });
            builder.CloseComponent();
        }
    }
}
